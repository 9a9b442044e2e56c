/*
 * Resolves configuration variables whose head is this resolver's namespace ("web" by default)
 * followed by ".resource", ".context" or ".process", and turns each into a string. TryGetValue
 * splits the command with the base class's Parse and sends it to one of three handlers. The
 * resource handler looks up a string resource. The context handler reads a member of the
 * HttpContext by name through MemberBinder. The process handler reads a property of a ProcessInfo
 * wrapper. Every handler uses the context given to the constructor, or HttpContext.Current when
 * that is null, and falls back to the caller's default value when a lookup yields nothing.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.Text;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    [DebuggerDisplay("\\{{Name}\\}")]
    public sealed class WebConfigurationVariableResolver : VariableResolver {
        
        /// <summary>
        /// The namespace of this resolver.
        /// </summary>
        public const string DefaultNamespace = "web";

        /// <summary>
        /// Built with the private parameterless constructor, so its context field stays null and
        /// every lookup uses the HttpContext.Current of the calling thread at that moment.
        /// </summary>
        public static readonly WebConfigurationVariableResolver Default = new WebConfigurationVariableResolver();
        
        /// <summary>
        /// When null, the handlers read HttpContext.Current on each call instead of holding a fixed
        /// request.
        /// </summary>
        private readonly HttpContext context;

        #region ProcessInfo

        /// <summary>
        /// The object MemberBinder reads for {web.process.&lt;key&gt;}, so the key names one of its
        /// properties, such as Path or PathWithExtension.
        /// </summary>
        private sealed class ProcessInfo {

            /// <summary>
            /// Strips the leading "~" and the last extension: "~/a/b.aspx" gives "/a/b". The
            /// extension may not contain "/" or ".", so "~/dir.x/file" does not match.
            /// </summary>
            private static readonly Regex PathRegex = new Regex(@"^~(?<path>.*)(\.[^/.]+)$", RegexOptions.Compiled);
            /// <summary>
            /// Strips only the leading "~": "~/a/b.aspx" gives "/a/b.aspx".
            /// </summary>
            private static readonly Regex PathWithExtensionRegex = new Regex(@"^~(?<path>.*)$", RegexOptions.Compiled);

            private readonly HttpContext context;

            internal ProcessInfo(HttpContext context) {
                this.context = context;
            }

            /// <summary>
            /// <code>{web.process.Path}</code>
            /// </summary>
            public string Path {
                get {
                    string appRelativeCurrentExecutionFilePath = context.Request.AppRelativeCurrentExecutionFilePath;
                    Match match = PathRegex.Match(appRelativeCurrentExecutionFilePath);
                    // With no match, the raw path is returned with its "~" kept; for example
                    // "~/a/b" has no extension and comes back as "~/a/b".
                    if (!match.Success) {
                        return appRelativeCurrentExecutionFilePath;
                    }
                    return match.Groups["path"].Value;
                }
            }

            /// <summary>
            /// <code>{web.process.PathWithExtension}</code>
            /// </summary>
            public string PathWithExtension {
                get {
                    string appRelativeCurrentExecutionFilePath = context.Request.AppRelativeCurrentExecutionFilePath;
                    Match match = PathWithExtensionRegex.Match(appRelativeCurrentExecutionFilePath);
                    if (!match.Success) {
                        return appRelativeCurrentExecutionFilePath;
                    }
                    return match.Groups["path"].Value;
                }
            }
        }

        #endregion

        public WebConfigurationVariableResolver(HttpContext context) : this(DefaultNamespace, context) {
            this.context = context;
        }

        public WebConfigurationVariableResolver(string @namespace, HttpContext context) : base(@namespace) {
            this.context = context;
        }

        // ReSharper disable once UnusedMember.Local
        private WebConfigurationVariableResolver() : base(DefaultNamespace) { }

        /// <summary>
        /// Returns false when Parse fails or the head is unknown, which reports the variable as not
        /// handled here. Heads are compared without regard to case, so "WEB.Context" also matches
        /// the default namespace.
        /// </summary>
        protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value) {
            string head;
            string body;
            string argument;
            if (!Parse(command, out head, out body, out argument)) {
                return false;
            }
            if (string.Equals(head, this.Namespace + ".resource", StringComparison.OrdinalIgnoreCase)) {
                return TryGetValueOfResource(command, body, argument, defaultValue, uiCulture, ref value);
            }
            if (string.Equals(head, this.Namespace + ".context", StringComparison.OrdinalIgnoreCase)) {
                return TryGetValueOfContext(command, body, argument, defaultValue, culture, ref value);
            }
            if (string.Equals(head, this.Namespace + ".process", StringComparison.OrdinalIgnoreCase)) {
                return TryGetValueOfProcess(command, body, argument, defaultValue, culture, ref value);
            }
            return false;
        }

        /// <summary>
        /// Null gives null, so callers fall back to defaultValue. An IFormattable value uses the
        /// format and culture, for example a DateTime with "yyyy". Any other value uses plain
        /// ToString and ignores the format.
        /// </summary>
        private static string ConvertToString(object value, string format, IFormatProvider formatProvider) {
            if (value == null) {
                return null;
            }

            IFormattable formattable = value as IFormattable;
            if (formattable == null) {
                return value.ToString();
            }
            return formattable.ToString(format, formatProvider);
        }

        /// <summary>
        /// Handles a configuration variable of {web.resource.&lt;classKey&gt;.&lt;resourceKey&gt;}.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="key">The classKey.</param>
        /// <param name="argument">The resourceKey.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="uiCulture">The UI culture.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if matched.</returns>
        private bool TryGetValueOfResource(string command, string key, string argument, string defaultValue, CultureInfo uiCulture, ref string value) {
            // Both the class key and the resource key are required; an empty one throws with the
            // whole command in the message.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(argument)) {
                throw new ConfigurationErrorsException(Utility.Format(Resources.ConfigurationErrors_ConfigurationVariableResolver_InvalidResourceVariable, command));
            }
            // The class key "." stands for the resources of the currently executing file, taken
            // from its app-relative path.
            if (key == ".") {
                key = (context ?? HttpContext.Current).Request.AppRelativeCurrentExecutionFilePath;
            }
            // A missing or non-string resource yields defaultValue. A null uiCulture falls back to
            // the thread's CurrentUICulture.
            value = ResourceUtility.GetResourceObject(key, argument, uiCulture ?? CultureInfo.CurrentUICulture) as string ?? defaultValue;
            return true;
        }

        /// <summary>
        /// Handles a configuration variable of {web.context.&lt;key&gt;[.&lt;format&gt;]}.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="key">The key.</param>
        /// <param name="argument">The format string.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if matched.</returns>
        private bool TryGetValueOfContext(string command, string key, string argument, string defaultValue, CultureInfo culture, ref string value) {
            if (string.IsNullOrEmpty(key)) {
                throw new ConfigurationErrorsException(Utility.Format(Resources.ConfigurationErrors_ConfigurationVariableResolver_InvalidContextVariable, command));
            }
            // With no context at all, the default value is returned and no error is raised.
            HttpContext targetContext = context ?? HttpContext.Current;
            value = targetContext == null ?
                defaultValue :
                ConvertToString(MemberBinder.GetValue(targetContext, key), argument, culture) ?? defaultValue;
            return true;
        }

        /// <summary>
        /// Handles a configuration variable of {web.process.&lt;key&gt;[.&lt;format&gt;]}.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="key">The key.</param>
        /// <param name="argument">The format string.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if matched.</returns>
        private bool TryGetValueOfProcess(string command, string key, string argument, string defaultValue, CultureInfo culture, ref string value) {
            if (string.IsNullOrEmpty(key)) {
                throw new ConfigurationErrorsException(Utility.Format(Resources.ConfigurationErrors_ConfigurationVariableResolver_InvalidContextVariable, command));
            }
            // Same fallback as the context handler, but the key is resolved against a new
            // ProcessInfo for this request rather than against the HttpContext itself.
            HttpContext targetContext = context ?? HttpContext.Current;
            value = targetContext == null ?
                defaultValue :
                ConvertToString(MemberBinder.GetValue(new ProcessInfo(targetContext), key), argument, culture) ?? defaultValue;
            return true;
        }
    }
}
