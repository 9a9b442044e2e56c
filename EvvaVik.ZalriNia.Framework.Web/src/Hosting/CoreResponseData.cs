/*
 * Wraps one instance of the runtime's internal System.Net.CoreResponseData, or of the nested
 * ResponseData when that type is not found, and exposes its six response fields as typed
 * properties. The type, its parameterless constructor and one field accessor per property are
 * resolved once in static initializers; each wrapper then creates its own object and reads and
 * writes it only through those accessors. HttpWebWorkerRequest fills the fields while a request
 * runs and passes OriginalObject to the HttpWebResponse constructor on .NET.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    internal class CoreResponseData
    {
        /// <summary>
        /// Stands in for System.Net.CoreResponseData where the runtime lacks it.
        /// </summary>
        private sealed class ResponseData
        {
            /// <summary>
            /// FindField looks these fields up by name, so renaming one makes the type initializer
            /// throw MissingFieldException wherever this class is the one in use.
            /// </summary>
            internal Stream m_ConnectStream;
            internal long m_ContentLength;
            internal bool m_IsVersionHttp11;
            internal WebHeaderCollection m_ResponseHeaders;
            internal HttpStatusCode m_StatusCode;
            internal string m_StatusDescription;
        }

        private readonly object coreResponseData;

        /// <summary>
        /// Each wrapper owns a fresh object from the parameterless constructor; for ResponseData
        /// every field starts at its default, so the stream and headers stay null until a caller
        /// sets them.
        /// </summary>
        internal CoreResponseData()
        {
            coreResponseData = ConstructorAccessor.Invoke(null);
        }

        /// <summary>
        /// FindHttpWebResponseConstructor uses this type to match the parameter of the internal
        /// HttpWebResponse constructor that takes the response data.
        /// </summary>
        internal static Type OriginalType
        {
            get
            {
                return CoreResponseDataType;
            }
        }

        /// <summary>
        /// Passed unchanged to the HttpWebResponse constructor, so the response sees the same
        /// stream, headers and status that the properties wrote.
        /// </summary>
        internal object OriginalObject
        {
            get
            {
                return coreResponseData;
            }
        }

        internal Stream ConnectionStream
        {
            get
            {
                // Each getter casts the boxed field value back to the property's type; a field
                // never set reads as null, or as zero for the value-typed fields.
                return (Stream)ConnectionStreamAccessor.GetValue(coreResponseData);
            }
            set
            {
                ConnectionStreamAccessor.SetValue(coreResponseData, value);
            }
        }

        internal long ContentLength
        {
            get
            {
                return (long)ContentLengthAccessor.GetValue(coreResponseData);
            }
            set
            {
                ContentLengthAccessor.SetValue(coreResponseData, value);
            }
        }

        internal bool IsVersionHttp11
        {
            get
            {
                return (bool)IsVersionHttp11Accessor.GetValue(coreResponseData);
            }
            set
            {
                IsVersionHttp11Accessor.SetValue(coreResponseData, value);
            }
        }

        internal WebHeaderCollection ResponseHeaders
        {
            get
            {
                return (WebHeaderCollection)ResponseHeadersAccessor.GetValue(coreResponseData);
            }
            set
            {
                ResponseHeadersAccessor.SetValue(coreResponseData, value);
            }
        }

        internal HttpStatusCode StatusCode
        {
            get
            {
                // Any int cast to HttpStatusCode is stored unchanged, including codes that have no
                // named member.
                return (HttpStatusCode)StatusCodeAccessor.GetValue(coreResponseData);
            }
            set
            {
                StatusCodeAccessor.SetValue(coreResponseData, value);
            }
        }

        internal string StatusDescription
        {
            get
            {
                return (string)StatusDescriptionAccessor.GetValue(coreResponseData);
            }
            set
            {
                StatusDescriptionAccessor.SetValue(coreResponseData, value);
            }
        }

        /// <summary>
        /// Mono has no such type: its values are then kept in a ResponseData, whose fields have
        /// the same names.
        /// </summary>
        private static readonly Type CoreResponseDataType = TypeFinder.GetType(typeof(HttpWebResponse).Assembly, "System.Net.CoreResponseData", false) ?? typeof(ResponseData);

        /// <summary>
        /// Static initializers run in textual order, so CoreResponseDataType must stay declared
        /// above this field and the accessors; otherwise they would see a null type.
        /// </summary>
        private static readonly ConstructorInfo ConstructorAccessor = FindConstructor();

        /// <summary>
        /// A missing field throws from the static initializer, so the first use of this class fails
        /// with TypeInitializationException instead of a later null reference.
        /// </summary>
        private static readonly MemberValueAccessor ConnectionStreamAccessor = FindField("m_ConnectStream", typeof(Stream));
        private static readonly MemberValueAccessor ContentLengthAccessor = FindField("m_ContentLength", typeof(long));
        private static readonly MemberValueAccessor IsVersionHttp11Accessor = FindField("m_IsVersionHttp11", typeof(bool));
        private static readonly MemberValueAccessor ResponseHeadersAccessor = FindField("m_ResponseHeaders", typeof(WebHeaderCollection));
        private static readonly MemberValueAccessor StatusCodeAccessor = FindField("m_StatusCode", typeof(HttpStatusCode));
        private static readonly MemberValueAccessor StatusDescriptionAccessor = FindField("m_StatusDescription", typeof(string));

        /// <summary>
        /// Searches public and non-public instance constructors; the empty Type array selects the
        /// parameterless one.
        /// </summary>
        private static ConstructorInfo FindConstructor()
        {
            ConstructorInfo constructor = CoreResponseDataType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[0], null);
            if (constructor == null)
                throw new MissingMethodException(Utility.Format(Resources.MissingMethod_NoArgumentConstructorNotFound, CoreResponseDataType.FullName));
            return constructor;
        }

        /// <summary>
        /// The expected field type is passed along with the name, and only instance fields are
        /// searched.
        /// </summary>
        private static MemberValueAccessor FindField(string name, Type type)
        {
            FieldInfo field = MemberFinder.GetField(CoreResponseDataType, name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, type);
            if (field == null)
                throw new MissingFieldException(Utility.Format(Resources.MissingField_FieldNotFound, CoreResponseDataType.FullName, name));
            return MemberValueAccessor.GetInstance(field);
        }
    }
}
