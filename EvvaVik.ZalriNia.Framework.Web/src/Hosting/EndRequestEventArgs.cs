/*
 * Carries the details of a finished request to event handlers: the parts of the request line and
 * its headers as given, plus the status code, status text and raw response header text. Response
 * headers are parsed from that raw text only when ResponseHeaders is first read, and the parsed
 * collection is kept for later reads.
 */
using System;
using System.Net;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    /// The debugger shows the counter, verb, URL and status on one line, and the backing fields
    /// below are hidden from its member view, so only the public properties appear.
    /// </summary>
    [DebuggerDisplay(@"\{RequestCounter = {RequestCounter} HttpVerbName = {httpVerbName} RawUrl = {rawUrl} StatusCode = {statusCode}\}")]
    public class EndRequestEventArgs : RequestEventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string httpVerbName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string rawUrl;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string httpVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WebHeaderCollection requestHeaders;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpStatusCode statusCode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string statusDescription;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string allRawResponseHeaders;
        /// <summary>
        /// Not readonly because ResponseHeaders fills it lazily; it stays null until that getter
        /// first runs.
        /// </summary>
        private WebHeaderCollection responseHeaders;

        /// <summary>
        /// All values are stored as given, with no checks; the base class keeps the counter and
        /// both end points.
        /// </summary>
        public EndRequestEventArgs(int requestCounter, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, string httpVerbName, string rawUrl, string httpVersion, WebHeaderCollection requestHeaders, HttpStatusCode statusCode, string statusDescription, string allRawResponseHeaders)
            : base(requestCounter, localEndPoint, remoteEndPoint)
        {
            this.httpVerbName = httpVerbName;
            this.rawUrl = rawUrl;
            this.httpVersion = httpVersion;
            this.requestHeaders = requestHeaders;
            this.statusCode = statusCode;
            this.statusDescription = statusDescription;
            this.allRawResponseHeaders = allRawResponseHeaders;
        }

        /// <summary>
        /// Gets the whole response headers.
        /// </summary>
        /// <returns>The specified collection, which is empty if the raw response headers are not set.</returns>
        public WebHeaderCollection ResponseHeaders
        {
            get
            {
                // Once built, the same collection is returned on every later read, so callers see
                // any changes made to it.
                if (this.responseHeaders == null)
                {
                    this.responseHeaders = new WebHeaderCollection();
                    if (!String.IsNullOrEmpty(this.allRawResponseHeaders))
                    {
                        // Empty segments are dropped and the loop starts at index 1, so the first
                        // non-empty segment is never added; each remaining segment is passed whole
                        // to WebHeaderCollection.Add, which parses it as a name:value line.
                        string[] rawHeaders = this.allRawResponseHeaders.Split(ServerWorkerConnection.HeaderSeparators, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 1; i < rawHeaders.Length; ++i)
                        {
                            this.responseHeaders.Add(rawHeaders[i]);
                        }
                    }
                }
                return this.responseHeaders;
            }
        }
        public string HttpVerbName 
        {
            get { return this.httpVerbName; }
        }

        public string RawUrl
        {
            get { return this.rawUrl; }
        }

        public string HttpVersion
        {
            get { return this.httpVersion; }
        }

        public WebHeaderCollection RequestHeaders
        {
            get { return this.requestHeaders; }
        }

        public HttpStatusCode StatusCode
        {
            get { return this.statusCode; }
        }

        public string StatusDescription
        {
            get { return this.statusDescription; }
        }
    }
}
