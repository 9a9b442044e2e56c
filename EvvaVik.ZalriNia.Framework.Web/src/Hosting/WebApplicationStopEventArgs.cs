using System;
using System.Diagnostics;
using System.Web;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    ///     Provides data for the stopping of a Web application.
    /// </summary>
    [DebuggerDisplay("\\{Immediate = {immediate} ShutdownReason = {shutdownReason}\\}")]
    [Serializable]
    public class WebApplicationStopEventArgs : EventArgs
    {
        /// <summary>
        /// The backing fields are hidden from the debugger because the public properties show the
        /// same values. DebuggerDisplay reads the fields directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string applicationId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool immediate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ApplicationShutdownReason shutdownReason;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WebApplicationStopEventArgs"/> class.
        /// </summary>
        /// <param name="applicationId">The id of ASP.NET application.</param>
        /// <param name="immediate"><c>true</c> to stop the application immediate, otherwise <c>false</c>.</param>
        /// <param name="shutdownReason">One of the <see cref="ApplicationShutdownReason"/> values.</param>
        public WebApplicationStopEventArgs(string applicationId, bool immediate, ApplicationShutdownReason shutdownReason)
        {
            this.applicationId = applicationId;
            this.immediate = immediate;
            this.shutdownReason = shutdownReason;
        }

        /// <summary>
        ///     Gets the id of ASP.NET application.
        /// </summary>
        public string ApplicationId
        {
            get
            {
                return applicationId;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the application is stopped immediate.
        /// </summary>
        public bool Immediate
        {
            get
            {
                return immediate;
            }
        }

        /// <summary>
        ///     Gets one of the <see cref="ApplicationShutdownReason"/> values.
        /// </summary>
        public ApplicationShutdownReason ShutdownReason
        {
            get
            {
                return shutdownReason;
            }
        }
    }
}
