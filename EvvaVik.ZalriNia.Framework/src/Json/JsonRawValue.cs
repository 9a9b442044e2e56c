/*
 * Wraps a string holding text already encoded as JSON, with value equality, a hash that agrees
 * with it, and implicit conversions to and from string. The wrapped string may be null, as in
 * default(JsonRawValue), which differs from Empty whose value is the empty string.
 */
using System;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Json {
    /// <summary>
    /// 已在 JSON 内编码的文本。
    /// </summary>
    [DebuggerDisplay(@"\{Value = {" + nameof(value) + @"}\}")]
    public struct JsonRawValue : IJsonRawValue {
        public static readonly JsonRawValue Empty = new JsonRawValue(string.Empty);

        public JsonRawValue(string value) {
            this.value = value;
        }

        public string Value {
            get { return this.value; }
        }

        /// <summary>
        /// Both operators defer to Equals, and a string operand is wrapped by the implicit
        /// conversion first, so raw == "x" compares the text.
        /// </summary>
        public static bool operator ==(JsonRawValue o1, JsonRawValue o2) {
            return o1.Equals(o2);
        }

        public static bool operator !=(JsonRawValue o1, JsonRawValue o2) {
            return !(o1 == o2);
        }

        public static implicit operator JsonRawValue(string value) {
            return new JsonRawValue(value);
        }

        public static implicit operator string(JsonRawValue value) {
            return value.value;
        }

        /// <summary>
        /// Ordinal comparison through string.Equals; two null values are equal, so Empty never
        /// equals default(JsonRawValue).
        /// </summary>
        public bool Equals(JsonRawValue other) {
            if (this.value != null) {
                return this.value.Equals(other.value);
            }

            return other.value == null;
        }

        public bool Equals(string other) {
            if (other != null) {
                return other.Equals(this.value);
            }

            return this.value == null;
        }

        /// <summary>
        /// A null object matches only a null value, and a string with the same text also matches,
        /// so a boxed string can equal a raw value.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return this.value == null;
            }
            if (obj is JsonRawValue) {
                return this.Equals((JsonRawValue)obj);
            }
            string s = obj as string;
            return s != null && this.Equals(s);
        }

        /// <summary>
        /// Returning zero for a null value keeps equal null instances on the same hash.
        /// </summary>
        public override int GetHashCode() {
            if (this.value == null) {
                return 0;
            }

            return this.value.GetHashCode();
        }

        /// <summary>
        /// A null value prints as the text null instead of an empty string.
        /// </summary>
        public override string ToString() {
            return this.value ?? "null";
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string value;
    }
}
