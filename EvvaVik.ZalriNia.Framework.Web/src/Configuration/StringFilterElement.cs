namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Threading;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Text;

    /// <summary>
    /// A regular expression replacement that applies only under the configured culture and UI
    /// culture (an empty one matches any). The replacement is a variable string, so a group
    /// reference is written "$$1".
    /// </summary>
    [DebuggerDisplay(@"\{Pattern = {Pattern} Replacement = {Replacement}\}")]
    public class StringFilterElement : GenericConfigurationElement<string> {
        private const string PatternAttributeName = "pattern";
        private const string ReplacementAttributeName = "replacement";
        private const string IgnoreCaseAttributeName = "ignoreCase";
        private const string CultureAttributeName = "culture";
        private const string UICultureAttributeName = "uiCulture";

        private Regex regex;

        public StringFilterElement() {
        }

        [ConfigurationProperty(PatternAttributeName, IsRequired = true)]
        public string Pattern {
            get { return (string)this[PatternAttributeName]; }
        }

        [ConfigurationProperty(ReplacementAttributeName)]
        public VariableString Replacement {
            get { return (VariableString)this[ReplacementAttributeName]; }
        }

        [ConfigurationProperty(IgnoreCaseAttributeName, DefaultValue = false)]
        public bool IgnoreCase {
            get { return (bool)this[IgnoreCaseAttributeName]; }
        }

        [ConfigurationProperty(CultureAttributeName)]
        public string Culture {
            get { return (string)this[CultureAttributeName]; }
        }

        [ConfigurationProperty(UICultureAttributeName)]
        public string UICulture {
            get { return (string)this[UICultureAttributeName]; }
        }

        /// <summary>
        /// True when the current thread's culture and UI culture match the configured ones.
        /// </summary>
        public bool ValidateCondition() {
            Thread thread = Thread.CurrentThread;
            return Utility.EqualsCulture(thread.CurrentCulture, Culture) && Utility.EqualsCulture(thread.CurrentUICulture, UICulture);
        }

        public bool IsMatch(string input) {
            return GetRegex().IsMatch(input);
        }

        public string Replace(string input, VariableResolveDelegate resolver) {
            return Replace(input, resolver, null, null);
        }

        /// <summary>
        /// Null cultures stand for the current thread's cultures.
        /// </summary>
        public string Replace(string input, VariableResolveDelegate resolver, CultureInfo culture, CultureInfo uiCulture) {
            VariableString replacement = Replacement;
            string replacementText = replacement == null ? string.Empty :
                replacement.Expand(resolver, culture ?? CultureInfo.CurrentCulture, uiCulture ?? CultureInfo.CurrentUICulture);
            return GetRegex().Replace(input, replacementText);
        }

        private Regex GetRegex() {
            return regex ?? (regex = new Regex(Pattern, IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
        }
    }

    /// <summary>
    /// Filters apply in the order they are listed.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class StringFilterElementCollection : GenericConfigurationElementCollection<string, StringFilterElement> {
        public StringFilterElementCollection() {
        }

        public StringFilterElement this[int index] {
            get { return GetAt(index); }
        }

        /// <summary>
        /// The same pattern may be listed once per culture pair.
        /// </summary>
        protected override string GetRawElementKey(StringFilterElement element) {
            return element.Pattern + "\t" + element.Culture + "\t" + element.UICulture;
        }
    }
}
