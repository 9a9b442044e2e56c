namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Text helpers shared by the core library and the other parts.
    /// </summary>
    public static class TextUtility {
        private const string HexDigits = "0123456789ABCDEF";

        private static readonly string[] LineSeparators = new string[] { "\r\n", "\n", "\r" };

        /// <summary>
        /// Size units of <see cref="TryParseSize"/>, longest suffix first, in powers of 1024.
        /// </summary>
        private static readonly string[] SizeUnits = new string[] { "KB", "MB", "GB", "TB", "K", "M", "G", "T", "B" };
        private static readonly int[] SizeUnitShifts = new int[] { 10, 20, 30, 40, 10, 20, 30, 40, 0 };

        /// <summary>
        /// Returns a delegate that trims the start and/or the end of a string. A null string stays
        /// null; with <paramref name="emptyToNull"/> an empty result becomes null as well.
        /// </summary>
        internal static TrimDelegate CreateTrimDelegate(bool trimStart, bool trimEnd, bool emptyToNull) {
            if (trimStart && trimEnd)
                return emptyToNull ? (TrimDelegate)(value => value == null ? null : GetNotEmpty(value.Trim())) : (value => value == null ? null : value.Trim());
            if (trimStart)
                return emptyToNull ? (TrimDelegate)(value => value == null ? null : GetNotEmpty(value.TrimStart())) : (value => value == null ? null : value.TrimStart());
            if (trimEnd)
                return emptyToNull ? (TrimDelegate)(value => value == null ? null : GetNotEmpty(value.TrimEnd())) : (value => value == null ? null : value.TrimEnd());
            return emptyToNull ? (TrimDelegate)GetNotEmpty : (value => value);
        }

        /// <summary>
        /// Returns <paramref name="value"/>, or null when it is null or empty.
        /// </summary>
        public static string GetNotEmpty(string value) {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Removes the double quotes around <paramref name="value"/> and resolves the escapes in
        /// it: \\, \", \', \0, \a, \b, \f, \n, \r, \t, \v, \xHH, \uHHHH, and "" for one quote.
        /// An unknown escape keeps the character after the backslash.
        /// </summary>
        public static string UnquoteCommonString(string value) {
            if (value == null)
                return null;
            int start = 0;
            int end = value.Length;
            if (end >= 2 && value[0] == '"' && value[end - 1] == '"') {
                start = 1;
                end--;
            }
            var builder = new StringBuilder(end - start);
            for (int i = start; i < end; i++) {
                char ch = value[i];
                if (ch == '"' && i + 1 < end && value[i + 1] == '"') {
                    builder.Append('"');
                    i++;
                    continue;
                }
                if (ch != '\\' || i + 1 >= end) {
                    builder.Append(ch);
                    continue;
                }
                ch = value[++i];
                switch (ch) {
                    case '0': builder.Append('\0'); break;
                    case 'a': builder.Append('\a'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'v': builder.Append('\v'); break;
                    case 'x':
                    case 'u':
                        int digits = ch == 'x' ? 2 : 4;
                        int code;
                        if (i + digits < end && int.TryParse(value.Substring(i + 1, digits), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) {
                            builder.Append((char)code);
                            i += digits;
                        }
                        else {
                            builder.Append(ch);
                        }
                        break;
                    default:
                        builder.Append(ch);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the bytes as upper-case hexadecimal digits, two for each byte, or null for a
        /// null array.
        /// </summary>
        public static string ConvertToHexString(byte[] value) {
            if (value == null)
                return null;
            var builder = new StringBuilder(value.Length * 2);
            ConvertToHexString(value, 0, value.Length, builder);
            return builder.ToString();
        }

        /// <summary>
        /// Appends <paramref name="count"/> bytes from <paramref name="offset"/> as upper-case
        /// hexadecimal digits to <paramref name="builder"/>.
        /// </summary>
        public static void ConvertToHexString(byte[] value, int offset, int count, StringBuilder builder) {
            if (value == null)
                throw new ArgumentNullException("value");
            if (builder == null)
                throw new ArgumentNullException("builder");
            for (int i = offset, end = offset + count; i < end; i++) {
                byte b = value[i];
                builder.Append(HexDigits[b >> 4]);
                builder.Append(HexDigits[b & 0xF]);
            }
        }

        /// <summary>
        /// Parses a size such as "1024", "64KB", "10 MB" or "1.5G" (units of 1024, case ignored,
        /// "B" for bytes) into a number of bytes.
        /// </summary>
        public static bool TryParseSize(string value, IFormatProvider provider, out long size) {
            size = 0L;
            if (value == null)
                return false;
            string text = value.Trim();
            int shift = 0;
            for (int i = 0; i < SizeUnits.Length; i++) {
                if (text.EndsWith(SizeUnits[i], StringComparison.OrdinalIgnoreCase)) {
                    text = text.Substring(0, text.Length - SizeUnits[i].Length);
                    shift = SizeUnitShifts[i];
                    break;
                }
            }
            decimal number;
            if (!decimal.TryParse(text, NumberStyles.Number, provider, out number))
                return false;
            try {
                size = decimal.ToInt64(decimal.Truncate(number * (1L << shift)));
            }
            catch (OverflowException) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the number of columns that <paramref name="value"/> takes in a fixed-width
        /// font: East Asian wide and full-width characters take two columns, others one.
        /// </summary>
        public static int GetFixedWidthColumn(string value) {
            if (value == null)
                return 0;
            int width = 0;
            for (int i = 0; i < value.Length; i++) {
                width += GetFixedWidthColumn(value, i);
                if (char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                    i++;
            }
            return width;
        }

        /// <summary>
        /// Wraps each line of <paramref name="value"/> so that no line is wider than
        /// <paramref name="width"/> columns, breaking at spaces where possible. Every line after
        /// the first starts with <paramref name="indent"/> spaces.
        /// </summary>
        public static string ApplyFixedWidthWordWrap(string value, int width, int indent) {
            if (value == null)
                return null;
            if (indent < 0 || indent >= width)
                indent = 0;
            var builder = new StringBuilder(value.Length + 16);
            var indentText = new string(' ', indent);
            bool firstLine = true;
            foreach (var line in value.Split(LineSeparators, StringSplitOptions.None)) {
                string rest = line;
                bool firstPart = true;
                do {
                    if (!firstLine) {
                        builder.AppendLine();
                        builder.Append(indentText);
                    }
                    // The first line of the text starts at column 0; every other line starts
                    // after the indent.
                    int lineWidth = firstLine ? width : width - indent;
                    if (!firstPart)
                        rest = rest.TrimStart(' ');
                    firstLine = false;
                    firstPart = false;
                    int length = GetFittingLength(rest, lineWidth);
                    if (length < rest.Length) {
                        int space = rest.LastIndexOf(' ', length, length);
                        if (space > 0 && rest.Substring(0, space).Trim(' ').Length > 0)
                            length = space;
                    }
                    builder.Append(rest.Substring(0, length).TrimEnd(' '));
                    rest = rest.Substring(length);
                } while (rest.Trim(' ').Length > 0);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns how many characters from the start of <paramref name="value"/> fit into
        /// <paramref name="width"/> columns; at least one character is taken.
        /// </summary>
        private static int GetFittingLength(string value, int width) {
            int columns = 0;
            int i = 0;
            while (i < value.Length) {
                int charLength = (char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1])) ? 2 : 1;
                int charWidth = GetFixedWidthColumn(value, i);
                if (i > 0 && columns + charWidth > width)
                    break;
                columns += charWidth;
                i += charLength;
            }
            return i;
        }

        private static int GetFixedWidthColumn(string value, int index) {
            char ch = value[index];
            if (char.IsHighSurrogate(ch))
                return 2;
            if ((ch >= '\u1100' && ch <= '\u115F') ||
                (ch >= '\u2E80' && ch <= '\uA4CF' && ch != '\u303F') ||
                (ch >= '\uAC00' && ch <= '\uD7A3') ||
                (ch >= '\uF900' && ch <= '\uFAFF') ||
                (ch >= '\uFE30' && ch <= '\uFE4F') ||
                (ch >= '\uFF00' && ch <= '\uFF60') ||
                (ch >= '\uFFE0' && ch <= '\uFFE6'))
                return 2;
            return 1;
        }
    }
}
