/*
 * Accumulates trace text for one tag and counter: an optional header line written at construction,
 * then one formatted line per appended key and value. Every line is produced from a resource
 * format string that receives the tag, the counter and the key. Line breaks inside a value are
 * rewritten, so a multiline value stays tied to its key. The truncating and indexed overloads only
 * reshape the key or value before funnelling into the basic Append. ToString returns everything
 * accumulated so far.
 */
#region Using Directives

using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

using EvvaVik.ZalriNia.Framework.Properties;

#endregion

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// Builds information for tracing.
    /// </summary>
    public class MultilineTraceStringBuilder
    {
        /// <summary>
        /// Matches each "\n" together with an optional preceding "\r", so both Windows and Unix
        /// line endings are handled by the same rule.
        /// </summary>
        private static readonly Regex MultilineRegex = new Regex("(?<crlf>[\r]?\n)", RegexOptions.Compiled);

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly String tag;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Int32 counter;
        /// <summary>
        /// Holds all output; it grows with each Append and is never cleared.
        /// </summary>
        private readonly StringBuilder builder;

        /// <summary>
        /// Initializes a new instance of <see cref="MultilineTraceStringBuilder"/> class with the provided tag and counter.
        /// </summary>
        /// <param name="tag">The tag of this builder.</param>
        /// <param name="counter">The counter of this builder.</param>
        /// <exception cref="ArgumentNullException">Ocurs if <paramref name="tag"/> is null.</exception>
        public MultilineTraceStringBuilder(String tag, Int32 counter)
            : this(tag, counter, null, false)
        {
        } // MultilineTraceStringBuilder

        /// <summary>
        /// The header is written here from the arguments themselves, while Append reads the virtual
        /// Tag and Counter, so a subclass override affects only the lines that follow the header.
        /// </summary>
        public MultilineTraceStringBuilder(String tag, Int32 counter, String header, Boolean needPrefixInHeader)
        {
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            this.tag = tag;
            this.counter = counter;
            this.builder = new StringBuilder();

            // A null header writes no header line, but an empty string still writes one.
            if (header != null)
            {
                String format = needPrefixInHeader ? 
                    Resources.MultilineTraceStringBuilder_HeaderLineWithPrefix : 
                    Resources.MultilineTraceStringBuilder_HeaderLineWithoutPrefix;

                this.builder.Append(Utility.Format(format, tag, counter, header));
            }
        }

        public virtual String Tag
        {
            get
            {
                return this.tag;
            }
        }

        public virtual Int32 Counter
        {
            get
            {
                return this.counter;
            }
        }

        /// <summary>
        /// A null value is written as an empty string, while a null key throws.
        /// </summary>
        public void Append(String key, Object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (value == null)
            {
                value = String.Empty;
            }

            String valueString = value.ToString();

            // The key's "$" characters are doubled because the formatted text is used as a
            // Regex.Replace replacement pattern, where "$" starts a substitution.
            this.builder.Append(Utility.Format(
                Resources.MultilineTraceStringBuilder_NormalLine,
                Tag,
                Counter,
                key,
                MultilineRegex.Replace(valueString, Utility.Format(Resources.MultilineTraceStringBuilder_CrlfReplace, Tag, Counter, key.Replace("$", "$$")))));
        }

        /// <summary>
        /// A value that is null after Truncate still becomes empty in the basic Append.
        /// </summary>
        public void Append(String key, Object value, Int32 maxLength)
        {
            Append(key, Truncate(value, maxLength));
        }

        /// <summary>
        /// The index is joined into the key, so "Items" with index 2 becomes "Items[2]", and a null
        /// index gives "Items[]".
        /// </summary>
        public void Append(String key, Object index, Object value)
        {
            Append(key + "[" + index + "]", value);
        }

        public void Append(String key, Object index, Object value, Int32 maxLength)
        {
            Append(key, index, Truncate(value, maxLength));
        }

        public override String ToString()
        {
            return this.builder.ToString();
        }

        /// <summary>
        /// maxLength must not be negative; for example, -1 sends a string into Substring(0, -1),
        /// which throws.
        /// </summary>
        private static String Truncate(Object value, Int32 maxLength)
        {
            if (value == null)
            {
                return null;
            }

            String valueString = value.ToString();

            // For example, "abcdefgh" with maxLength 5 becomes "abcde" followed by the
            // tail-ellipsis label formatted with the original length 8.
            return valueString.Length <= maxLength
                ? valueString
                : valueString.Substring(0, maxLength) + String.Format(CultureInfo.InvariantCulture, Resources.Label_TailEllipsisFormat, valueString.Length);
        }
    }
}
