using System.Diagnostics;
using System.Net;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    ///     The base event argument for working with a request on the web application server.
    /// </summary>
    public abstract class RequestEventArgs : System.EventArgs
    {
        /// <summary>
        /// Hidden from the debugger because the public properties expose the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int requestCounter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPEndPoint localEndPoint;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPEndPoint remoteEndPoint;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RequestEventArgs" /> class.
        /// </summary>
        /// <param name="requestCounter">The unique counter of request.</param>
        /// <param name="localEndPoint">The local <see cref="IPEndPoint"/>.</param>
        /// <param name="remoteEndPoint">The remote <see cref="IPEndPoint"/>.</param>
        protected RequestEventArgs(int requestCounter, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            this.requestCounter = requestCounter;
            this.localEndPoint = localEndPoint;
            this.remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        ///     Gets the unique counter of request.
        /// </summary>
        public int RequestCounter
        {
            get
            {
                return requestCounter;
            }
        }

        /// <summary>
        ///     Gets the local <see cref="IPEndPoint"/>.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                return localEndPoint;
            }
        }

        /// <summary>
        ///     Gets the remote <see cref="IPEndPoint"/>.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                return remoteEndPoint;
            }
        }
    }

    /// <summary>
    ///     Provides data for the rejecting a request.
    /// </summary>
    [DebuggerDisplay("\\{RequestCounter = {RequestCounter} Message = {message}\\}")]
    public class RejectRequestEventArgs : RequestEventArgs
    {
        /// <summary>
        /// DebuggerDisplay reads this field directly, so renaming it means updating the attribute
        /// string as well.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string message;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RejectRequestEventArgs"/> class.
        /// </summary>
        /// <param name="requestCounter">The unique counter of request.</param>
        /// <param name="localEndPoint">The local <see cref="IPEndPoint"/>.</param>
        /// <param name="remoteEndPoint">The remote <see cref="IPEndPoint"/>.</param>
        /// <param name="message">The message what wrote when a request is rejected.</param>
        public RejectRequestEventArgs(int requestCounter, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, string message)
            : base(requestCounter, localEndPoint, remoteEndPoint)
        {
            this.message = message;
        }

        /// <summary>
        ///     Gets the message what wrote when a request is rejected.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
        }
    }
}
