namespace EvvaVik.ZalriNia.Framework.IO {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides the string in the file and its position.
    /// </summary>
    [Serializable]
    public class TextFileString {

        #region Constructors

        /// <summary>
        /// The positions are copied, so later changes to the caller's sequence do not affect this
        /// instance.
        /// </summary>
        internal TextFileString(string value, IEnumerable<TextFileStringPosition> positions) {
            this.value = value;
            this.positions = new List<TextFileStringPosition>(positions);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileString"/> class
        /// with the specified stirng.
        /// </summary>
        /// <param name="value">
        /// The string.
        /// </param>
        /// <param name="lineNumber">
        /// The line number at which the string starts.
        /// </param>
        /// <param name="columnNumber">
        /// The column number at which the string starts.
        /// </param>
        public TextFileString(string value, long lineNumber, int columnNumber)
            : this(value, new[] {new TextFileStringPosition(0, new TextFilePosition(lineNumber, columnNumber))}) {
        }

        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string value;

        /// <summary>
        /// Each entry maps a character offset in value to its file position. FindStringPosition
        /// expects the entries sorted by offset with the first at offset 0, as the public
        /// constructor and the string conversion create them. The list is not changed after
        /// construction.
        /// </summary>
        private readonly IList<TextFileStringPosition> positions;

        private int? hashCode;
        /// <summary>
        /// "\r\n" is tried before the single characters, so a CRLF pair counts as one line break.
        /// </summary>
        private static readonly Regex NewLineRegex = new Regex("(?:\r\n|\n|\r)", RegexOptions.Compiled);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <value>The string.</value>
        public string Value {
            get { return value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares contents of specified two instances of <see cref="TextFileString"/> whether they are same.
        /// </summary>
        /// <param name="o1">The first instance.</param>
        /// <param name="o2">The second instance.</param>
        /// <returns>
        /// If both elements have same values, <see langword="true"/>;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(TextFileString o1, TextFileString o2) {
            if (ReferenceEquals(o1, null)) {
                return ReferenceEquals(o2, null);
            }
            return o1.Equals(o2);
        }

        /// <summary>
        /// Compares contents of specified two instances of <see cref="TextFileString"/> whether they are not the same.
        /// </summary>
        /// <param name="o1">The first instance.</param>
        /// <param name="o2">The second instance.</param>
        /// <returns>
        /// If the elements have not same values, <see langword="true"/>;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator !=(TextFileString o1, TextFileString o2) {
            return !(o1 == o2);
        }

        /// <summary>
        /// Converts a specified string to a <see cref="TextFileString"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>
        /// A new <see cref="TextFileString"/> instance or <see langword="null"/> when <paramref name="value"/> is <see langword="null"/>.
        /// </returns>
        public static implicit operator TextFileString(string value) {
            if (value == null) {
                return null;
            }
            return new TextFileString(value, new [] { new TextFileStringPosition(0, new TextFilePosition(1, 1)) });
        }

        /// <summary>
        /// Converts a specified <see cref="TextFileString"/> to a string.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>
        /// A string or <see langword="null"/> when <paramref name="value"/> is <see langword="null"/>.
        /// </returns>
        public static explicit operator string(TextFileString value) {
            // The cast selects the overloaded == rather than a reference comparison.
            if (value == (TextFileString) null) {
                return null;
            }
            return value.Value;
        }

        /// <summary>
        /// Gets the hash-code of this instance.
        /// </summary>
        /// <returns>
        /// The hash-code.
        /// </returns>
        public override int GetHashCode() {
            // Caching is sound because value and positions do not change after construction. XOR
            // ignores order while Equals compares in order, but equal instances still get equal
            // codes.
            if (hashCode == null) {
                int code = value.GetHashCode();
                foreach (var position in positions) {
                    code ^= position.GetHashCode();
                }
                hashCode = code;
            }
            return hashCode.Value;
        }

        /// <summary>
        /// Compares others instance whether has same values like this instance.
        /// </summary>
        /// <param name="obj">
        /// An object to compare.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if has same contents like this instance; otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals(object obj) {
            var other = obj as TextFileString;
            // The overloaded == ends in Equals(null), which returns false through this same
            // branch, so the recursion stops there.
            if (other == (TextFileString) null) {
                return false;
            }

            if (this.value != other.value) {
                return false;
            }

            if (positions.Count != other.positions.Count) {
                return false;
            }

            for (int index = 0; index < positions.Count; ++index) {
                if (positions[index] != other.positions[index]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the conversion from this <see cref="TextFileString"/> to string.
        /// </summary>
        /// <returns>The converted string from <see cref="TextFileString"/>.</returns>
        public override string ToString() {
            // The output shows the starting position followed by the text.
            return this.positions[0] + "," + this.value;
        }

        /// <summary>
        /// Gets the position of the string at the specified index, 0-based.
        /// </summary>
        /// <param name="index">
        /// A 0-based position of a <see cref="Char"/> in the string of this instance.
        /// </param>
        /// <returns>
        /// The file position of the <see cref="Char"/> at the new line <paramref name="index"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="index"/> is negative -or- <paramref name="index"/> is greater than or equal to
        /// the length of this instance.
        /// </exception>
        public TextFilePosition GetPosition(int index) {
            TextFileStringPosition position = FindStringPosition(index);
            // An index that starts a recorded entry needs no scanning.
            if (position.Offset == index) {
                return position.Position;
            }
            long lineNumber;
            int columnNumber;
            Calculate(index, position, out lineNumber, out columnNumber);
            return new TextFilePosition(lineNumber, columnNumber);
        }

        /// <summary>
        /// Gets the position of the string at the specified index, and set them as 0-basded into
        /// specifed position variables.
        /// </summary>
        /// <param name="index">
        /// A 0-based position of a <see cref="Char"/> in the string of this instance.
        /// </param>
        /// <param name="lineNumber">
        /// The line number at the new line <paramref name="index"/>.
        /// </param>
        /// <param name="columnNumber">
        /// The column number at the new line <paramref name="index"/>.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="index"/> is negative -or- <paramref name="index"/> is greater than or equal to
        /// the length of this instance.
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters",
            Justification = "OK, Needs.")]
        public void GetPosition(int index, out long lineNumber, out int columnNumber) {
            TextFileStringPosition position = FindStringPosition(index);
            if (position.Offset == index) {
                lineNumber = position.Position.LineNumber;
                columnNumber = position.Position.ColumnNumber;
                return;
            }
            Calculate(index, position, out lineNumber, out columnNumber);
        }

        private TextFileStringPosition FindStringPosition(int index) {
            // An empty value has no valid index, so every call on it throws.
            if (index < 0 || index >= this.value.Length) {
                throw new ArgumentOutOfRangeException("index");
            }

            TextFileStringPosition nearest = null;
            // The loop keeps the last entry whose offset is not past index, and stops at the first
            // one beyond it.
            foreach (var position in this.positions) {
                if (position.Offset > index) {
                    break;
                }
                nearest = position;
            }

            return nearest;
        }

        private void Calculate(int index, TextFileStringPosition position, out long lineNumber, out int columnNumber) {
            // Calculate is only reached with index past position.Offset, so this is at least 1 and
            // stays non-negative after the decrement below.
            int maxIndex = index - position.Offset;
            // When index is on the "\n" of a "\r\n" pair and is not the last character, the "\r"
            // before it is left out of the scan. The "\n" is then reported on the line of the "\r"
            // rather than as the start of a new line.
            if (index > 0 && index + 1 < this.value.Length &&
                this.value.IndexOf("\r\n", index - 1, 2, StringComparison.Ordinal) != -1) {
                maxIndex--;
            }

            string scannedText = this.value.Substring(position.Offset, maxIndex);
            MatchCollection newlinePositions = NewLineRegex.Matches(scannedText);
            if (newlinePositions.Count == 0) {
                lineNumber = position.Position.LineNumber;
                columnNumber = position.Position.ColumnNumber + (index - position.Offset);
                return;
            }
            Match lastNewLinePosition = newlinePositions[newlinePositions.Count - 1];
            lineNumber = position.Position.LineNumber + newlinePositions.Count;
            columnNumber = 1 + (index - position.Offset - (lastNewLinePosition.Index + lastNewLinePosition.Length));
        }

        #endregion
    }
}
