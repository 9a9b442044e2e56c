using System;
using System.Diagnostics;
using System.Net;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    /// A request handed to a <see cref="WebApplicationHost"/> without a socket. It is copied into
    /// the application's domain, so the body reader must be serializable or marshalled by
    /// reference.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Method} {RawUrl}")]
    public class WebApplicationHostRequest
    {
        private readonly WebHeaderCollection rawHeaders = new WebHeaderCollection();

        /// <summary>
        /// Takes the path, query, method, version and headers of the request; the Host and the
        /// cookies of its container are added as headers. Its body cannot be read back, so the
        /// request has none.
        /// </summary>
        public WebApplicationHostRequest(HttpWebRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            Uri uri = request.RequestUri;
            AbsolutePath = uri.AbsolutePath;
            // The query is kept without its '?', as HttpWorkerRequest.GetQueryString gives it.
            QueryPart = uri.Query.Length > 0 ? uri.Query.Substring(1) : string.Empty;
            RawUrl = uri.PathAndQuery;
            Method = request.Method;
            ProtocolVersion = request.ProtocolVersion;
            foreach (string name in request.Headers.AllKeys)
            {
                foreach (string value in request.Headers.GetValues(name))
                {
                    rawHeaders.Add(name, value);
                }
            }
            if (rawHeaders[HttpRequestHeader.Host] == null)
            {
                rawHeaders.Add(HttpRequestHeader.Host, request.Host);
            }
            if (request.CookieContainer != null)
            {
                string cookieHeader = request.CookieContainer.GetCookieHeader(uri);
                if (!string.IsNullOrEmpty(cookieHeader))
                {
                    rawHeaders.Add(HttpRequestHeader.Cookie, cookieHeader);
                }
            }
        }

        /// <summary>
        /// The path of the URL, still escaped, e.g. "/app/page.aspx/extra".
        /// </summary>
        public string AbsolutePath { get; }

        /// <summary>
        /// Always null: the worker request splits the path into file path and path info itself.
        /// </summary>
        public string FilePath
        {
            get { return null; }
        }

        /// <summary>
        /// Always null: the worker request splits the path into file path and path info itself.
        /// </summary>
        public string PathInfo
        {
            get { return null; }
        }

        /// <summary>
        /// The query string without the leading '?'.
        /// </summary>
        public string QueryPart { get; }

        public string RawUrl { get; }

        public string Method { get; set; }

        public Version ProtocolVersion { get; }

        public WebHeaderCollection RawHeaders
        {
            get { return rawHeaders; }
        }

        /// <summary>
        /// Reads the request body; null means the request has no body.
        /// </summary>
        public ReadEntityBodyDelegate ReadEntityBodyDelegate { get; set; }
    }
}
