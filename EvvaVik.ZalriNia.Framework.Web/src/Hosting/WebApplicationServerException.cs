using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    ///     Represents the exception that is thrown when occurred a failure by Web application server.
    /// </summary>
    [Serializable]
    public class WebApplicationServerException : Exception
    {
        /// <summary>
        /// Key under which EndPoint is stored during serialization. The deserializing constructor
        /// reads the same key, so both sides must keep it identical.
        /// </summary>
        private const string EndPointSerializationName = "WebApplicationServer_EndPoint";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPEndPoint endPoint;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationServerException"/> class with a specified error message and a end point of connection.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="endPoint">The <see cref="IPEndPoint"/> of connection.</param>
        public WebApplicationServerException(string message, IPEndPoint endPoint)
            : base(message)
        {
            this.endPoint = endPoint;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationServerException"/> class with a specified error message, a end point of connection and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="endPoint">The <see cref="IPEndPoint"/> of connection.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public WebApplicationServerException(string message, IPEndPoint endPoint, Exception innerException)
            : base(message, innerException)
        {
            this.endPoint = endPoint;
        }
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationServerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="SerializationException">The class name is a null reference (Nothing in Visual Basic) or <see cref="Exception.HResult"/> is zero (0).</exception>
        protected WebApplicationServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // The end point was stored by GetObjectData under the same key, and a null stored
            // there comes back as null.
            endPoint = (IPEndPoint)info.GetValue(EndPointSerializationName, typeof(IPEndPoint));
        }

        /// <summary>
        ///     Gets the end point of connection.
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                return endPoint;
            }
        }

        /// <summary>
        ///     Gets text describing the current exception.
        /// </summary>
        public override string Message
        {
            get
            {
                string message = base.Message;
                // The end point is added to the message only when it is present. A null end point
                // leaves the base message unchanged.
                if (endPoint != null)
                    message = Utility.Format(Resources.WebApplicationServer_MessageFormat, message, endPoint.Address, endPoint.Port);
                return message;
            }
        }

        /// <summary>
        ///     Sets the <see cref="SerializationInfo"/> object with the end point of connection and additional exception information.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).</exception>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Base data is written first, then the end point, which the deserializing constructor
            // reads after the base constructor has run.
            base.GetObjectData(info, context);
            info.AddValue(EndPointSerializationName, endPoint);
        }
    }

    /// <summary>
    ///     Represents the exception that is thrown when occurred a failure, between local server and remote host, by Web application server.
    /// </summary>
    [Serializable]
    public class WebApplicationConnectionException : WebApplicationServerException
    {
        /// <summary>
        /// The key must stay identical to the one read in the deserializing constructor, spelling
        /// included, or the remote end point is lost in a round trip.
        /// </summary>
        private const string RemoteEndPointSerializationName = "WebApplicationConnection_RemoveEndPoint";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPEndPoint remoteEndPoint;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationConnectionException"/> class with a specified error message, a local end point and a remote end point of connection.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="localEndPoint">The <see cref="IPEndPoint"/> of connection.</param>
        /// <param name="remoteEndPoint">The remote <see cref="IPEndPoint"/> of connection.</param>
        public WebApplicationConnectionException(string message, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
            : base(message, localEndPoint)
        {
            // The local end point is stored by the base class, so only the remote one is kept
            // here.
            this.remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationConnectionException"/> class with a specified error message, a local end point, a remove end point of connection and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="localEndPoint">The <see cref="IPEndPoint"/> of connection.</param>
        /// <param name="remoteEndPoint">The remote <see cref="IPEndPoint"/> of connection.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public WebApplicationConnectionException(string message, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, Exception innerException)
            : base(message, localEndPoint, innerException)
        {
            this.remoteEndPoint = remoteEndPoint;
        }
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationConnectionException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).</exception>
        /// <exception cref="SerializationException">The class name is a null reference (Nothing in Visual Basic) or <see cref="Exception.HResult"/> is zero (0).</exception>
        protected WebApplicationConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Runs after the base constructor has restored the local end point.
            remoteEndPoint = (IPEndPoint)info.GetValue(RemoteEndPointSerializationName, typeof(IPEndPoint));
        }

        /// <summary>
        ///     Gets the end point of local connection.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                return EndPoint;
            }
        }

        /// <summary>
        ///     Gets the end point of remote connection.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                return remoteEndPoint;
            }
        }

        /// <summary>
        ///     Gets text describing the current exception.
        /// </summary>
        public override string Message
        {
            get
            {
                // base.Message already contains the local end point when there is one, so the
                // remote end point is appended after it.
                string message = base.Message;
                if (remoteEndPoint != null)
                    message = Utility.Format(Resources.WebApplicationConnection_MessageFormat, message, remoteEndPoint.Address, remoteEndPoint.Port);
                return message;
            }
        }

        /// <summary>
        /// Hides the inherited EndPoint so that callers of this type see only LocalEndPoint and
        /// RemoteEndPoint. Code holding a base-class reference still reaches EndPoint.
        /// </summary>
        private new IPEndPoint EndPoint
        {
            get
            {
                return base.EndPoint;
            }
        }

        /// <summary>
        ///     Sets the <see cref="SerializationInfo"/> object with a local and remote end point of connection and additional exception information.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).</exception>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            // The base call stores the local end point. Only the remote one is added here.
            info.AddValue(RemoteEndPointSerializationName, remoteEndPoint);
        }
    }
}
