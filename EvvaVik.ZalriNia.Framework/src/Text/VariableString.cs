namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A text with variables that a <see cref="VariableResolveDelegate"/> expands.
    /// </summary>
    /// <remarks>
    /// <para><c>$name</c> names a variable made of word characters, <c>${text}</c> any text up to
    /// the closing brace (a doubled <c>}}</c> stands for one brace, leading white space is
    /// skipped), and <c>$$</c> stands for one <c>$</c>. A <c>$</c> that fits none of these forms
    /// stays as it is.</para>
    /// <para>Resolvers use the variable text <c>namespace:item[:argument]</c>, e.g.
    /// <c>${appSettings:LogDirectory}</c> or <c>${dateTime:utc:yyyyMMdd}</c>.</para>
    /// </remarks>
    [TypeConverter(typeof(VariableStringConverter))]
    [DebuggerDisplay("{Value}")]
    public sealed class VariableString {
        private static readonly Regex VariablePartRegex =
            new Regex(@"\$(?:(?<variable>\$)|(?<variable>[\w_]+)|(?<bracket>{)[\s]*(?<variable>(?:[^}]|}})*)})",
                      RegexOptions.Compiled);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string value;

        /// <summary>
        /// Initializes a new <see cref="VariableString"/> with the unexpanded text.
        /// </summary>
        public VariableString(string value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            this.value = value;
        }

        /// <summary>Gets the unexpanded text.</summary>
        public string Value {
            get { return this.value; }
        }

        /// <summary>
        /// Returns <paramref name="value"/> with every <c>$</c> doubled, so that it expands to
        /// itself.
        /// </summary>
        public static string Escape(string value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            return value.Replace("$", "$$");
        }

        /// <summary>
        /// Expands <paramref name="variableString"/> with the current cultures.
        /// </summary>
        /// <returns><c>false</c> if a variable could not be resolved; <paramref name="value"/> is then empty.</returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "OK.")]
        public static bool Expand(string variableString, VariableResolveDelegate resolver, out string value) {
            return new VariableString(variableString).Expand(resolver, null, null, out value);
        }

        /// <summary>
        /// Expands the variables with the current cultures.
        /// </summary>
        /// <exception cref="VariableException">A variable could not be resolved.</exception>
        public string Expand(VariableResolveDelegate resolver) {
            return this.Expand(resolver, null, null);
        }

        /// <summary>
        /// Expands the variables.
        /// </summary>
        /// <param name="resolver">Gives the value of each variable, or <c>null</c> for an unknown one.</param>
        /// <param name="culture">The culture used for formatting; <c>null</c> for the current culture.</param>
        /// <param name="uiCulture">The culture used for resources; <c>null</c> for the current UI culture.</param>
        /// <exception cref="VariableException">A variable could not be resolved.</exception>
        public string Expand(VariableResolveDelegate resolver, CultureInfo culture, CultureInfo uiCulture) {
            string expanded;
            string variable;
            if (!this.TryExpand(resolver, culture, uiCulture, out expanded, out variable)) {
                throw new VariableException(variable);
            }

            return expanded;
        }

        /// <inheritdoc cref="Expand(VariableResolveDelegate, CultureInfo, CultureInfo, out string)"/>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "OK.")]
        public bool Expand(VariableResolveDelegate resolver, CultureInfo culture, out string value) {
            return this.Expand(resolver, culture, null, out value);
        }

        /// <summary>
        /// Expands the variables.
        /// </summary>
        /// <returns><c>false</c> if a variable could not be resolved; <paramref name="value"/> is then empty.</returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "OK.")]
        public bool Expand(VariableResolveDelegate resolver, CultureInfo culture, CultureInfo uiCulture, out string value) {
            string variable;
            if (this.TryExpand(resolver, culture, uiCulture, out value, out variable)) {
                return true;
            }

            value = string.Empty;
            return false;
        }

        public override string ToString() {
            return this.value;
        }

        /// <summary>
        /// Each delegate of a combined <paramref name="resolver"/> is asked in turn; the first value
        /// that is not <c>null</c> wins.
        /// </summary>
        private static string Resolve(VariableResolveDelegate resolver, string variable, CultureInfo culture, CultureInfo uiCulture) {
            foreach (VariableResolveDelegate item in resolver.GetInvocationList()) {
                string resolved = item(variable, culture, uiCulture);
                if (resolved != null) {
                    return resolved;
                }
            }

            return null;
        }

        private bool TryExpand(VariableResolveDelegate resolver, CultureInfo culture, CultureInfo uiCulture, out string expanded, out string failedVariable) {
            if (resolver == null) {
                throw new ArgumentNullException("resolver");
            }

            culture = culture ?? CultureInfo.CurrentCulture;
            uiCulture = uiCulture ?? CultureInfo.CurrentUICulture;
            var builder = new StringBuilder(this.value.Length);
            int index = 0;
            for (Match match = VariablePartRegex.Match(this.value); match.Success; match = match.NextMatch()) {
                builder.Append(this.value, index, match.Index - index);
                index = match.Index + match.Length;

                string variable = match.Groups["variable"].Value;
                if (match.Groups["bracket"].Success) {
                    variable = variable.Replace("}}", "}");
                }
                else if (variable == "$") {
                    builder.Append('$');
                    continue;
                }

                string resolved = Resolve(resolver, variable, culture, uiCulture);
                if (resolved == null) {
                    expanded = null;
                    failedVariable = variable;
                    return false;
                }

                builder.Append(resolved);
            }

            builder.Append(this.value, index, this.value.Length - index);
            expanded = builder.ToString();
            failedVariable = null;
            return true;
        }
    }
}
