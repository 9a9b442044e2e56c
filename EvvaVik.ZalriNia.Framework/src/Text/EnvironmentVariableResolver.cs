namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    /// <summary>
    /// Resolves variables that contain environment variables from the current process.
    /// </summary>
    [DebuggerDisplay("\\{{Name}\\}")]
    public class EnvironmentVariableResolver : VariableResolver {
        /// <summary>
        /// The default namespace of this variable resolver.
        /// </summary>
        public const string DefaultNamespace = "environment";

        /// <summary>
        /// Initializes a new <see cref="EnvironmentVariableResolver"/> instance that supports and responds
        /// to commands prefixed using the specified <see paramref="namespace"/> parameter.
        /// </summary>
        /// <param name="namespace">Command prefix.</param>
        public EnvironmentVariableResolver(string @namespace) : base(@namespace) {
        }

        /// <summary>The default constructor.</summary>
        /// <remarks>Uses the <see cref="DefaultNamespace"/> as the command prefix.</remarks>
        protected EnvironmentVariableResolver() : this(DefaultNamespace) { }

        /// <summary>
        /// Gives derived implementations a chance to resolve a variable.
        /// </summary>
        /// <remarks>
        /// The implementation is supposed to parse out the command using the parser, test the namespace,
        /// parse the command string specific to this namespace and supply a new value.
        /// </remarks>
        protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value) {
            // A command whose namespace differs from ours is declined so other resolvers can
            // handle it.
            string ns, ps;
            if (!Parse(command, out ns, out ps) || !string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            // Lookup order is the process variable, then the working directory for CD only, then
            // defaultValue. A real CD variable wins over the directory. CD is matched ignoring
            // case. Because true is returned regardless, value may end up null when defaultValue
            // is null.
            value = Environment.GetEnvironmentVariable(ps) ?? (string.Equals(ps, "CD", StringComparison.OrdinalIgnoreCase) ? Environment.CurrentDirectory : null) ?? defaultValue;
            return true;
        }

        /// <summary>The default instance.</summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly EnvironmentVariableResolver Default = new EnvironmentVariableResolver();
    }
}
