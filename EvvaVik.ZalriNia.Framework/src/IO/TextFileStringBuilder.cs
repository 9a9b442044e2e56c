/*
 * Builds a string through a wrapped StringBuilder while keeping an ordered list of marks, each
 * pairing a character offset in the text with a TextFilePosition, so that text built from a file
 * can be traced back to where its pieces came from. Every constructor seeds the list with a mark
 * at offset 0. SetPosition adds a mark at the current length, and later appends fall under that
 * mark until the next one. Setting Length drops marks that would point past the new end.
 * ToTextFileString hands the text and the mark list together to a TextFileString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.IO
{
    public class TextFileStringBuilder
    {
        #region Constructors

        /// <summary>
        /// The parameterless, capacity and capacity/maxCapacity constructors all chain to the
        /// position-taking ones with a starting TextFilePosition(1, 1), so the first mark is never
        /// missing.
        /// </summary>
        public TextFileStringBuilder()
            : this(new TextFilePosition(1, 1))
        {
        }

        public TextFileStringBuilder(int capacity)
            : this(new TextFilePosition(1, 1), capacity)
        {
        }

        public TextFileStringBuilder(int capacity, int maxCapacity)
            : this(new TextFilePosition(1, 1), capacity, maxCapacity)
        {
        }

        /// <summary>
        /// Holds the text; all Append, Replace and capacity members forward to it, so its Length is
        /// the offset that SetPosition records.
        /// </summary>
        private readonly StringBuilder builder;
        /// <summary>
        /// Marks in the order they were added. Index 0 is always the offset-0 mark from the
        /// constructor, since the Length setter stops before index 0. Calling SetPosition twice
        /// without appending gives two marks with the same offset.
        /// </summary>
        private readonly IList<TextFileStringPosition> positions = new List<TextFileStringPosition>();

        public TextFileStringBuilder(TextFilePosition position)
        {
            if (position == null)
                throw new ArgumentNullException("position");

            // The null check runs before anything is built, so a rejected call leaves no partly
            // set-up builder.
            this.builder = new StringBuilder();

            this.positions.Add(new TextFileStringPosition(0, position));
        }

        public TextFileStringBuilder(TextFilePosition position, int capacity)
        {
            if (position == null)
                throw new ArgumentNullException("position");

            this.builder = new StringBuilder(capacity);

            this.positions.Add(new TextFileStringPosition(0, position));
        }

        public TextFileStringBuilder(TextFilePosition position, int capacity, int maxCapacity)
        {
            if (position == null)
                throw new ArgumentNullException("position");

            this.builder = new StringBuilder(capacity, maxCapacity);

            this.positions.Add(new TextFileStringPosition(0, position));
        }
        #endregion
        #region Properties

        public int Capacity
        {
            get { return this.builder.Capacity; }
        }

        public int MaxCapacity
        {
            get { return this.builder.MaxCapacity; }
        }

        public int Length
        {
            get { return this.builder.Length; }
            set
            {
                // The builder is resized first, so a negative value throws here before any mark is
                // removed.
                this.builder.Length = value;

                // Truncating to empty keeps only the first mark, which sits at offset 0 and still
                // describes where the text starts.
                if (value == 0 && this.positions.Count > 1)
                {
                    for (var index = this.positions.Count - 1; index > 0; index--)
                        this.positions.RemoveAt(index);
                }
                else if (value > 0)
                {
                    // Walks backwards and removes marks until one lies before the new end. With
                    // marks at 0, 5 and 10 and Length set to 7, the mark at 10 is removed and the
                    // loop stops at 5. A mark whose offset equals the new length is also removed,
                    // because no character would follow it.
                    for (var index = this.positions.Count - 1; index > 0; index--)
                    {
                        if (this.positions[index].Offset < value)
                        {
                            break;
                        }
                        else
                        {
                            this.positions.RemoveAt(index);
                        }
                    }
                }
            }
        }

        public char this[int index]
        {
            get { return this.builder[index]; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Records that text appended from now on begins at the given position. The mark's offset
        /// is the current Length, so it must be called before appending that text, not after.
        /// </summary>
        public void SetPosition(TextFilePosition position)
        {
            if (position == null)
                throw new ArgumentNullException("position");

            this.positions.Add(new TextFileStringPosition(this.Length, position));
        }

        public TextFileString ToTextFileString()
        {
            // The mark list object itself is passed; this method makes no copy of it.
            return new TextFileString(this.builder.ToString(), this.positions);
        }

        #region String/Char
        /// <summary>
        /// None of the Append overloads add a mark, so appended text is attributed to the most
        /// recent mark set through SetPosition or the constructor.
        /// </summary>
        public TextFileStringBuilder Append(bool value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(byte value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(char value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(decimal value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(double value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(char[] value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(short value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(int value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(long value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(object value)
        {
            this.builder.Append(value);
            return this;
        }

        [CLSCompliant(false)]
        public TextFileStringBuilder Append(sbyte value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(float value)
        {
            this.builder.Append(value);
            return this;
        }

        public TextFileStringBuilder Append(string value)
        {
            this.builder.Append(value);
            return this;
        }

        [CLSCompliant(false)]
        public TextFileStringBuilder Append(ushort value)
        {
            this.builder.Append(value);
            return this;
        }

        [CLSCompliant(false)]
        public TextFileStringBuilder Append(uint value)
        {
            this.builder.Append(value);
            return this;
        }

        [CLSCompliant(false)]
        public TextFileStringBuilder Append(ulong value)
        {
            this.builder.Append(value);
            return this;
        }

        /// <summary>
        /// Appends value repeatCount times; StringBuilder throws for a negative count.
        /// </summary>
        public TextFileStringBuilder Append(char value, int repeatCount)
        {
            this.builder.Append(value, repeatCount);
            return this;
        }

        public TextFileStringBuilder Append(string value, int startIndex, int count)
        {
            this.builder.Append(value, startIndex, count);
            return this;
        }

        public TextFileStringBuilder Append(char[] value, int startIndex, int charCount)
        {
            this.builder.Append(value, startIndex, charCount);
            return this;
        }
        #endregion
        #region Format
        public TextFileStringBuilder AppendFormat(string format, object arg0)
        {
            this.builder.AppendFormat(format, arg0);
            return this;
        }

        public TextFileStringBuilder AppendFormat(string format, params Object[] args)
        {
            // A null provider makes StringBuilder format with the current culture.
            this.builder.AppendFormat(null, format, args);
            return this;
        }

        public TextFileStringBuilder AppendFormat(IFormatProvider provider, string format, params Object[] args)
        {
            this.builder.AppendFormat(provider, format, args);
            return this;
        }

        public TextFileStringBuilder AppendFormat(string format, object arg0, object arg1)
        {
            this.builder.AppendFormat(format, arg0, arg1);
            return this;
        }

        public TextFileStringBuilder AppendFormat(string format, object arg0, object arg1, object arg2)
        {
            this.builder.AppendFormat(format, arg0, arg1, arg2);
            return this;
        }
        #endregion
        #region Line
        public TextFileStringBuilder AppendLine()
        {
            // AppendLine adds Environment.NewLine without adding a mark, so any position change
            // across the line break has to be recorded by the caller with SetPosition.
            this.builder.AppendLine();
            return this;
        }

        public TextFileStringBuilder AppendLine(string value)
        {
            this.builder.AppendLine(value);
            return this;
        }
        #endregion
        #region Replace
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public TextFileStringBuilder Replace(char oldChar, char newChar)
        {
            // A character swap never changes the length, so every mark offset still lines up with
            // the same text.
            this.builder.Replace(oldChar, newChar);
            return this;
        }

        public TextFileStringBuilder Replace(string oldValue, string newValue)
        {
            // String replacement is only let through when both strings have the same length (a
            // null newValue counts as length 0), so no text before a mark can shift. For example
            // replacing "ab" with "xy" proceeds, while "ab" with "x" throws
            // NotImplementedException before the text is touched.
            if (oldValue != null)
            {
                if (oldValue.Length != (newValue != null ? newValue.Length : 0))
                {
                    throw new NotImplementedException();
                }
            }

            this.builder.Replace(oldValue, newValue);
            return this;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public TextFileStringBuilder Replace(char oldChar, char newChar, int startIndex, int count)
        {
            this.builder.Replace(oldChar, newChar, startIndex, count);
            return this;
        }

        public TextFileStringBuilder Replace(string oldValue, string newValue, int startIndex, int count)
        {
            // Same equal-length rule as the unranged overload; the check happens before startIndex
            // and count are used, so a length mismatch throws even if the range would match
            // nothing.
            if (oldValue != null)
            {
                if (oldValue.Length != (newValue != null ? newValue.Length : 0))
                {
                    throw new NotImplementedException();
                }
            }

            this.builder.Replace(oldValue, newValue, startIndex, count);
            return this;
        }
        #endregion
        #region Other
        /// <summary>
        /// Copies count characters starting at sourceIndex into destination; marks are not
        /// involved.
        /// </summary>
        public void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count)
        {
            this.builder.CopyTo(sourceIndex, destination, destinationIndex, count);
        }

        public int EnsureCapacity(int capacity)
        {
            // Returns the capacity the wrapped builder reports after growing it to at least the
            // requested size.
            return this.builder.EnsureCapacity(capacity);
        }
        #endregion
        #endregion
    }
}
