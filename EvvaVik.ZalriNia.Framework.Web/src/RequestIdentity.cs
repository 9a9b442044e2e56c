/*
 * Wraps an int as a per-request identity that hashes, compares, orders and converts exactly like
 * the underlying int, and keeps one such value per HTTP request in HttpContext.Items. SetInstance
 * stores the struct under a fixed static key. GetInstance checks for that key, unboxes the stored
 * struct and returns the raw int through its out parameter. The two implicit conversions let
 * callers move between int and RequestIdentity without casts, and GetInstance relies on them.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Web
{
    internal struct RequestIdentity : IConvertible, IFormattable, IComparable<RequestIdentity>, IEquatable<RequestIdentity>
    {
        /// <summary>
        /// This is the struct's only state, so default(RequestIdentity) wraps 0, the same number
        /// GetInstance reports when nothing is stored.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly int value;

        internal RequestIdentity(int value)
        {
            this.value = value;
        }

        internal int Value
        {
            get { return this.value; }
        }

        public static bool operator ==(RequestIdentity o1, RequestIdentity o2)
        {
            return o1.Equals(o2);
        }

        public static bool operator !=(RequestIdentity o1, RequestIdentity o2)
        {
            return !(o1 == o2);
        }

        public static implicit operator RequestIdentity(int value)
        {
            return new RequestIdentity(value);
        }

        public static implicit operator int(RequestIdentity value)
        {
            return value.value;
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        /// <summary>
        /// A boxed RequestIdentity compares by value. Any other object goes to Object.Equals on the
        /// boxed int, which is true only for a boxed int with the same value, so a boxed long 5
        /// never equals an identity of 5.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RequestIdentity
                 ? this.Equals((RequestIdentity)obj)
                 : Object.Equals(this.value, obj);
        }

        /// <summary>
        /// Orders by signed value, so -1 sorts before 0 even though ToString shows -1 as FFFFFFFF.
        /// </summary>
        public int CompareTo(RequestIdentity other)
        {
            return this.value.CompareTo(other.value);
        }

        public bool Equals(RequestIdentity other)
        {
            return Object.Equals(this.value, other.value);
        }

        /// <summary>
        /// Pads to eight upper-case hex digits inside brackets: 255 gives [000000FF], and -1 gives
        /// [FFFFFFFF] because negative values print in two's complement.
        /// </summary>
        public override string ToString()
        {
            return String.Concat("[", this.value.ToString("X8"), "]");
        }

        /// <summary>
        /// Passes the format straight to the int, so the brackets and hex padding of the
        /// parameterless overload are not applied here.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return this.value.ToString(format, formatProvider);
        }

        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Int32;
        }

        /// <summary>
        /// Each IConvertible member delegates to Convert on the int, so narrowing targets throw
        /// OverflowException when the value does not fit, for example ToByte on 300.
        /// </summary>
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return Convert.ToBoolean(this.value, provider);
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(this.value, provider);
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(this.value, provider);
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(this.value, provider);
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(this.value, provider);
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(this.value, provider);
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(this.value, provider);
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(this.value, provider);
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(this.value, provider);
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(this.value, provider);
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(this.value, provider);
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(this.value, provider);
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(this.value, provider);
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            return Convert.ToDateTime(this.value, provider);
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return Convert.ToString(this.value, provider);
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(this.value, conversionType, provider);
        }

        static readonly NamedObject RequestIdentityKey = new NamedObject("ZalriNiaFramework:RequestIdentity");

        /// <summary>
        /// Returns false with counter set to 0 when nothing is stored, so callers can tell a
        /// missing entry from a stored identity of 0.
        /// </summary>
        internal static bool GetInstance(System.Web.HttpContext context, out int counter)
        {
            var items = context.Items;

            if (!items.Contains(RequestIdentityKey))
            {
                counter = 0;
                return false;
            }

            // The cast unboxes the stored object and then converts implicitly to int, so the entry
            // must be a boxed RequestIdentity, as SetInstance writes it.
            counter = (RequestIdentity)items[RequestIdentityKey];
            return true;
        }

        internal static void SetInstance(System.Web.HttpContext context, RequestIdentity identity)
        {
            // Overwrites any identity already stored for this request.
            context.Items[RequestIdentityKey] = identity;
        }
    }
}
