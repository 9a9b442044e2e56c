/*
 * Adapts one IWebWorkerConnection to ASP.NET's worker request. Request getters read straight from
 * the connection, while SendStatus, the header methods and the content length only fill fields.
 * The first body write, flush or EndOfRequest passes all of them to the connection in one
 * WriteResponseHeaders call; after that, header calls are dropped. EndOfRequest also sets the
 * event that WebApplicationHost.ProcessRequest waits on before it disposes this object.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    /// Runs one ASP.NET request over a server connection. The response headers are collected and
    /// written before the first body bytes; EndOfRequest ends the response on the connection.
    /// </summary>
    internal sealed class ConnectionWorkerRequest : WorkerRequestBase
    {
        /// <summary>
        /// Serves both as the FileStream buffer size and as the largest chunk that
        /// SendResponseFromStream passes to SendResponseFromMemory.
        /// </summary>
        private const int SendResponseBufferSize = 8192;
        private readonly IWebWorkerConnection connection;
        private readonly ManualResetEvent endOfRequestEvent = new ManualResetEvent(false);
        private readonly StringBuilder responseHeaders = new StringBuilder();
        private WebHeaderCollection requestHeaders;
        /// <summary>
        /// Stays OK when the application never calls SendStatus.
        /// </summary>
        private HttpStatusCode statusCode = HttpStatusCode.OK;
        private string statusDescription;
        /// <summary>
        /// Null means no length is known; it is set at most once and handed to the connection with
        /// the headers.
        /// </summary>
        private long? contentLength;
        /// <summary>
        /// Once true, the status, header and content length calls have no further effect on the
        /// response.
        /// </summary>
        private bool responseHeadersSent;

        internal ConnectionWorkerRequest(IWebApplication webApplication, IWebWorkerConnection connection)
            : base(webApplication)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Signalled by EndOfRequest, which may come from another thread than the one that
        /// started the request.
        /// </summary>
        internal WaitHandle EndOfRequestHandle
        {
            get { return endOfRequestEvent; }
        }

        public override string GetUriPath()
        {
            return connection.TargetUri.AbsolutePath;
        }

        public override string GetQueryString()
        {
            byte[] rawQueryString = connection.RawQueryString;
            // A missing query string reads as empty rather than null.
            return rawQueryString == null ? string.Empty : Encoding.ASCII.GetString(rawQueryString);
        }

        public override byte[] GetQueryStringRawBytes()
        {
            return connection.RawQueryString;
        }

        public override string GetRawUrl()
        {
            return connection.RawUrl;
        }

        public override string GetHttpVerbName()
        {
            return connection.HttpVerbName;
        }

        public override string GetHttpVersion()
        {
            return connection.HttpVersion;
        }

        public override string GetRemoteAddress()
        {
            return connection.RemoteEndPoint.Address.ToString();
        }

        public override int GetRemotePort()
        {
            return connection.RemoteEndPoint.Port;
        }

        public override string GetLocalAddress()
        {
            return connection.LocalEndPoint.Address.ToString();
        }

        public override int GetLocalPort()
        {
            return connection.LocalEndPoint.Port;
        }

        public override bool IsClientConnected()
        {
            return connection.Connected;
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return connection.ReadRequestBody(buffer, 0, size);
        }

        public override int ReadEntityBody(byte[] buffer, int offset, int size)
        {
            return connection.ReadRequestBody(buffer, offset, size);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            // Only stored here; it reaches the client at the first WriteResponseHeaders, and a
            // change after that is never sent.
            this.statusCode = (HttpStatusCode)statusCode;
            this.statusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentLength)
            {
                // Routed through SendCalculatedContentLength so that the contentLength field is
                // set as well as the header line; a value that is not an integer makes long.Parse
                // throw.
                SendCalculatedContentLength(long.Parse(value, CultureInfo.InvariantCulture));
                return;
            }
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (responseHeadersSent)
                return;
            // Each header becomes one "name: value" line followed by the connection's separator.
            responseHeaders.Append(name).Append(": ").Append(value).Append(ServerWorkerConnection.HeaderSeparator);
        }

        public override void SendCalculatedContentLength(int contentLength)
        {
            SendCalculatedContentLength((long)contentLength);
        }

        /// <summary>
        /// The connection keeps itself alive only for a response whose length it is told, and the
        /// header itself goes in the preformatted headers.
        /// </summary>
        public override void SendCalculatedContentLength(long contentLength)
        {
            // The first length wins, so a known Content-Length header followed by a calculated
            // length adds only one header line.
            if (responseHeadersSent || this.contentLength != null)
                return;
            this.contentLength = contentLength;
            SendUnknownResponseHeader("Content-Length", contentLength.ToString(CultureInfo.InvariantCulture));
        }

        public override bool HeadersSent()
        {
            return responseHeadersSent;
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            WriteResponseHeaders();
            // With a length of zero this still sends the headers, which is how an empty write or a
            // flush commits them.
            if (length > 0)
                connection.WriteResponseBody(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, SendResponseBufferSize))
            {
                SendResponseFromStream(stream, offset, length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // The handle is not owned, so disposing the stream leaves the caller's handle open.
            using (var stream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read, SendResponseBufferSize))
            {
                SendResponseFromStream(stream, offset, length);
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
            WriteResponseHeaders();
        }

        public override void EndOfRequest()
        {
            try
            {
                // A response that wrote nothing, not even headers, is known to be empty.
                if (!responseHeadersSent)
                    SendCalculatedContentLength(0L);
                // The zero length set above must come before this call, because the headers carry
                // it.
                WriteResponseHeaders();
                connection.EndOfResponse();
            }
            finally
            {
                // In finally so that a failing connection still releases the thread waiting in
                // ProcessRequest.
                endOfRequestEvent.Set();
            }
        }

        protected override WebHeaderCollection GetRequestHeaders()
        {
            // Read once: every read of the connection's headers copies them across domains.
            return requestHeaders ?? (requestHeaders = connection.RequestHeaders);
        }

        protected override void Dispose(bool disposing)
        {
            // The event is closed only on explicit disposal.
            if (disposing)
                endOfRequestEvent.Close();
            base.Dispose(disposing);
        }

        private void WriteResponseHeaders()
        {
            if (responseHeadersSent)
                return;
            // Set before the write, so if the connection throws, later calls do not try to send
            // the headers again.
            responseHeadersSent = true;
            connection.WriteResponseHeaders(statusCode, statusDescription, responseHeaders.ToString(), contentLength);
        }

        /// <summary>
        /// Copies length bytes from offset in chunks of up to 8192 bytes; a negative length sends
        /// the rest of the file.
        /// </summary>
        private void SendResponseFromStream(Stream stream, long offset, long length)
        {
            // An offset of zero or less leaves the stream where it is, which is the start for a
            // freshly opened file.
            if (offset > 0)
                stream.Position = offset;
            // For example, a 20000-byte file with offset 5000 and length -1 sends 15000 bytes, in
            // chunks of 8192 and 6808.
            if (length < 0)
                length = stream.Length - stream.Position;
            byte[] buffer = new byte[SendResponseBufferSize];
            int count;
            // Math.Min keeps the count within int range; the loop also stops when Read returns 0,
            // so a file shorter than the requested length ends early.
            while (length > 0 && (count = stream.Read(buffer, 0, (int)Math.Min(SendResponseBufferSize, length))) > 0)
            {
                SendResponseFromMemory(buffer, count);
                length -= count;
            }
        }
    }
}
