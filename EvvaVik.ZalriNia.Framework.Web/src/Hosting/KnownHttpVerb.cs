/*
 * Maps HTTP method names to the static instances of the runtime's internal
 * System.Net.KnownHttpVerb type, which the internal HttpWebResponse constructor takes as its
 * second argument. The type is resolved once; the six instances are read from its non-public
 * static fields in static initializers and returned by the properties unchanged. CanConvertFrom
 * accepts the same six names that ConvertFrom handles, so a caller can check a method before
 * converting it.
 */
using System;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    internal static class KnownHttpVerb
    {
        /// <summary>
        /// Unlike CoreResponseData, no fallback type is given, and true is passed where that lookup
        /// passes false.
        /// </summary>
        private static readonly Type KnownHttpVerbType = TypeFinder.GetType(typeof(System.Net.HttpWebResponse).Assembly, "System.Net.KnownHttpVerb", true);

        /// <summary>
        /// Static initializers run in textual order, so KnownHttpVerbType must stay declared above
        /// these fields.
        /// </summary>
        private static readonly object GetValue = FindStaticFieldValue("Get", KnownHttpVerbType);
        private static readonly object ConnectValue = FindStaticFieldValue("Connect", KnownHttpVerbType);
        private static readonly object HeadValue = FindStaticFieldValue("Head", KnownHttpVerbType);
        private static readonly object PutValue = FindStaticFieldValue("Put", KnownHttpVerbType);
        private static readonly object PostValue = FindStaticFieldValue("Post", KnownHttpVerbType);
        private static readonly object MkColValue = FindStaticFieldValue("MkCol", KnownHttpVerbType);

        internal static Type OriginalType
        {
            get
            {
                return KnownHttpVerbType;
            }
        }

        internal static object Get
        {
            get
            {
                return GetValue;
            }
        }

        internal static object Connect
        {
            get
            {
                return ConnectValue;
            }
        }

        internal static object Head
        {
            get
            {
                return HeadValue;
            }
        }

        internal static object Put
        {
            get
            {
                return PutValue;
            }
        }

        internal static object Post
        {
            get
            {
                return PostValue;
            }
        }

        internal static object MkCol
        {
            get
            {
                return MkColValue;
            }
        }

        /// <summary>
        /// Null yields false; this list must stay in step with the cases in ConvertFrom.
        /// </summary>
        internal static bool CanConvertFrom(string method)
        {
            if (method == null)
                return false;

            // Upper-casing with the invariant culture makes "post", "Post" and "POST" all match.
            switch (method.ToUpperInvariant())
            {
                case "GET":
                case "CONNECT":
                case "HEAD":
                case "PUT":
                case "POST":
                case "MKCOL":
                    return true;

                default:
                    return false;
            }
        }

        internal static object ConvertFrom(string method)
        {
            // Each name returns the same shared instance on every call, for example "get" returns
            // the value read from the Get field.
            switch (method.ToUpperInvariant())
            {
                case "GET":
                    return Get;

                case "CONNECT":
                    return Connect;

                case "HEAD":
                    return Head;

                case "PUT":
                    return Put;

                case "POST":
                    return Post;

                case "MKCOL":
                    return MkCol;
            }
            // Reached for any name without a case, such as "DELETE" or "OPTIONS".
            throw new NotSupportedException(Utility.Format(Resources.NotSupported_KnownHttpVerb_UnknownMethod, method));
        }

        private static object FindStaticFieldValue(string name, Type type)
        {
            // Searches non-public static fields of KnownHttpVerbType and passes the given type as
            // the expected field type; each call here passes KnownHttpVerbType itself.
            FieldInfo field = MemberFinder.GetField(KnownHttpVerbType, name, BindingFlags.Static | BindingFlags.NonPublic, type);
            if (field == null)
                throw new MissingFieldException(Utility.Format(Resources.MissingField_FieldNotFound, KnownHttpVerbType.FullName, name));
            // The field is static, so GetValue takes null as its target and reads the value once,
            // during static initialization.
            return field.GetValue(null);
        }
    }
}
