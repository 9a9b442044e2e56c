/*
 * Acts as the worker request for one in-process request: request data comes from a
 * WebApplicationHostRequest, and the response is gathered into a CoreResponseData in memory.
 * Callers first set status and headers through the Send methods, then write the body from memory
 * or files; FlushResponse records its length, and EndOfRequest rewinds the body and builds the
 * HttpWebResponse that Response returns. The responseHeadersSent flag ties these steps together:
 * after any body write, flush or end, header calls are ignored. EndOfRequest may run only once,
 * and Response throws until it has run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using Microsoft.Win32.SafeHandles;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    internal class HttpWebWorkerRequest : WorkerRequestBase
    {
        /// <summary>
        /// Used both as the FileStream buffer size and as the largest chunk copied per read in
        /// SendResponseFromFile.
        /// </summary>
        private const int SendResponseBufferSize = 8192; // 8K
        private readonly WebApplicationHostRequest request;
        private readonly CoreResponseData coreResponseData;
        /// <summary>
        /// Null until EndOfRequest; it is both the result and the marker that the request has
        /// ended.
        /// </summary>
        private HttpWebResponse response;
        private string queryString;
        /// <summary>
        /// Set by body writes, flushes and EndOfRequest; once true, SendKnownResponseHeader,
        /// SendUnknownResponseHeader and SendCalculatedContentLength return without adding
        /// anything.
        /// </summary>
        private bool responseHeadersSent;

        internal HttpWebWorkerRequest(IWebApplication webApplication, WebApplicationHostRequest request)
            : base(webApplication)
        {
            this.request = request;
            // Headers and stream are assigned at once so later header Add and body Write calls
            // have targets; the ResponseStream keeps every written byte in memory until
            // EndOfRequest rewinds it.
            coreResponseData = new CoreResponseData();
            coreResponseData.ResponseHeaders = new WebHeaderCollection();
            coreResponseData.ConnectionStream = new ResponseStream();
        }

        /// <summary>
        /// The response is read from the caller's domain through a proxy. Mono's MemoryStream.Read
        /// lacks [In, Out] on its buffer, so the bytes read would not come back to the caller.
        /// </summary>
        private sealed class ResponseStream : MemoryStream
        {
            public override int Read([In, Out] byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, count);
            }
        }

        internal HttpWebResponse Response
        {
            get
            {
                if (response == null)
                    throw new InvalidOperationException(Resources.InvalidOperation_HttpWebWorkerRequest_DoesNotCalledEndOfRequest);
                return response;
            }
        }

        public override string GetUriPath()
        {
            return request.AbsolutePath;
        }

        public override string GetFilePath()
        {
            // A null FilePath or PathInfo from the request falls back to the base class result.
            return request.FilePath ?? base.GetFilePath();
        }

        public override string GetPathInfo()
        {
            return request.PathInfo ?? base.GetPathInfo();
        }

        public override string GetQueryString()
        {
            // Caches the first non-null QueryPart; a null QueryPart is not cached and is read
            // again on the next call.
            return queryString ?? (queryString = request.QueryPart);
        }

        public override string GetRawUrl()
        {
            return request.RawUrl;
        }

        public override string GetHttpVerbName()
        {
            return request.Method;
        }

        public override string GetHttpVersion()
        {
            // For a ProtocolVersion of 1.1 this yields "HTTP/1.1".
            return string.Format(CultureInfo.InvariantCulture, "HTTP/{0}.{1}", request.ProtocolVersion.Major, request.ProtocolVersion.Minor);
        }

        public override string GetRemoteAddress()
        {
            // Fixed loopback addresses and the ports 65535 (remote) and 65534 (local) are reported
            // for every request; the local port also goes into the URI that EndOfRequest builds.
            return IPAddress.Loopback.ToString();
        }

        public override int GetRemotePort()
        {
            return UInt16.MaxValue;
        }

        public override string GetLocalAddress()
        {
            return IPAddress.Loopback.ToString();
        }

        public override int GetLocalPort()
        {
            return UInt16.MaxValue - 1;
        }

        public override byte[] GetQueryStringRawBytes()
        {
            // Null or empty yields null; otherwise the UTF-8 bytes, so "q=é" gives four bytes
            // because é takes two.
            string value = GetQueryString();
            if (string.IsNullOrEmpty(value))
                return null;
            return Encoding.UTF8.GetBytes(value);
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            ReadEntityBodyDelegate readEntityBodyDelegate = request.ReadEntityBodyDelegate;
            // Without a delegate the request has no body, and returning 0 reports its end at once.
            if (readEntityBodyDelegate == null)
                return 0;
            return readEntityBodyDelegate(buffer, 0, size);
        }

        public override int ReadEntityBody(byte[] buffer, int offset, int size)
        {
            ReadEntityBodyDelegate readEntityBodyDelegate = request.ReadEntityBodyDelegate;
            if (readEntityBodyDelegate == null)
                return 0;
            return readEntityBodyDelegate(buffer, offset, size);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            coreResponseData.StatusCode = (HttpStatusCode)statusCode;
            coreResponseData.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Headers added after the body has started are dropped silently;
            // WebHeaderCollection.Add appends to an existing header of the same name.
            if (responseHeadersSent)
                return;
            // GetKnownResponseHeaderName maps the index to its header name.
            coreResponseData.ResponseHeaders.Add(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (responseHeadersSent)
                return;
            coreResponseData.ResponseHeaders.Add(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            // Marks headers as sent, so any header call after the first body write is ignored.
            responseHeadersSent = true;
            coreResponseData.ConnectionStream.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            responseHeadersSent = true;
            // FileShare.Read lets others read the file during the copy; the stream is disposed
            // once the copy ends.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, SendResponseBufferSize))
            {
                SendResponseFromFile(stream.SafeFileHandle, offset, length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            responseHeadersSent = true;
            // With ownsHandle false, disposing the wrapper leaves the caller's handle open.
            using (var handleWrapper = new SafeFileHandle(handle, false))
            {
                SendResponseFromFile(handleWrapper, offset, length);
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
            responseHeadersSent = true;
            // Records the total bytes written so far; each flush overwrites it, so 100 bytes, a
            // flush, then 50 more and another flush gives 150.
            coreResponseData.ContentLength = coreResponseData.ConnectionStream.Length;
        }

        public override void EndOfRequest()
        {
            // A second call throws, because response is already set.
            if (response != null)
                throw new InvalidOperationException(Resources.InvalidOperation_HttpWebWorkerRequest_AlreadyCalledEndOfRequest);

            responseHeadersSent = true;
            // Shorthand for CoreResponseData.ConnectionStream.Seek(0, SeekOrigin.Begin)
            coreResponseData.ConnectionStream.Position = 0;
            if (MonoHttpWebResponseConstructor != null)
            {
                // Mono: the response takes URI, method, status and headers, and its body,
                // description and length go into its fields.
                response = (HttpWebResponse)MonoHttpWebResponseConstructor.Invoke(new object[]
                    {
                        new Uri("http://" + GetServerName() + ":" + GetLocalPort() + GetRawUrl()),
                        request.Method,
                        coreResponseData.StatusCode,
                        coreResponseData.ResponseHeaders
                    });
                // The contentLength set here is whatever FlushResponse last stored in
                // ContentLength.
                typeof(HttpWebResponse).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(response, coreResponseData.ConnectionStream);
                typeof(HttpWebResponse).GetField("contentLength", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(response, coreResponseData.ContentLength);
                // Only a non-null description is copied, so otherwise the response keeps the value
                // its constructor gave it.
                if (coreResponseData.StatusDescription != null)
                    typeof(HttpWebResponse).GetField("statusDescription", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(response, coreResponseData.StatusDescription);
                return;
            }
            response = (HttpWebResponse)HttpWebResponseConstructor.Invoke(new[]
                {
                    new Uri("http://" + GetServerName() + ":" + GetLocalPort() + GetRawUrl()),
                    KnownHttpVerb.ConvertFrom(request.Method),
                    coreResponseData.OriginalObject,
                    null,
                    false,
                    DecompressionMethods.None,
                    false,
                    null
                });
        }

        public override void SendCalculatedContentLength(int contentLength)
        {
            // Widens to long and uses the same headers-sent rule.
            SendCalculatedContentLength((long)contentLength);
        }

        public override void SendCalculatedContentLength(long contentLength)
        {
            if (responseHeadersSent)
                return;
            // Formatted with the invariant culture, so 1234 becomes "1234" with no group
            // separators.
            coreResponseData.ResponseHeaders.Add(HttpResponseHeader.ContentLength, contentLength.ToString(CultureInfo.InvariantCulture));
        }

        public override bool HeadersSent()
        {
            return responseHeadersSent;
        }

        protected override WebHeaderCollection GetRequestHeaders()
        {
            return request.RawHeaders;
        }

        /// <summary>
        /// Mono's internal HttpWebResponse(Uri, string, HttpStatusCode, WebHeaderCollection); null
        /// on .NET, where the constructor below is used instead.
        /// </summary>
        private static readonly ConstructorInfo MonoHttpWebResponseConstructor = typeof(HttpWebResponse).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Uri), typeof(string), typeof(HttpStatusCode), typeof(WebHeaderCollection) }, null);

        /// <summary>
        /// Relies on MonoHttpWebResponseConstructor being initialized first, as it is declared
        /// above; on Mono this lookup is skipped and the field stays null.
        /// </summary>
        private static readonly ConstructorInfo HttpWebResponseConstructor = MonoHttpWebResponseConstructor == null ? FindHttpWebResponseConstructor() : null;

        private static ConstructorInfo FindHttpWebResponseConstructor()
        {
            // Matches the exact parameter types; if none matches, MissingMethodException is thrown
            // from the static initializer and the type fails to initialize.
            ConstructorInfo constructor = typeof(HttpWebResponse).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Uri), KnownHttpVerb.OriginalType, CoreResponseData.OriginalType, typeof(string), typeof(bool), typeof(DecompressionMethods), typeof(bool), typeof(string) }, null);
            if (constructor == null)
                throw new MissingMethodException(Utility.Format(Resources.MissingMethod_ConstructorNotFound, typeof(HttpWebResponse).FullName));
            return constructor;
        }

        /// <summary>
        /// Copies up to length bytes starting at offset. For a length of 20000 the reads take 8192,
        /// 8192 and 3616 bytes, and the loop breaks when length reaches 0; a file that ends sooner
        /// stops the loop when Read returns 0.
        /// </summary>
        private void SendResponseFromFile(SafeFileHandle handle, long offset, long length)
        {
            byte[] buffer = new byte[SendResponseBufferSize];
            using (FileStream sourceStream = new FileStream(handle, FileAccess.Read, SendResponseBufferSize))
            {
                if (offset > 0)
                    sourceStream.Position = offset;
                Stream destinationStream = coreResponseData.ConnectionStream;
                int count;
                // Math.Min keeps each request at most 8192, so the cast to int cannot overflow for
                // a positive length.
                while ((count = sourceStream.Read(buffer, 0, (int)Math.Min(SendResponseBufferSize, length))) != 0)
                {
                    destinationStream.Write(buffer, 0, count);
                    length -= count;
                    if (length == 0)
                        break;
                };
            }
        }
    }
}
