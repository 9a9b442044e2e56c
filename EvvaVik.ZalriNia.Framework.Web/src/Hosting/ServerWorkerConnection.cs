/*
 * Serves HTTP/1.x requests over one accepted socket. It reads and parses each request line and
 * header block from a MarkedStream over a NetworkStream, then hands the connection to the matching
 * web application through IWebWorkerConnection, which writes the status line, headers and body
 * back through it. ProcessRequest drives a keep-alive loop: Reset clears per-request state,
 * WaitForRequest waits for bytes, PrepareRequestInfo builds a RequestInfo, and
 * CanUseForNextRequest decides whether the socket may serve another request. Per-request state
 * lives in RequestInfo and in the exception, requestReceived, requestCounter, responseHeadersSent
 * and responseEnded fields, all of which Reset clears. Rejected or unrouted requests get built-in
 * 400 or 404 pages, and Dispose sends a 500 page when a request was read but no response headers
 * went out.
 */
#define CODE_ANALYSIS

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Web;

    using EvvaVik.ZalriNia.Framework.Diagnostics;
    using EvvaVik.ZalriNia.Framework.IO;
    using EvvaVik.ZalriNia.Framework.Net;
    using EvvaVik.ZalriNia.Framework.Text;
    using EvvaVik.ZalriNia.Framework.Web.Properties;


    [DebuggerDisplay("\\{RemoteHost = {RemoteEndPoint.Address} RemotePort = {RemoteEndPoint.Port}\\}")]
    internal partial class ServerWorkerConnection
        : IndefiniteMarshalByRefObject, IWebWorkerConnection
    {
        /// <summary>
        /// Holds one request's data: the parsed request line, headers and body stream, the response
        /// status and raw headers once they are written, and the keep-alive decision.
        /// ProtocolVersion and TargetUri are computed lazily and cached.
        /// </summary>
        [DebuggerDisplay("{httpVerbName} {rawUrl} {httpVersion}")]
        private sealed class RequestInfo
        {
            private readonly String baseUri;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String httpVerbName;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String rawUrl;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Byte[] rawQueryString;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String httpVersion;
            /// <summary>
            /// Cached by ProtocolVersion; stays null while httpVersion has no '/'.
            /// </summary>
            private Version protocolVersion;
            private Uri targetUri;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Boolean targetUriIsValid;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private String allRawRequestHeaders;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private WebHeaderCollection requestHeaders;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Stream requestStream;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private HttpStatusCode statusCode;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private String statusDescription;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private String allRawResponseHeaders;
            /// <summary>
            /// Starts false. The RequestHeaders setter sets it from the Connection header, and
            /// WriteResponseHeaders overwrites it with the decision actually sent.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Boolean keepAliveSocket;

            internal RequestInfo(String baseUri, String httpVerbName,
                String rawUrl, Byte[] rawQueryString, String httpVersion)
            {
                this.baseUri = baseUri;
                this.httpVerbName = httpVerbName;
                this.rawUrl = rawUrl;
                this.rawQueryString = rawQueryString;
                this.httpVersion = httpVersion;
            }


            internal String HttpVerbName
            {
                get { return this.httpVerbName; }
            }

            internal String RawUrl
            {
                get { return this.rawUrl; }
            }

            internal Byte[] RawQueryString
            {
                get { return this.rawQueryString; }
            }

            internal String HttpVersion
            {
                get { return this.httpVersion; }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
                Justification = "OK, Ignore format errors.")]
            internal Version ProtocolVersion
            {
                // Takes the text after the first '/', so "HTTP/1.1" yields 1.1 and "HTTP/1.0"
                // yields 1.0. Text that Version can't parse, such as "HTTP/x", gives 0.9. With no
                // '/', nothing is cached, null is returned, and the parse is tried again on the
                // next read.
                get
                {
                    if (this.protocolVersion == null)
                    {
                        var leftTokenLength = this.httpVersion.IndexOf('/');
                        if (leftTokenLength != -1)
                        {
                            try
                            {
                                this.protocolVersion = new Version(this.httpVersion.Substring(leftTokenLength + 1));
                            }
                            catch (Exception)
                            {
                                this.protocolVersion = new Version(0, 9);   // HTTP 0.9
                            }
                        }
                    }
                    return this.protocolVersion;
                }
            }

            internal Uri TargetUri
            {
                get
                {
                    if (this.targetUri == null)
                    {
                        var rawUrlForHost = rawUrl;
                        try
                        {
                            this.targetUri = new Uri(rawUrl, UriKind.RelativeOrAbsolute);
                            this.targetUriIsValid = true;
                        }
                        catch (UriFormatException)
                        {
                            // After a parse failure targetUriIsValid stays false and the path is
                            // cut to "/". The empty marker is not absolute, so the code below
                            // replaces the cached value with the root of the Host or base address.
                            this.targetUri = InvalidTargetUri;
                            rawUrlForHost = "/";
                        }
                        // An absolute-form request target is used as it stands, and the Host
                        // header is not consulted. (Mono parses a rooted path such as "/a?b" as an
                        // absolute file URI, so a target starting with '/' is never absolute.)
                        if (this.targetUri.IsAbsoluteUri && !rawUrlForHost.StartsWith("/", StringComparison.Ordinal))
                        {
                            return this.targetUri;
                        }
                        // Turns the target into a rooted path: "" becomes "/" and "a" becomes
                        // "/a".
                        if (rawUrlForHost.Length == 0)
                        {
                            rawUrlForHost = "/";
                        }
                        else if (rawUrlForHost[0] != '/')
                        {
                            rawUrlForHost = '/' + rawUrlForHost;
                        }
                        if (this.requestHeaders != null)
                        {
                            var hostHeaderValue = this.requestHeaders[HttpRequestHeader.Host];
                            // A Host value containing '/' is skipped rather than spliced into the
                            // URI, where it would change the path.
                            if (!String.IsNullOrEmpty(hostHeaderValue) && hostHeaderValue.IndexOf('/') == -1)
                            {
                                try
                                {
                                    // A Host value that still yields a malformed URI is caught
                                    // below, and the baseUri form is used instead.
                                    this.targetUri = new Uri(Uri.UriSchemeHttp + "://" + hostHeaderValue + rawUrlForHost);
                                    if (this.targetUri.IsAbsoluteUri)
                                    {
                                        return this.targetUri;
                                    }
                                }
                                catch (UriFormatException)
                                {
                                }
                            }
                        }
                        // Falls back to the connection's own host name and local port, whatever
                        // the request said.
                        this.targetUri = new Uri(this.baseUri + rawUrlForHost);
                    }
                    return this.targetUri;
                }
            }

            internal Boolean TargetUriIsValid
            {
                // Reading TargetUri here forces the lazy parse, so targetUriIsValid is already set
                // when it is checked.
                get { return this.TargetUri != null && this.targetUriIsValid; }
            }

            internal String AllRawRequestHeaders
            {
                get { return this.allRawRequestHeaders; }
                set { this.allRawRequestHeaders = value; }
            }

            internal WebHeaderCollection RequestHeaders
            {
                get { return this.requestHeaders; }
                // Derives keepAliveSocket from the Connection header, with any ';' parameter
                // removed and the value compared in lower case. With no Connection header the flag
                // keeps its previous value, false on a new RequestInfo, so such a request is
                // answered with Connection: Close. The setter reads ProtocolVersion, so
                // httpVersion must already be set, as the constructor ensures.
                set
                {
                    this.requestHeaders = value;
                    var connection = RemoveHeaderValueParameter(value[HttpRequestHeader.Connection]);
                    if (String.IsNullOrEmpty(connection))
                    {
                        return;
                    }
                    // Example: "Keep-Alive; timeout=5" becomes "keep-alive", which keeps an
                    // HTTP/1.0 socket open.
                    connection = connection.ToLowerInvariant();
                    if (this.ProtocolVersion >= System.Net.HttpVersion.Version11)
                    {
                        // HTTP/1.1: close to non-close
                        this.keepAliveSocket = !String.Equals(connection, "close");
                    }
                    else
                    {
                        // HTTP/* < 1.1: non-close to close
                        this.keepAliveSocket = String.Equals(connection, "keep-alive");
                    }
                }
            }

            internal Stream RequestStream
            {
                get { return this.requestStream; }
                set { this.requestStream = value; }
            }

            internal HttpStatusCode StatusCode
            {
                get { return this.statusCode; }
                set { this.statusCode = value; }
            }

            internal String StatusDescription
            {
                get { return this.statusDescription; }
                set { this.statusDescription = value; }
            }

            internal String AllRawResponseHeaders
            {
                get { return this.allRawResponseHeaders; }
                set { this.allRawResponseHeaders = value; }
            }

            internal Boolean KeepAliveSocket
            {
                get { return this.keepAliveSocket; }
                set { this.keepAliveSocket = value; }
            }
        }


        internal const String HeaderSeparator = "\r\n";
        internal static readonly String[] HeaderSeparators = new[] { HeaderSeparator };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WebApplicationServer server;
        private readonly Socket socket;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPEndPoint localEndPoint;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPEndPoint remoteEndPoint;
        private readonly NetworkStream networkStream;
        /// <summary>
        /// Wraps networkStream so bytes read past the header terminator can be pushed back and read
        /// again as the body or the next request.
        /// </summary>
        private readonly MarkedStream markedStream;
        private readonly String baseUri;
        /// <summary>
        /// A complete "Server: ...\r\n" line, or null when no server name is configured, in which
        /// case the header is left out.
        /// </summary>
        private readonly String serverHeaderLine;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean connected;

        /// <summary>
        /// The first exception caught by ProcessRequest. SendErrorPage puts its message and stack
        /// trace into the page.
        /// </summary>
        private Exception exception;
        /// <summary>
        /// Set once a request line and headers have parsed. Dispose uses it to decide whether to
        /// answer with a 500 when nothing has been sent.
        /// </summary>
        private Boolean requestReceived;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 requestCounter;
        private RequestInfo requestInfo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean responseHeadersSent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean responseEnded;

        #region Constants

        /// <summary>
        /// 读缓存区尺寸。
        /// </summary>
        private const Int32 ReadBufferSize = 8192;

        /// <summary>
        /// 一个Socket连接可处理的最大请求数量。
        /// </summary>
        /// <remarks>
        /// 通常，当 Keep-Alive 的请求数量达到某个值后，客户端会重置连接。
        /// 如果与客户端的连接异常，客户端会很快重试；而如果与服务端的连接异常，则重试非常慢。
        /// 此数值使服务端比客户端先重置连接，避免客户端与服务端的连接异常。
        /// </remarks>
        private const Int32 KeepAliveMaxRequest = 100000000;

        #endregion

        #region Constants and Static Variables

        private static readonly Byte[] SpaceBytes = new[] { (Byte)' ' };
        private static readonly Byte[] QuestionMarkBytes = new[] { (Byte)'?' };
        private static readonly Byte[] HeaderSeparatorBytes = new[] { (Byte)'\r', (Byte)'\n' };
        /// <summary>
        /// The blank line (CR LF CR LF) that ends the header block; ReadRequestHeaders scans for
        /// it.
        /// </summary>
        private static readonly Byte[] HeaderTerminator = new[] { (Byte)'\r', (Byte)'\n', (Byte)'\r', (Byte)'\n' };
        /// <summary>
        /// An empty relative URI that marks an unparsable target; it is never absolute.
        /// </summary>
        private static readonly Uri InvalidTargetUri = new Uri(String.Empty, UriKind.RelativeOrAbsolute);

        /// <summary>
        /// {0:D} formats the status code as its number, so NotFound selects the resource whose name
        /// ends in "ErrorPage404.html".
        /// </summary>
        private const String ErrorPageFormat = "EvvaVik.ZalriNia.Framework.Web.Resources.Hosting.ErrorPage{0:D}.html";

        /// <summary>
        /// Filled once when the type is initialized, with only those pages whose resources exist.
        /// </summary>
        private static readonly IDictionary<HttpStatusCode, VariableString> ErrorPages = InitializeErrorPages();

        /// <summary>
        /// UTF-8 without a byte-order mark, so the page bytes begin directly with the markup.
        /// </summary>
        private static readonly Encoding ErrorPageEncoding = new UTF8Encoding(false);
        private static readonly String ErrorPageContentTypeHeader =
            "Content-Type: text/html; charset=" + ErrorPageEncoding.WebName + HeaderSeparator;

        #endregion

        /// <summary>
        /// Shared by all connections and raised with Interlocked.Increment, so each request gets a
        /// distinct number for logs and events.
        /// </summary>
        private static Int32 totalRequestCount;

        /// <summary>
        /// Reads the endpoints and sets up the streams from the accepted socket. If any step
        /// throws, Close runs before the exception propagates; the null checks in Dispose cover
        /// streams that were not yet created.
        /// </summary>
        internal ServerWorkerConnection(WebApplicationServer server, Socket socket)
        {
            this.server = server;
            this.socket = socket;
            var noErrors = false;
            try
            {
                this.connected = socket.Connected;
                this.localEndPoint = (IPEndPoint)socket.LocalEndPoint;
                this.remoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
                // With ownsSocket false, closing this stream leaves the socket open; Dispose
                // closes the socket itself after both streams. The read and write timeouts come
                // from the server settings.
                this.networkStream = new NetworkStream(socket, FileAccess.ReadWrite, false)
                {
                    ReadTimeout = server.Settings.ReceiveTimeout,
                    WriteTimeout = server.Settings.SendTimeout,
                };
                this.markedStream = new MarkedStream(this.networkStream, true);
                this.baseUri = Uri.UriSchemeHttp + "://" + this.HostName + ":" + this.LocalEndPoint.Port;
                var serverName = server.Settings.ServerName;
                if (!String.IsNullOrEmpty(serverName))
                {
                    // The configured name goes through NetUtility.UrlEncodeMultiByte before it is
                    // placed in the header.
                    this.serverHeaderLine = "Server: " + NetUtility.UrlEncodeMultiByte(
                        serverName) + HeaderSeparator;
                }
                noErrors = true;
            }
            finally
            {
                if (!noErrors)
                {
                    this.Close();
                }
            }
        }


        #region Interface IRequestContext and IResponseChannel

        public String HostName
        {
            // A configured host name takes precedence; otherwise the local address formatted by
            // Web.WebUtility.Format is used.
            get { return this.server.Settings.HostName ?? Web.WebUtility.Format(this.localEndPoint.Address); }
        }

        public IPEndPoint LocalEndPoint
        {
            get { return this.localEndPoint; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return this.remoteEndPoint; }
        }

        public Boolean Connected
        {
            get { return this.connected; }
        }

        public Uri TargetUri
        {
            // This and the following request members read requestInfo, which is null before
            // parsing and after Reset. They are valid only while a request is being processed.
            get { return this.requestInfo.TargetUri; }
        }

        public String HttpVerbName
        {
            get { return this.requestInfo.HttpVerbName; }
        }

        public String RawUrl
        {
            get { return this.requestInfo.RawUrl; }
        }

        public Byte[] RawQueryString
        {
            get { return this.requestInfo.RawQueryString; }
        }

        public String HttpVersion
        {
            get { return this.requestInfo.HttpVersion; }
        }

        public WebHeaderCollection RequestHeaders
        {
            get { return this.requestInfo.RequestHeaders; }
        }

        public String AllRawHeaders
        {
            get { return this.requestInfo.AllRawRequestHeaders; }
        }

        public Boolean ResponseHeadersSent
        {
            get { return this.responseHeadersSent; }
        }

        public Boolean ResponseEnded
        {
            get { return this.responseEnded; }
        }

        public Int32 ReceiveBufferSize
        {
            get { return this.socket.ReceiveBufferSize; }
        }

        public Int32 SendBufferSize
        {
            get { return this.socket.SendBufferSize; }
        }

        Int32 IWebWorkerConnection.RequestCounter
        {
            // Returns the raw counter, which Reset sets to 0 between requests.
            get { return this.requestCounter; }
        }

        // [In, Out] here as on the interface: Mono's remoting takes it from this method, and
        // without it the bytes read never reach a caller in the application's domain.
        public Int32 ReadRequestBody([In, Out] Byte[] buffer, Int32 offset, Int32 size)
        {
            // No body stream is created for verbs other than POST and PUT, or for a Content-Length
            // of 0, so those bodies read as empty.
            if (this.requestInfo.RequestStream == null)
            {
                return 0;
            }
            return this.requestInfo.RequestStream.Read(buffer, offset, size);
        }

        public void WriteResponseHeaders(HttpStatusCode statusCode, String statusDescription, String headers, Int64? contentLength)
        {
            // Passes null as the length, so no Content-Length line is generated here. Only whether
            // a length was given matters: without one, the response carries Connection: Close.
            this.WriteResponseHeaders(statusCode, statusDescription, headers, null, contentLength != null);
        }

        public void WriteResponseBody(Byte[] buffer, Int32 offset, Int32 length)
        {
            // Writes after EndOfResponse are silently dropped.
            if (this.responseEnded)
            {
                return;
            }
            this.WriteResponse(buffer, offset, length);
        }

        public void EndOfResponse()
        {
            // Only sets a flag and sends nothing; CanUseForNextRequest requires it before the
            // socket can be reused.
            this.responseEnded = true;
        }

        #endregion

        #region IndefiniteMarshalByRefObject Events

        public void Close()
        {
            // Called from the constructor's failure path and from ProcessRequest's finally block.
            base.Dispose();
        }

        #endregion


        internal WebApplicationServer Server
        {
            get { return this.server; }
        }

        internal Nullable<Int32> RequestCounter
        {
            // Null until a request has been parsed in the current iteration, so callers can tell
            // "no request yet" apart from a counter value.
            get { return this.requestReceived ? new Nullable<Int32>(this.requestCounter) : null; }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "OK, Logged all errors.")]
        internal void ProcessRequest()
        {
            try
            {
                for (var i = 1; this.connected && i <= KeepAliveMaxRequest; i++)
                {
                    if (i > 1)
                    {
                        this.Reset();
                        if (!this.WaitForRequest())
                        {
                            return;
                        }
                    }
                    // The number is drawn before parsing, so rejection events for a malformed
                    // request still carry it.
                    this.requestCounter = Interlocked.Increment(ref totalRequestCount);
                    if (!this.PrepareRequestInfo(i))
                    {
                        return;
                    }
                    this.requestReceived = true;

                    // An unparsable target is answered with 404, not 400.
                    if (!this.requestInfo.TargetUriIsValid)
                    {
                        this.NotifyRejectRequest(Resources.RejectRequest_InvalidRequestUri);
                        this.SendNotFoundError();
                    }
                    else
                    {
                        // A null result means no configured location matches, and a 404 page is
                        // sent.
                        var webApplication = this.server.FindWebLocation(this);
                        if (webApplication != null)
                        {
                            this.InvokeProcessRequest(webApplication);
                        }
                        else
                        {
                            this.NotifyRejectRequest(Resources.RejectRequest_WebLocationNotFound);
                            this.SendNotFoundError();
                        }
                    }
                    // After an error page the socket is never reused, because SendErrorPage writes
                    // Connection: Close and records KeepAliveSocket as false.
                    if (!this.CanUseForNextRequest())
                    {
                        break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort stops the abort from being rethrown at the end of this catch, so the
                // finally's Close runs and the method returns normally.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                if (this.exception == null)   // don't try to arise anothor exception in the responding error proccess.
                {
                    this.exception = ex;
                }
                // Wraps the exception with both endpoints so error handlers can tell which
                // connection failed.
                this.server.OnError(new ExceptionEventArgs(new WebApplicationConnectionException(
                    Utility.Format(Resources.WebApplicationServer_UnknownErrorOccurred, ex.Message),
                    this.localEndPoint, this.remoteEndPoint, ex)));
            }
            finally
            {
                this.Close();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "OK, Logged all errors.")]
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                try
                {
                    // This return still runs the finally block below, so the streams and the
                    // socket are closed.
                    if (!this.socket.Connected)
                    {
                        return;
                    }
                    if (this.requestReceived && !this.responseHeadersSent)
                    {
                        // The page can include the exception stored by ProcessRequest.
                        this.SendInternalServerError();
                    }
                    this.socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception ex)
                {
                    WebApplicationServer.PrintDebugTrace(this,
                        5423,
                        Resources.Log_Hosting_ServerWorkerConnection_CannotShutdown, ex);
                    // Resetting the abort keeps it from cutting short the stream and socket
                    // cleanup below. Failures of ResetAbort itself are ignored.
                    if (ex is ThreadAbortException)
                    {
                        // don't set exception field.
                        try
                        {
                            Thread.ResetAbort();
                        }
                        catch (ThreadStateException)
                        {
                        }
                        catch (SecurityException)
                        {
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // Null when the constructor failed before creating the streams.
                        if (this.markedStream != null)
                        {
                            this.markedStream.Close();
                        }
                        if (this.networkStream != null)
                        {
                            this.networkStream.Close();
                        }
                    }
                    finally
                    {
                        this.socket.Close();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Loads the 400, 404 and 500 pages from embedded resources and skips any missing one. The
        /// reader detects a byte-order mark in the resource and otherwise decodes it as UTF-8.
        /// </summary>
        private static IDictionary<HttpStatusCode, VariableString> InitializeErrorPages()
        {
            IDictionary<HttpStatusCode, VariableString> dictionary = new Dictionary<HttpStatusCode, VariableString>();
            foreach (var statusCode in new[] { HttpStatusCode.BadRequest, HttpStatusCode.NotFound, HttpStatusCode.InternalServerError })
            {
                using (var stream = typeof(ServerWorkerConnection).Assembly.GetManifestResourceStream(
                    String.Format(CultureInfo.InvariantCulture, ErrorPageFormat, statusCode)))
                {
                    if (stream == null)
                    {
                        continue;
                    }
                    using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                    {
                        dictionary.Add(statusCode, new VariableString(reader.ReadToEnd()));
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Special characters are encoded by System.Net: on Mono System.Web's encoder reads the web
        /// configuration, which outside ASP.NET replaces the configuration of the server's domain.
        /// </summary>
        private static String HtmlEncode(String value)
        {
            return Web.WebUtility.HtmlEncode(System.Net.WebUtility.HtmlEncode(value), false, true, true);
        }

        /// <summary>
        /// Cuts at the first ';' without trimming: "keep-alive; timeout=5" gives "keep-alive",
        /// while "chunked ;q=1" gives "chunked " with the trailing space kept. Null and "" are
        /// returned unchanged.
        /// </summary>
        private static String RemoveHeaderValueParameter(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            var parameterIndex = value.IndexOf(';');
            if (parameterIndex == -1)
            {
                return value;
            }
            return value.Substring(0, parameterIndex);
        }

        private void SendBadRequest()
        {
            this.SendErrorPage(HttpStatusCode.BadRequest);
        }

        private void SendNotFoundError()
        {
            this.SendErrorPage(HttpStatusCode.NotFound);
        }

        private void SendInternalServerError()
        {
            this.SendErrorPage(HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Sends a system generated error page.
        /// </summary>
        /// <param name="statusCode">The status code for response on error.</param>
        private void SendErrorPage(HttpStatusCode statusCode)
        {
            // A status line can't be sent twice, so nothing is done once headers are out.
            if (this.ResponseHeadersSent)
            {
                return;
            }
            var statusDescription = HttpWorkerRequest.GetStatusDescription((Int32)statusCode);
            // Placeholder values for the page template. A name the template uses but this
            // dictionary lacks expands to an empty string.
            var variables = new Dictionary<String, String>();
            variables.Add("StatusCode", statusCode.ToString("D"));
            variables.Add("StatusDescription", HtmlEncode(statusDescription));
            variables.Add("Encoding", ErrorPageEncoding.WebName);

            if (this.requestInfo != null)
            {
                // Host and port are filled only for an absolute target; for a relative one they
                // expand to empty.
                if (this.requestInfo.TargetUri.IsAbsoluteUri)
                {
                    variables.Add("HostName", HtmlEncode(this.requestInfo.TargetUri.Host));
                    // A port of 0 is shown as "80".
                    variables.Add("Port", this.requestInfo.TargetUri.Port != 0 ?
                        this.requestInfo.TargetUri.Port.ToString("0") : "80");
                }
                variables.Add("Path", HtmlEncode(this.requestInfo.RawUrl));
            }

            if (this.exception != null)
            {
                variables.Add("Error.Message", HtmlEncode(this.exception.Message));
                // The message and stack trace are HTML-encoded before insertion, like every other
                // value taken from the request.
                variables.Add("Error.StackTrace", HtmlEncode(this.exception.StackTrace));
            }

            // Only the 400, 404 and 500 pages are loaded. Any other status would fail this
            // lookup unless its resource exists.
            var text = ErrorPages[statusCode].Expand((variable, culture, uiCulture) =>
            {
                String variableValue;
                return variables.TryGetValue(variable, out variableValue) ? variableValue : String.Empty;
            });
            var bytes = ErrorPageEncoding.GetBytes(text);
            // Passes keepAlive false, so every error page adds Connection: Close and ends the
            // keep-alive loop. Content-Length is the encoded byte count.
            this.WriteResponseHeaders(statusCode, statusDescription, ErrorPageContentTypeHeader, bytes.LongLength, false);
            this.WriteResponseBody(bytes, 0, bytes.Length);
            this.EndOfResponse();
        }

        private void Reset()
        {
            // Clears per-request state between keep-alive requests; the server, socket and streams
            // are kept.
            this.exception = null;
            this.requestReceived = false;
            this.requestCounter = 0;
            this.requestInfo = null;
            this.responseHeadersSent = false;
            this.responseEnded = false;
        }

        /// <summary>
        /// Reads the header block into a buffer of MaxRequestHeaderLength bytes, logs it with the
        /// keep-alive index when debug logging is on, then parses it. A result of 0 or less means
        /// EOF, a block that starts with the terminator, or a rejection already reported, and
        /// returns false, which ends the loop.
        /// </summary>
        private Boolean PrepareRequestInfo(Int32 keepAliveCounter)
        {
            var headerBuffer = new Byte[this.server.Settings.MaxRequestHeaderLength];
            var headerSize = this.ReadRequestHeaders(headerBuffer);
            if (headerSize <= 0)
            {
                return false;
            }

            if (Logging.Hosting.DebugEnabled())
            {
                var logBuilder = new MultilineTraceStringBuilder(
                    Resources.Log_Hosting_WebApplicationServer_TraceTag, this.requestCounter);
                logBuilder.Append(Resources.Log_Hosting_WebApplicationServer_RemoteAddressKey, this.RemoteEndPoint.Address);
                logBuilder.Append(Resources.Log_Hosting_WebApplicationServer_RemotePortKey, this.RemoteEndPoint.Port);
                logBuilder.Append(Resources.Log_Hosting_WebApplicationServer_KeepAliveCounterKey, keepAliveCounter);
                logBuilder.Append(Resources.Log_Hosting_WebApplicationServer_RequestKey,
                    Encoding.UTF8.GetString(headerBuffer, 0, headerSize));
                Logging.Hosting.Debug(5421, logBuilder.ToString());
            }

            return this.PrepareRequestInfo(headerBuffer, 0, headerSize);
        }

        /// <summary>
        /// Reads until CR LF CR LF is found and returns the header length without the terminator.
        /// Bytes read past the terminator are pushed back onto markedStream, so the body or a
        /// pipelined request is read next. Returns 0 when the peer closed before sending anything,
        /// and -1 after reporting a truncated or oversized header.
        /// </summary>
        private Int32 ReadRequestHeaders(Byte[] buffer)
        {
            var remainingLength = buffer.Length;
            var totalBytesRead = 0;
            // The mark spans the whole buffer, so up to that many bytes can be pushed back; the
            // finally block clears it.
            this.markedStream.Mark(MarkTarget.PushBack, remainingLength);
            try
            {
                var offset = 0;
                Int32 bytesRead;
                while (remainingLength > 0 && (bytesRead = this.markedStream.Read(buffer, totalBytesRead,
                    Math.Min(ReadBufferSize, remainingLength))) > 0)
                {
                    remainingLength -= bytesRead;
                    totalBytesRead += bytesRead;
                    var pendingLength = totalBytesRead - offset;
                    if (pendingLength >= 3)
                    {
                        Int32 headerOffset;
                        if ((headerOffset = WebApplicationUtility.FindBytesAtFirst(buffer,
                            offset, pendingLength, HeaderTerminator)) == -1)
                        {
                            // Keeps the last 3 scanned bytes in the next search, so a terminator
                            // split across reads is still found, for example a read ending
                            // "\r\n\r" followed by one starting "\n".
                            offset += pendingLength - 3;
                            continue;
                        }
                        // Example: 600 bytes read with the terminator at index 500 pushes back 600
                        // - 500 - 4 = 96 bytes and returns 500 as the header length.
                        this.markedStream.PushBack(MarkTarget.PushBack, totalBytesRead - headerOffset - HeaderTerminator.Length);
                        return headerOffset;
                    }
                }
            }
            finally
            {
                this.markedStream.Mark(MarkTarget.PushBack, 0);
            }
            // Reached without a terminator: 0 bytes means a clean EOF, space left means Read
            // returned 0 mid-header, and no space left means the header did not fit.
            if (totalBytesRead == 0)
            {
                return 0;   // EOF
            }
            else if (remainingLength > 0)
            {
                this.NotifyRejectRequest(Resources.RejectRequest_RequestHeaderEndNotFound);
                return -1;
            }
            else
            {
                this.NotifyRejectRequest(Resources.RejectRequest_RequestHeaderTooLarge);
                return -1;
            }
        }

        /// <summary>
        /// Splits the block at the first CR LF. The first line goes to ParseRequestLine, which
        /// creates requestInfo, and the rest becomes AllRawRequestHeaders as UTF-8 text. Headers
        /// are then parsed and the body stream prepared.
        /// </summary>
        private Boolean PrepareRequestInfo(Byte[] headerBuffer, Int32 headerOffset, Int32 headerLength)
        {
            if (headerLength == 0)
            {
                this.NotifyRejectRequest(Resources.RejectRequest_RequestLineIsEmpty);
                return false;
            }
            var newLineOffset = WebApplicationUtility.FindBytesAtFirst(headerBuffer, headerOffset, headerLength,
                HeaderSeparatorBytes);
            if (newLineOffset == -1)
            {
                // A block with no CR LF is a request line with no headers, and
                // AllRawRequestHeaders is set to "".
                newLineOffset = headerOffset + headerLength;
            }
            if (!this.ParseRequestLine(headerBuffer, headerOffset, newLineOffset - headerOffset))
            {
                return false;
            }
            // Example: "GET / HTTP/1.1\r\nHost: h" (23 bytes) has its CR LF at 14, so 23 - 14 - 2
            // = 7 bytes are taken from index 16, giving "Host: h".
            this.requestInfo.AllRawRequestHeaders = newLineOffset == headerOffset + headerLength ? String.Empty :
                Encoding.UTF8.GetString(headerBuffer, newLineOffset + HeaderSeparatorBytes.Length,
                headerLength - newLineOffset + headerOffset - HeaderSeparatorBytes.Length);
            // PrepareRequestBodyStream reads RequestHeaders, so header parsing must come first.
            if (!this.ParseRequestHeaders())
            {
                return false;
            }
            return this.PrepareRequestBodyStream();
        }

        /// <summary>
        /// The verb is the text before the first space and the version the text after the last
        /// space; the target is everything between, so spaces inside the target stay in rawUrl.
        /// Trace for "GET /a?x=1 HTTP/1.1" (19 bytes): the space at 3 gives "GET"; the last space
        /// at 10 gives "HTTP/1.1"; rawUrl is "/a?x=1"; the '?' at 6 leaves 3 query bytes, "x=1".
        /// </summary>
        private Boolean ParseRequestLine(Byte[] buffer, Int32 offset, Int32 length)
        {
            var spaceOffset = WebApplicationUtility.FindBytesAtFirst(buffer, offset, length, SpaceBytes);
            if (spaceOffset != -1)
            {
                var httpVerbName = Encoding.ASCII.GetString(buffer, offset, spaceOffset - offset);
                length -= spaceOffset - offset + SpaceBytes.Length;
                offset = spaceOffset + SpaceBytes.Length;
                spaceOffset = WebApplicationUtility.FindBytesAtLast(buffer, offset, length, SpaceBytes);
                if (spaceOffset != -1)
                {
                    var httpVersion = Encoding.ASCII.GetString(buffer, spaceOffset + 1,
                        length - (spaceOffset - offset + SpaceBytes.Length));
                    length = spaceOffset - offset;
                    var rawUrl = Encoding.ASCII.GetString(buffer, offset, length);
                    var questionMarkOffset = WebApplicationUtility.FindBytesAtFirst(buffer, offset, length,
                        QuestionMarkBytes);
                    Byte[] rawQueryString;
                    if (questionMarkOffset != -1)
                    {
                        length -= questionMarkOffset - offset + QuestionMarkBytes.Length;
                        rawQueryString = new Byte[length];
                        Buffer.BlockCopy(buffer, questionMarkOffset + QuestionMarkBytes.Length, rawQueryString, 0, length);
                    }
                    else
                    {
                        rawQueryString = null;
                    }
                    this.requestInfo = new RequestInfo(this.baseUri, httpVerbName, rawUrl, rawQueryString, httpVersion);
                    return true;
                }
            }
            // Reached when the line has fewer than two spaces.
            this.NotifyRejectRequest(Resources.RejectRequest_InvalidRequestLineFormat,
                Encoding.UTF8.GetString(buffer, offset, length));
            return false;
        }

        /// <summary>
        /// Only POST and PUT get a body stream. Other verbs return true with no stream even when
        /// they send Content-Length.
        /// </summary>
        private Boolean PrepareRequestBodyStream()
        {
            var httpVerbName = this.requestInfo.HttpVerbName.ToUpperInvariant();
            if (httpVerbName != "POST" && httpVerbName != "PUT")  /* https://tools.ietf.org/html/rfc7231#section-4.3.3 */
            {
                return true;
            }
            // Only the last Transfer-Encoding value is compared, with parameters removed, by exact
            // and case-sensitive match.
            if (this.requestInfo.ProtocolVersion >= System.Net.HttpVersion.Version11) // unsupported "Transfer-Encoding: chunked"
            {
                var transferEncodings = this.requestInfo.RequestHeaders.GetValues("Transfer-Encoding");
                if (transferEncodings != null && transferEncodings.Length > 0)
                {
                    var transferEncoding = ServerWorkerConnection.RemoveHeaderValueParameter(
                        transferEncodings[transferEncodings.Length - 1]);
                    if (transferEncoding != null && transferEncoding == "chunked")
                    {
                        this.NotifyRejectRequest(Resources.RejectRequest_RequestChunkedEncodedNotSupported);
                        this.SendBadRequest();
                        return false;
                    }
                }
            }
            var contentLengths = this.requestInfo.RequestHeaders[HttpRequestHeader.ContentLength];
            if (!String.IsNullOrEmpty(contentLengths))
            {
                Int64 contentLength;
                // No sign is allowed, so "-1" fails and is answered with 400, while " 42 " parses
                // as 42.
                if (!Int64.TryParse(contentLengths, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                    CultureInfo.InvariantCulture, out contentLength))
                {
                    this.NotifyRejectRequest(Resources.RejectRequest_RequestHeaderContentLengthInvalidValue, contentLengths);
                    this.SendBadRequest();
                    return false;
                }
                if (contentLength == 0)
                {
                    return true;
                }
                // The bytes read past the headers were pushed back onto markedStream, so the
                // body's first bytes are read from there.
                this.requestInfo.RequestStream = new LimitedLengthStream(this.markedStream, contentLength, 0, true);
                return true;
            }
            // A POST or PUT without Content-Length is refused with 400, for any HTTP version.
            this.NotifyRejectRequest(Resources.RejectRequest_RequestBodyLengthMissing);
            this.SendBadRequest();
            return false;
        }

        private void NotifyRejectRequest(String format, params Object[] args)
        {
            this.NotifyRejectRequest(Utility.Format(format, args));
        }

        private void NotifyRejectRequest(String message)
        {
            this.server.OnRejectRequest(new RejectRequestEventArgs(this.requestCounter,
                this.localEndPoint, this.remoteEndPoint, message));
        }

        /// <summary>
        /// Raises the begin event, lets the application call back into this connection, then raises
        /// the end event with the status and headers that WriteResponseHeaders recorded. If the
        /// application wrote no headers, those values are still 0 and null.
        /// </summary>
        private void InvokeProcessRequest(IWebApplication webApplication)
        {
            this.server.OnBeginRequest(new BeginRequestEventArgs(this.requestCounter,
                this.localEndPoint, this.remoteEndPoint, this.requestInfo.HttpVerbName,
                this.requestInfo.RawUrl, this.requestInfo.HttpVersion, this.requestInfo.RequestHeaders));
            webApplication.ProcessRequest(this);
            this.server.OnEndRequest(new EndRequestEventArgs(this.requestCounter,
                this.localEndPoint, this.remoteEndPoint, this.requestInfo.HttpVerbName,
                this.requestInfo.RawUrl, this.requestInfo.HttpVersion, this.requestInfo.RequestHeaders,
                this.requestInfo.StatusCode, this.requestInfo.StatusDescription, this.requestInfo.AllRawResponseHeaders));
        }

        private void WriteResponseHeaders(HttpStatusCode statusCode, String statusDescription,
            String headers, Int64? contentLength, Boolean keepAlive)
        {
            if (this.responseHeadersSent)
            {
                return;
            }
            // Set before writing, so even after a failed write no second header block, such as
            // Dispose's 500 page, is attempted.
            this.responseHeadersSent = true;
            if (this.requestInfo != null)
            {
                if (keepAlive && !this.requestInfo.KeepAliveSocket)
                {
                    keepAlive = false;
                }
            }
            var buffer = new StringBuilder();
            buffer.Append("HTTP/1.1 ");
            buffer.Append((Int32)statusCode);
            buffer.Append(' ');
            // A null description is filled from HttpWorkerRequest.GetStatusDescription, and the
            // filled value is the one recorded on requestInfo.
            buffer.Append(statusDescription ?? (statusDescription = HttpWorkerRequest.GetStatusDescription((Int32)statusCode)));
            buffer.Append(HeaderSeparator);
            if (this.serverHeaderLine != null)
            {
                buffer.Append(this.serverHeaderLine);
            }
            buffer.Append("Date: ");
            // The "R" format gives RFC 1123 GMT text, after the local time is converted to UTC.
            buffer.Append(DateTime.Now.ToUniversalTime().ToString("R", DateTimeFormatInfo.InvariantInfo));
            buffer.Append(HeaderSeparator);
            if (contentLength != null)
            {
                buffer.Append("Content-Length: ");
                buffer.Append(contentLength.Value.ToString(CultureInfo.InvariantCulture));
                buffer.Append(HeaderSeparator);
            }
            // Appended unchanged before the optional Connection line and the blank line, so each
            // header must already end in CR LF.
            if (headers != null)
            {
                buffer.Append(headers);
            }
            if (!keepAlive)
            {
                buffer.Append("Connection: Close");
                buffer.Append(HeaderSeparator);
            }
            buffer.Append(HeaderSeparator);
            var allRawResponseHeaders = buffer.ToString();
            if (this.requestInfo != null)
            {
                this.requestInfo.StatusCode = statusCode;
                this.requestInfo.StatusDescription = statusDescription;
                this.requestInfo.AllRawResponseHeaders = allRawResponseHeaders;
            }
            if (Logging.Hosting.DebugEnabled())
            {
                var logBuilder = new MultilineTraceStringBuilder(
                    Resources.Log_Hosting_WebApplicationServer_TraceTag, this.requestCounter);
                logBuilder.Append(Resources.Log_Hosting_WebApplicationServer_ResponseKey,
                    allRawResponseHeaders.Substring(0, buffer.Length - HeaderSeparator.Length * 2));
                Logging.Hosting.Debug(5422,
                    logBuilder.ToString());
            }
            var bytes = Encoding.UTF8.GetBytes(allRawResponseHeaders);
            this.WriteResponse(bytes, 0, bytes.Length);
            if (this.requestInfo != null)
            {
                // Stores the decision actually sent, so CanUseForNextRequest matches the
                // Connection header the client received.
                this.requestInfo.KeepAliveSocket = keepAlive;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "OK, ReThrow all errors.")]
        private void WriteResponse(Byte[] buffer, Int32 offset, Int32 count)
        {
            try
            {
                // Any write failure marks the connection as disconnected, so the keep-alive loop
                // stops, and the exception is rethrown to the caller.
                this.markedStream.Write(buffer, offset, count);
            }
            catch (Exception)
            {
                this.connected = false;
                throw;
            }
        }

        private Boolean CanUseForNextRequest()
        {
            // Reuse needs an ended response and a keep-alive decision. With a body, the stream
            // must be a LimitedLengthStream whose ReadLimitLength is 0; otherwise unread body
            // bytes would be parsed as the next request line, so the socket is not reused.
            if (!this.responseEnded || !this.requestInfo.KeepAliveSocket)
            {
                return false;
            }
            if (this.requestInfo.RequestStream == null)
            {
                return true;
            }

            // http://tools.ietf.org/html/rfc2616 section 8
            // clients SHOULD continue to read responses until they receive the appropriate status code
            var stream = this.requestInfo.RequestStream as LimitedLengthStream;
            return stream != null && stream.ReadLimitLength == 0;   // discard unreaded length
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "OK, Logged all errors.")]
        private Boolean WaitForRequest()
        {
            // Returns true only when bytes are waiting. Socket.Poll takes microseconds: a
            // 0.1-second poll comes first, then, if the socket is still connected, a poll for
            // KeepAliveTimeout, which is therefore also in microseconds. A peer that closed makes
            // Poll return with Available at 0, giving false. Errors are traced and also give
            // false.
            try
            {
                if (this.socket.Available > 0)
                {
                    return true;
                }
                this.socket.Poll(100000, SelectMode.SelectRead);
                if (this.socket.Available > 0)
                {
                    return true;
                }
                if (!this.socket.Connected)
                {
                    return false;
                }
                this.socket.Poll(this.server.Settings.KeepAliveTimeout, SelectMode.SelectRead);
                return this.socket.Available > 0;
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
                return false;
            }
            catch (Exception ex)
            {
                WebApplicationServer.PrintDebugTrace(this,
                    5424,
                    Resources.Log_Hosting_ServerWorkerConnection_WaitForRequestError, ex);
                return false;
            }
        }
    }
}
