using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using EvvaVik.ZalriNia.Framework.Configuration;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Provides <seealso cref="TraceListener"/> for NUnit testing framework.
    /// Redirects output to <seealso cref="TestContext.Out"/>,
    /// <seealso cref="TestContext.Error"/>
    /// and <seealso cref="TestContext.Progress"/> by default.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The redirection target can be switched using the attribute "redirectionTarget"
    /// of &lt;trace&gt;&lt;listners&gt;&lt;add&gt; element in the .config file,
    /// or the "UnitTest.NUnitTraceListener.RedirectionTarget" parameter value in the
    /// .runsettings file or the appSettings. Applicable values are <seealso cref="RedirectionTargetType.Out"/>,
    /// <seealso cref="RedirectionTargetType.Error"/> and
    /// <seealso cref="RedirectionTargetType.Progress"/>.
    /// </para>
    /// </remarks>
    public class NUnitTraceListener : TraceListener
    {
        /// <summary>
        /// Specifies the supported attributes by this class.
        /// </summary>
        private static readonly string[] SupportedAttributes = {
            RedirectionTargetAttributeName,
        };
        private const string RedirectionTargetAppSettingsKey = "UnitTest.NUnitTraceListener.RedirectionTarget";
        private const string RedirectionTargetAttributeName = "redirectionTarget";

        /// <summary>
        /// The redirection target.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RedirectionTargetType? redirectionTarget;

        /// <summary>
        /// Initializes a new <seealso cref="NUnitTraceListener"/> class.
        /// </summary>
        public NUnitTraceListener()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new <seealso cref="NUnitTraceListener"/> class
        /// with the name.
        /// </summary>
        /// <param name="name">
        /// The name of the new <seealso cref="NUnitTraceListener"/>.
        /// </param>
        public NUnitTraceListener(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new <seealso cref="NUnitTraceListener"/> class
        /// with the specified redirection target.
        /// </summary>
        /// <param name="redirectionTarget">
        /// The redirection target.
        /// </param>
        public NUnitTraceListener(RedirectionTargetType redirectionTarget)
        {
            this.redirectionTarget = redirectionTarget;
        }

        /// <summary>
        /// Gets the redirection target for this <seealso cref="NUnitTraceListener"/>.
        /// </summary>
        /// <value>
        /// The redirection target.
        /// </value>
        public RedirectionTargetType RedirectionTarget
        {
            get {
                RedirectionTargetType? redirectionTarget = this.redirectionTarget;
                // The target is resolved once and cached. The explicit constructor sets it in
                // advance, so configuration is never read in that case.
                return redirectionTarget.HasValue ? redirectionTarget.GetValueOrDefault() : (this.redirectionTarget = GetRedirectionTargetType()).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Writes a message to the redirection target.
        /// </summary>
        /// <param name="message">
        /// A message to log.
        /// </param>
        public override void Write(string message)
        {
            // Only IOException and ObjectDisposedException are swallowed, so a lost trace line
            // never fails the test. Other exceptions still propagate.
            try {
                var writer = GetWriter();
                writer.Write(message);

            } catch (IOException) {
                // do nothing when raised exception
                // sometimes "Invalid handle" is raised by NUnit
                // so suppresses this exception

            } catch (ObjectDisposedException) {
                // do nothing when raised exception
                // sometimes "Invalid handle" is raised by NUnit
                // so suppresses this exception
            }
        }

        /// <summary>
        /// Writes a message with line terminator to the redirection target.
        /// </summary>
        /// <param name="message">
        /// A message to log.
        /// </param>
        public override void WriteLine(string message)
        {
            try {
                var writer = GetWriter();
                writer.WriteLine(message);

            } catch (IOException) {
                // do nothing when raised exception
                // sometimes "Invalid handle" is raised by NUnit
                // so suppresses this exception

            } catch (ObjectDisposedException) {
                // do nothing when raised exception
                // sometimes "Invalid handle" is raised by NUnit
                // so suppresses this exception
            }
        }

        /// <summary>
        /// Obtains a lifetime service object to control the lifetime policy
        /// for this instance.
        /// </summary>
        /// <returns>
        /// An object of type System.Runtime.Remoting.Lifetime.ILease used to
        /// control the lifetime policy for this instance. This is the current
        /// lifetime service object for this instance if one exists; otherwise,
        /// a new lifetime service object initialized to the value of the
        /// System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseManagerPollTime
        /// property.
        /// </returns>
        /// <exception cref="System.Security.SecurityException">
        /// The immediate caller does not have infrastructure permission.
        /// </exception>
        [SecurityCritical]
        public override object InitializeLifetimeService()
        {
            // Null gives an infinite lease, so the listener stays alive when it is used across
            // AppDomain boundaries.
            return null;
        }

        /// <summary>
        /// Gets the supported attributes by this class.
        /// </summary>
        /// <returns>
        /// Specifying string array.
        /// </returns>
        protected override string[] GetSupportedAttributes()
        {
            // A copy is returned so callers cannot change the shared static array.
            return (string[])SupportedAttributes.Clone();
        }

        private RedirectionTargetType GetRedirectionTargetType()
        {
            // Precedence is run settings, then appSettings, then the config attribute. The first
            // non-null value wins, even if it cannot be parsed.
            string value = TestContext.Parameters[RedirectionTargetAppSettingsKey]
                ?? ConfigurationLoader.AppSettings[RedirectionTargetAppSettingsKey]
                ?? Attributes[RedirectionTargetAttributeName];
            RedirectionTargetType result;
            // A missing, empty or unknown value falls back to Out. Matching is case-insensitive,
            // so "error" selects Error.
            if (string.IsNullOrEmpty(value)
                || !Enum.TryParse(value, true, out result)
            ) {
                return RedirectionTargetType.Out;
            } else {
                return result;
            }
        }

        /// <summary>
        /// The writer is fetched on each write because TestContext streams belong to the test that
        /// is currently running.
        /// </summary>
        private TextWriter GetWriter()
        {
            switch (RedirectionTarget) {
            case RedirectionTargetType.Error:
                return TestContext.Error;
            case RedirectionTargetType.Progress:
                return TestContext.Progress;
            default:
                return TestContext.Out;
            }
        }

        /// <summary>
        /// Provides redirection targets.
        /// </summary>
        public enum RedirectionTargetType
        {
            /// <summary>
            /// The redirection target is <seealso cref="TestContext.Out"/>.
            /// </summary>
            Out,

            /// <summary>
            /// The redirection target is <seealso cref="TestContext.Error"/>.
            /// </summary>
            Error,

            /// <summary>
            /// The redirection target is <seealso cref="TestContext.Progress"/>.
            /// </summary>
            Progress,
        }   // enum RedirectionTargetType
    }   // class NUnitTraceListener
}
