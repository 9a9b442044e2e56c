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
    [DebuggerDisplay("{method} {rawUrl}")]
    public class WebApplicationHostRequest
    {
        private string absolutePath;
        private string filePath;
        private string pathInfo;
        private string queryPart;
        private string rawUrl;
        private string method = "GET";
        private Version protocolVersion = HttpVersion.Version11;
        private WebHeaderCollection rawHeaders = new WebHeaderCollection();
        private ReadEntityBodyDelegate readEntityBodyDelegate;

        public WebApplicationHostRequest()
        {
        }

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
            absolutePath = uri.AbsolutePath;
            // The query is kept without its '?', as HttpWorkerRequest.GetQueryString gives it.
            queryPart = uri.Query.Length > 0 ? uri.Query.Substring(1) : string.Empty;
            rawUrl = uri.PathAndQuery;
            method = request.Method;
            protocolVersion = request.ProtocolVersion;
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
        public string AbsolutePath
        {
            get { return absolutePath; }
            set { absolutePath = value; }
        }

        /// <summary>
        /// Null lets the worker request split the path into file path and path info itself.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// Null lets the worker request split the path into file path and path info itself.
        /// </summary>
        public string PathInfo
        {
            get { return pathInfo; }
            set { pathInfo = value; }
        }

        /// <summary>
        /// The query string without the leading '?'.
        /// </summary>
        public string QueryPart
        {
            get { return queryPart; }
            set { queryPart = value; }
        }

        public string RawUrl
        {
            get { return rawUrl; }
            set { rawUrl = value; }
        }

        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        public Version ProtocolVersion
        {
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        public WebHeaderCollection RawHeaders
        {
            get { return rawHeaders; }
            set { rawHeaders = value; }
        }

        /// <summary>
        /// Reads the request body; null means the request has no body.
        /// </summary>
        public ReadEntityBodyDelegate ReadEntityBodyDelegate
        {
            get { return readEntityBodyDelegate; }
            set { readEntityBodyDelegate = value; }
        }
    }
}
