/*
 * Converts between words split by dashes or underscores and Pascal casing. Camelize finds each
 * word with one regex and rebuilds it through CamelizeEvaluator; Decamelize splits at capitals
 * with a second regex and rejoins the words through DeCamelizeEvaluator. Both use the invariant
 * culture for case changes.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// Class contains static methods to modify words to different patterns.
    /// For instance from separated words to Pascal casing and back
    /// </summary>
    public static class Naming
    {
        /// <summary>
        /// Each match is one word: any leading run of dashes or underscores, then its first
        /// character as head and the rest up to the next separator; "foo_bar" gives "foo" and
        /// "_bar".
        /// </summary>
        private static readonly Regex CamelSeparatorRegex = new Regex("(?:^|[-_]+)(?<head>[^-_]|$)(?<rest>[^-_]*)", RegexOptions.Compiled);
        /// <summary>
        /// At the start, head takes every leading non-lower-case character; elsewhere, one capital.
        /// Rest runs to the next capital, so "FooBar" gives "F"+"oo" and "B"+"ar".
        /// </summary>
        private static readonly Regex CamelParseRegex = new Regex("(?<head>^[^a-z]*|[A-Z])(?<rest>[^A-Z]+)", RegexOptions.Compiled);

        public static string Camelize(string value)
        {
            return CamelSeparatorRegex.Replace(value, new CamelizeEvaluator(CultureInfo.InvariantCulture).MatchEvaluator);
        }

        public static string Decamelize(string value, string separator, bool toUpper)
        {
            return CamelParseRegex.Replace
                (value, new DeCamelizeEvaluator(separator, toUpper, CultureInfo.InvariantCulture).MatchEvaluator);
        }

        class CamelizeEvaluator
        {
            readonly CultureInfo culture;

            internal CamelizeEvaluator(CultureInfo culture)

            { this.culture = culture; }

            public string MatchEvaluator(Match match)
            {
                // "FOO_BAR" becomes "FooBar". A trailing separator matches an empty head, so it
                // drops out.
                string head = match.Groups["head"].Value.ToUpper(culture);
                string rest = match.Groups["rest"].Value;

                if (rest.Length > 0)
                {
                    head += rest.ToLower(culture);
                }

                return head;
            }
        }

        class DeCamelizeEvaluator
        {
            private readonly string separator;
            private readonly bool toUpper;
            private readonly CultureInfo culture;

            internal DeCamelizeEvaluator(string separator, bool toUpper, CultureInfo culture)
            {
                this.culture = culture;
                this.separator = separator;
                this.toUpper = toUpper;
            }

            public string MatchEvaluator(Match match)
            {
                var head = match.Groups["head"].Value;

                // Only words after the first get the separator. Heads stay as matched, so with "_"
                // and toUpper, "FooBar" becomes "FOO_BAR".
                if (match.Index > 0)
                {
                    head = separator + head;
                }

                string rest = match.Groups["rest"].Value;

                if (rest.Length > 0)
                {
                    if (toUpper)
                    {
                        head += rest.ToUpper(culture);
                    }
                    else
                    {
                        head += rest;
                    }
                }

                return head;
            }
        }
    }
}
