namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    /// <summary>
    /// Resolves variables that contain DateTime values of varying formats.
    /// </summary>
    [DebuggerDisplay("\\{{Name}\\}")]
    public class DateTimeVariableResolver : VariableResolver {
        /// <summary>
        /// The default namespace of this variable resolver.
        /// </summary>
        public const string DefaultNamespace = "dateTime";

        /// <summary>
        /// Initializes a new <see cref="DateTimeVariableResolver"/> instance that supports and responds
        /// to commands prefixed using the specified <see paramref="namespace"/> parameter.
        /// </summary>
        /// <param name="namespace">Command prefix.</param>
        public DateTimeVariableResolver(string @namespace) : base(@namespace) {
        }

        /// <summary>The default constructor.</summary>
        /// <remarks>Uses the <see cref="DefaultNamespace"/> as the command prefix.</remarks>
        protected DateTimeVariableResolver() : this(DefaultNamespace) { }

        /// <summary>
        /// Gives derived implementations a chance to resolve a variable.
        /// </summary>
        /// <remarks>
        /// The implementation is supposed to parse out the command using the parser, test the namespace,
        /// parse the command string specific to this namespace and supply a new value.
        /// </remarks>
        protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value) {
            // Parse and Namespace come from the base class. A command counts as ours only when it
            // parses and its namespace matches Namespace ignoring case; otherwise false lets
            // another resolver try it.
            string ns, ps, ss;
            if (!Parse(command, out ns, out ps, out ss) || !string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            DateTime dateTime;
            // An omitted or empty qualifier means local time, so a bare namespace command still
            // resolves.
            if (string.IsNullOrEmpty(ps) || string.Equals(ps, "local", StringComparison.OrdinalIgnoreCase)) {
                dateTime = DateTime.Now;
            } else if (string.Equals(ps, "utc", StringComparison.OrdinalIgnoreCase)) {
                dateTime = DateTime.UtcNow;
            } else {
                // Anything other than local or utc is left unresolved rather than guessed at, and
                // value stays as the caller passed it.
                return false; // not understood, maybe the next command parser can handle it.
            }

            // With no format part, "F" gives the full date and long time pattern of the given
            // culture. The culture decides month names and separators, while uiCulture plays no
            // part here.
            value = dateTime.ToString(ss ?? "F", culture);
            return true;
        }

        /// <summary>The default instance.</summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly DateTimeVariableResolver Default = new DateTimeVariableResolver();
    }
}
