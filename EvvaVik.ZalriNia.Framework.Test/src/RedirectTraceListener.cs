using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using StringComparison = System.StringComparison;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Provides a <seealso cref="TraceListener"/> for redirecting another
    /// <seealso cref="TextWriter"/> with output and error streams
    /// redirection.
    /// <para>
    /// This listener outputs to the <seealso cref="Trace"/> listeners on default.
    /// This has specified to the "suspendAppDomainPrefix" attribute
    /// not outputting a message at the target <seealso cref="AppDomain"/>
    /// that prefixed with the value of attribute string.
    /// </para>
    /// </summary>
    /// <example>
    /// Sample of config file:
    /// <code>&lt;configuration&gt;
    /// &lt;system.diagnostics&gt;
    ///    &lt;trace autoflush="true" indentsize="4"&gt;
    ///       &lt;listeners&gt;
    ///          &lt;add name="RedirectListener" type="EvvaVik.ZalriNia.Framework.Test.RedirectTraceListener, EvvaVik.ZalriNia.Framework.Test" suspendAppDomainPrefix="SEV"/&gt;
    ///       &lt;/listeners&gt;
    ///    &lt;/trace&gt;
    /// &lt;/system.diagnostics&gt;
    /// &lt;/configuration&gt;</code>
    /// </example>
    public class RedirectTraceListener : TraceListener
    {
        /// <summary>
        /// The suspend specifying string array.
        /// </summary>
        private static readonly string[] SupportedAttributes = {
            SuspendAppDomainPrefixAttributeName,
        };

        private const string SuspendAppDomainPrefixAttributeName = "suspendAppDomainPrefix";

        /// <summary>
        /// Null means not decided yet. It is worked out once per listener, because the AppDomain
        /// name does not change.
        /// </summary>
        private bool? isSuspendAppDomain;

        [ThreadStatic]
        private static bool isWriting;

        /// <summary>
        /// Initializes a new <seealso cref="RedirectTraceListener"/> class.
        /// </summary>
        public RedirectTraceListener()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new <seealso cref="RedirectTraceListener"/> class
        /// with the name.
        /// </summary>
        /// <param name="name">
        /// The name of the new <seealso cref="RedirectTraceListener"/>.
        /// </param>
        public RedirectTraceListener(string name)
            : base(name)
        {
        }

        private bool IsSuspendAppDomain
        {
            get {
                bool? isSuspendAppDomain = this.isSuspendAppDomain;
                if (!isSuspendAppDomain.HasValue) {
                    string suspendAppDomainPrefix = Attributes[SuspendAppDomainPrefixAttributeName];
                    // An empty or missing prefix never suspends. The prefix match is ordinal and
                    // case-sensitive against the AppDomain friendly name.
                    this.isSuspendAppDomain = isSuspendAppDomain
                            = !string.IsNullOrEmpty(suspendAppDomainPrefix)
                            && AppDomain.CurrentDomain.FriendlyName.StartsWith(suspendAppDomainPrefix, StringComparison.Ordinal);
                }

                return isSuspendAppDomain.Value;
            }
        }

        /// <summary>
        /// Writes a message to the current output stream buffers.
        /// </summary>
        /// <param name="message">
        /// Text to be written to the current output stream buffers.
        /// </param>
        public override void Write(string message)
        {
            if (IsSuspendAppDomain || isWriting) {
                return;
            }

            if (NeedIndent) {
                WriteIndent();
            }
            // Output goes to every Trace listener. If this listener is also registered on Trace,
            // the nested call on the same thread is skipped.
            isWriting = true;
            try {
                Trace.Write(message);
            } finally {
                isWriting = false;
            }
        }

        /// <summary>
        /// Writes a message with line terminator to the current
        /// output stream buffers.
        /// </summary>
        /// <param name="message">
        /// Text to be written to the output stream buffers.
        /// </param>
        public override void WriteLine(string message)
        {
            if (IsSuspendAppDomain) {
                return;
            }

            if (NeedIndent) {
                WriteIndent();
            }
            // Write applies indentation again through NeedIndent. The indent was already written
            // above, and Write does not reset NeedIndent, so the line can be indented twice.
            Write(message + "\r\n");
            this.NeedIndent = true;
        }

        /// <summary>
        /// Gets the supported attributes by this class.
        /// </summary>
        /// <returns>
        /// Specifying string array.
        /// </returns>
        protected override string[] GetSupportedAttributes()
        {
            return (string[])SupportedAttributes.Clone();
        }
    }   // class RedirectTraceListener
}
