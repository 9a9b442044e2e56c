namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    /// <summary>
    /// Resolves the variables of one namespace, written <c>namespace:item[:argument]</c>, for a
    /// <see cref="VariableString"/>.
    /// </summary>
    /// <remarks>
    /// Resolvers are chained with <c>+</c>; the first one that claims a command gives its value.
    /// A resolver converts implicitly to a <see cref="VariableResolveDelegate"/>, which returns
    /// <c>null</c> for a command that no resolver claims.
    /// </remarks>
    [DebuggerDisplay("\\{{Name}\\}")]
    public abstract class VariableResolver {
        /// <summary>
        /// Separates the namespace, the item and the argument of a command.
        /// </summary>
        private const char Separator = ':';

        private readonly string @namespace;

        /// <summary>
        /// Initializes a new <see cref="VariableResolver"/> that responds to commands prefixed with
        /// <paramref name="namespace"/>.
        /// </summary>
        /// <param name="namespace">Command prefix.</param>
        protected VariableResolver(string @namespace) {
            this.@namespace = @namespace;
        }

        /// <summary>Gets the command prefix this resolver responds to.</summary>
        public string Namespace {
            get { return this.@namespace; }
        }

        /// <summary>Gets the name shown for this resolver.</summary>
        public virtual string Name {
            get { return this.@namespace; }
        }

        /// <summary>
        /// Gives derived implementations a chance to resolve a variable.
        /// </summary>
        /// <param name="command">The variable text, such as <c>appSettings:key</c>.</param>
        /// <param name="defaultValue">The value to give when the command is claimed but has no value.</param>
        /// <param name="culture">The culture used for formatting.</param>
        /// <param name="uiCulture">The culture used for resource look-ups.</param>
        /// <param name="value">The resolved value.</param>
        /// <returns><c>true</c> if this resolver claims the command; otherwise <c>false</c>.</returns>
        protected abstract bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value);

        /// <summary>
        /// Splits <paramref name="command"/> into the namespace and the rest, e.g.
        /// <c>environment:PATH</c> into <c>environment</c> and <c>PATH</c>.
        /// </summary>
        /// <returns><c>false</c> if the command is empty or has an empty namespace.</returns>
        protected static bool Parse(string command, out string @namespace, out string item) {
            string[] parts = Split(command, 2);
            @namespace = parts != null ? parts[0] : null;
            item = parts != null && parts.Length > 1 ? parts[1] : null;
            return parts != null;
        }

        /// <summary>
        /// Splits <paramref name="command"/> into the namespace, the item and the rest, e.g.
        /// <c>dateTime:utc:HH:mm</c> into <c>dateTime</c>, <c>utc</c> and <c>HH:mm</c>. Parts that
        /// are absent are <c>null</c>.
        /// </summary>
        /// <returns><c>false</c> if the command is empty or has an empty namespace.</returns>
        protected static bool Parse(string command, out string @namespace, out string item, out string argument) {
            string[] parts = Split(command, 3);
            @namespace = parts != null ? parts[0] : null;
            item = parts != null && parts.Length > 1 ? parts[1] : null;
            argument = parts != null && parts.Length > 2 ? parts[2] : null;
            return parts != null;
        }

        /// <summary>
        /// Chains two resolvers; a command that <paramref name="left"/> does not claim goes to
        /// <paramref name="right"/>.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates", Justification = "OK.")]
        public static VariableResolver operator +(VariableResolver left, VariableResolver right) {
            if (left == null) {
                return right;
            }

            if (right == null) {
                return left;
            }

            return new CombinedVariableResolver(left, right);
        }

        /// <summary>
        /// Converts a resolver into a delegate that returns the resolved value, or <c>null</c> when
        /// no resolver claims the variable.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates", Justification = "OK.")]
        public static implicit operator VariableResolveDelegate(VariableResolver resolver) {
            return resolver != null ? new VariableResolveDelegate(resolver.Resolve) : null;
        }

        private string Resolve(string variable, CultureInfo culture, CultureInfo uiCulture) {
            string value = null;
            return this.TryGetValue(variable, null, culture, uiCulture, ref value) ? value : null;
        }

        private static string[] Split(string command, int count) {
            if (string.IsNullOrEmpty(command) || command[0] == Separator) {
                return null;
            }

            return command.Split(new[] { Separator }, count);
        }

        /// <summary>
        /// Two resolvers asked in turn.
        /// </summary>
        private sealed class CombinedVariableResolver : VariableResolver {
            private readonly VariableResolver left;
            private readonly VariableResolver right;

            internal CombinedVariableResolver(VariableResolver left, VariableResolver right)
                : base(null) {
                this.left = left;
                this.right = right;
            }

            public override string Name {
                get { return this.left.Name + "+" + this.right.Name; }
            }

            protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value) {
                return this.left.TryGetValue(command, defaultValue, culture, uiCulture, ref value)
                    || this.right.TryGetValue(command, defaultValue, culture, uiCulture, ref value);
            }
        }
    }
}
