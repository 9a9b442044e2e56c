/*
 * Hosts web applications on one or more TCP endpoints. The constructor copies and checks the
 * endpoints, and Start then binds one listener per endpoint and begins asynchronous accepts. Each
 * accepted socket is wrapped in a ServerWorkerConnection and queued on the settings' thread pool,
 * after which that listener's accept is started again. Connections call back into the server to
 * find the application whose virtual path is the longest prefix of the request path, and to raise
 * the error, reject, begin and end request events. Dispose stops every listener and then disposes
 * the registered applications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    public class WebApplicationServer : IDisposable
    {
        private readonly WebApplicationServerSettings settings;
        /// <summary>
        /// Mutable because Start overwrites each entry with the endpoint the listener actually
        /// bound to.
        /// </summary>
        private readonly List<IPEndPoint> endPoints;
        /// <summary>
        /// A read-only view over the same list, so EndPoints shows the bound endpoints that Start
        /// wrote back.
        /// </summary>
        private readonly ReadOnlyCollection<IPEndPoint> readOnlyEndPoints;
        /// <summary>
        /// Kept in the same order as endPoints, so index i pairs a listener with its endpoint.
        /// </summary>
        private readonly IList<TcpListener> tcpListeners;

        /// <summary>
        /// Passing null settings makes the constructor fall back to a default
        /// WebApplicationServerSettings.
        /// </summary>
        public WebApplicationServer(IPAddress address, Int32 port) : this(address, port, null)
        {
        }

        public WebApplicationServer(IPAddress address, Int32 port, WebApplicationServerSettings settings)
            : this(new IPEndPoint(address, port), settings)
        {
        }

        public WebApplicationServer(IPEndPoint endPoint) : this(endPoint, null)
        {
        }

        public WebApplicationServer(IPEndPoint endPoint, WebApplicationServerSettings settings)
            : this(new[] { endPoint }, settings)
        {
        }

        public WebApplicationServer(IEnumerable<IPEndPoint> endPointCollection) : this(endPointCollection, null)
        {
        }

        /// <summary>
        /// Construction also starts listening, so a constructed instance is already accepting
        /// connections. If any bind fails, Start disposes what it created and the exception leaves
        /// the constructor.
        /// </summary>
        public WebApplicationServer(IEnumerable<IPEndPoint> endPointCollection, WebApplicationServerSettings settings)
        {
            if (endPointCollection == null)
            {
                throw new ArgumentNullException("endPointCollection");
            }

            // Copying the sequence lets Count be checked and keeps later changes to the caller's
            // collection from affecting the server.
            this.endPoints = new List<IPEndPoint>(endPointCollection);

            if (this.endPoints.Count == 0)
            {
                throw new ArgumentException(Resources.Argument_EmptyCollection, "endPointCollection");
            }

            this.readOnlyEndPoints = this.endPoints.AsReadOnly();
            this.tcpListeners = new List<TcpListener>(this.endPoints.Count);
            // Assigned before Start because Start reads ListenBacklog and the accept path reads
            // ThreadPool.
            this.settings = settings ?? new WebApplicationServerSettings();
            Start();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this collection exists before
        /// Start can accept a connection.
        /// </summary>
        private readonly WebApplicationCollection webApplications = new WebApplicationCollection();

        public event EventHandler<ExceptionEventArgs> Error;
        public event EventHandler<RejectRequestEventArgs> RejectRequest;
        public event EventHandler<BeginRequestEventArgs> BeginRequest;
        public event EventHandler<EndRequestEventArgs> EndRequest;

        public WebApplicationServerSettings Settings
        {
            get { return this.settings; }
        }

        public IList<IPEndPoint> EndPoints
        {
            get { return this.readOnlyEndPoints; }
        }

        public WebApplicationCollection WebApplications
        {
            get { return this.webApplications; }
        }

        /// <summary>
        /// Errors from Stop are swallowed so the remaining listeners are still stopped and the
        /// applications still disposed. Start also calls this method on failure.
        /// </summary>
        public void Dispose()
        {
            foreach (TcpListener tcpListener in this.tcpListeners)
            {
                try
                {
                    tcpListener.Stop();
                }
                catch (SocketException)
                {
                }
            }

            this.webApplications.Dispose();
        }

        internal static void PrintDebugTrace(ServerWorkerConnection connection, Int32 id, String message, Exception exception)
        {
            // Uses the connection's request counter as the trace number, or 0 when it has none.
            var builder = new MultilineTraceStringBuilder(Resources.Log_Hosting_WebApplicationServer_TraceTag, connection.RequestCounter ?? 0, message, true);
            CollectException(builder, exception);
            Logging.Hosting.Debug(id, builder.ToString());
        }

        internal void OnError(ExceptionEventArgs e)
        {
            // The error is logged before handlers run, so it is recorded even when no handler is
            // subscribed.
            var builder = new MultilineTraceStringBuilder(Resources.Log_Hosting_WebApplicationServer_TraceTag, 0, Resources.Log_Hosting_WebApplicationServer_TraceError, false);
            CollectException(builder, e.Exception);
            Logging.Hosting.Information(5411, builder.ToString());

            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<ExceptionEventArgs> handler = this.Error;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnRejectRequest(RejectRequestEventArgs e)
        {
            // Written to the event log with the reject message and both local and remote address
            // and port.
            Logging.Hosting.Information(LoggingTargets.EventLog, 5412, Resources.Log_Hosting_WebApplicationServer_RejectRequest, e.Message, WebUtility.Format(e.LocalEndPoint.Address), e.LocalEndPoint.Port, WebUtility.Format(e.RemoteEndPoint.Address), e.RemoteEndPoint.Port);

            EventHandler<RejectRequestEventArgs> handler = this.RejectRequest;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnBeginRequest(BeginRequestEventArgs e)
        {
            EventHandler<BeginRequestEventArgs> handler = this.BeginRequest;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnEndRequest(EndRequestEventArgs e)
        {
            EventHandler<EndRequestEventArgs> handler = this.EndRequest;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal IWebApplication FindWebLocation(IWebWorkerConnection connection)
        {
            // Matches by case-insensitive path prefix, and the longest prefix wins, so a "/"
            // application does not shadow "/app". A virtual path "/app" also matches
            // "/application/page".
            IWebApplication found = null;
            String foundPath = null;
            foreach (IWebApplication item in this.webApplications)
            {
                String virtualPath = item.VirtualPath;
                // Only a strictly longer path replaces the current match, so among equal-length
                // paths the first one enumerated is kept. When nothing matches, the method returns
                // null.
                if (connection.TargetUri.AbsolutePath.StartsWith(virtualPath, StringComparison.InvariantCultureIgnoreCase) && (foundPath == null || virtualPath.Length > foundPath.Length))
                {
                    found = item;
                    foundPath = virtualPath;
                }
            }
            return found;
        }

        /// <summary>
        /// Walks the InnerException chain from outer to inner. For each exception it appends the
        /// type, the message, the property values reported through OnProperty, and the stack trace
        /// when there is one.
        /// </summary>
        internal static void CollectException(MultilineTraceStringBuilder builder, Exception exception)
        {
            while (exception != null)
            {
                builder.Append(Resources.Log_Hosting_WebApplicationServer_ExceptionType, exception.GetType().FullName);
                builder.Append(Resources.Log_Hosting_WebApplicationServer_ExceptionMessage, exception.Message);
                LoggingHelper.CollectPropertyValues(exception, OnProperty);

                String stackTrace = exception.StackTrace;

                if (!String.IsNullOrEmpty(stackTrace))
                {
                    builder.Append(Resources.Log_Hosting_WebApplicationServer_ExceptionStack, stackTrace);
                }

                exception = exception.InnerException;
            }

            // Captures builder. The label is formatted with the property name, and the index is
            // included only for indexed values.
            void OnProperty(string name, object index, object value)
            {
                String property = String.Format(CultureInfo.CurrentCulture, Resources.Log_Hosting_WebApplicationServer_ExceptionProperty, name);

                if (index != null)
                {
                    builder.Append(property, index, value);
                }
                else
                {
                    builder.Append(property, value);
                }
            }
        }

        /// <summary>
        /// Runs in three phases: create all listeners, start them all, then begin accepting. A bind
        /// failure on any endpoint therefore surfaces before any accept is pending. If any step
        /// throws, complete stays false and the finally disposes the listeners created so far.
        /// </summary>
        private void Start()
        {
            Boolean complete = false;

            try
            {
                foreach (IPEndPoint endPoint in this.endPoints)
                {
                    var tcpListener = new TcpListener(endPoint);
                    this.tcpListeners.Add(tcpListener);
                }

                for (var i = 0; i < this.endPoints.Count; i++)
                {
                    TcpListener tcpListener = this.tcpListeners[i];
                    tcpListener.Start(this.settings.ListenBacklog);
                    // Writes back the bound endpoint. For example, an endpoint with port 0 becomes
                    // the port the system assigned, and EndPoints then reports that port.
                    this.endPoints[i] = (IPEndPoint)tcpListener.Server.LocalEndPoint;
                }

                foreach (TcpListener tcpListener in this.tcpListeners)
                {
                    BeginAcceptTcpClient(tcpListener);
                }

                complete = true;
            }
            finally
            {
                if (!complete)
                {
                    Dispose();
                }
            }
        }

        private void BeginAcceptTcpClient(TcpListener tcpListener)
        {
            try
            {
                tcpListener.BeginAcceptTcpClient(AcceptSocketHandler, tcpListener);
            }
            catch (SocketException ex)
            {
                // Wraps the socket failure with the listener's endpoint so the caller knows which
                // listener could not accept.
                throw new WebApplicationServerException(Resources.WebApplicationServer_CannotStartAccept, (IPEndPoint)tcpListener.Server.LocalEndPoint, ex);
            }
            catch (ObjectDisposedException)
            {
                // Listener is disposed
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK.")]
        private void AcceptSocketHandler(IAsyncResult ar)
        {
            var tcpListener = (TcpListener)ar.AsyncState;

            // Ensure listener is listening
            if (tcpListener.Server == null || !tcpListener.Server.IsBound)
            {
                // Returning here, before the try blocks, skips the re-arm, so accepting on this
                // listener stops.
                return;
            }

            // Set only when the listener is found disposed; it tells the outer finally not to
            // start another accept.
            var listenerDisposed = false;

            try
            {
                Socket socket;
                IPEndPoint local, remote;

                try
                {
                    socket = tcpListener.EndAcceptSocket(ar);
                    local = (IPEndPoint)socket.LocalEndPoint;
                    remote = (IPEndPoint)socket.RemoteEndPoint;
                }
                catch (ObjectDisposedException)
                {
                    // Listener stopped
                    listenerDisposed = true;
                    return;
                }
                catch (SocketException ex)
                {
                    // A failed accept is logged with its socket, Winsock and native error codes.
                    // The finally below still starts the next accept.
                    Logging.Hosting.Information(LoggingTargets.EventLog, 5413, String.Format(CultureInfo.CurrentCulture, Resources.Log_Hosting_WebApplicationServer_AcceptSocketException, ex.SocketErrorCode, ex.ErrorCode, ex.NativeErrorCode), ex);
                    return;
                }
                catch (ThreadAbortException)
                {
                    // Rethrown so the general catch below does not log and swallow a thread abort.
                    throw;
                }
                catch (Exception ex)
                {
                    Logging.Hosting.Information(LoggingTargets.EventLog, 5414, Resources.Log_Hosting_WebApplicationServer_AcceptException, ex);
                    return;
                }

                var connection = new ServerWorkerConnection(this, socket);

                try
                {
                    try
                    {
                        // The worker thread runs ProcessRequest. Setting connection to null right
                        // after queuing hands ownership to that worker, so the finally does not
                        // close a connection that is being processed.
                        this.settings.ThreadPool.QueueUserWorkItem(arg => ((ServerWorkerConnection)arg).ProcessRequest(), connection);
                        connection = null;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The connection could not be queued; the error is reported with both
                        // endpoints, and the finally closes the socket.
                        OnError(new ExceptionEventArgs(new WebApplicationConnectionException(Resources.WebApplicationServer_CannotProcessRequestByThreadPool, local, remote, ex)));
                    }
                }
                finally
                {
                    if (connection != null)
                    {
                        connection.Close();
                    }
                }
            }
            finally
            {
                // The next accept is started after socket errors and queuing failures too, so one
                // bad connection does not stop the listener.
                if (!listenerDisposed)
                {
                    try
                    {
                        BeginAcceptTcpClient(tcpListener);
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A failure to start the next accept, such as the
                        // WebApplicationServerException thrown by BeginAcceptTcpClient, is
                        // reported through OnError rather than thrown on the callback thread; the
                        // listener then has no accept pending.
                        OnError(new ExceptionEventArgs(ex));
                    }
                }
            }
        }
    }
}
