/*
 * An HttpException with status 408 (RequestTimeout) and a resource message, wrapping the real
 * cause; UnhandledExceptionModule detects this type and logs its inner exception instead.
 */
using System;
using System.Runtime.Serialization;
using System.Web;
using System.Net;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web
{
    /// <summary>
    /// Defines that IIS 7 reports ABORT Http status
    /// </summary>
    [Serializable]
    internal class HttpAbortException : HttpException
    {
        internal HttpAbortException(Exception innerException)
            : base((int)HttpStatusCode.RequestTimeout, Resources.HttpAbort_Default, innerException)
        {
        }

        protected HttpAbortException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
