/*
 * Reads text one line at a time, counts the lines returned and records which line break ended the
 * last one. ReadLine builds each line character by character through Read and Peek. Each read
 * updates the line counter and the last line-end kind. These two values back LineNumber and
 * LastLineEnd. The constructor binds three delegates, so a reader that wraps another LineReader
 * reports and reads through the inner one's state.
 */
using System.IO;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// A <see cref="TextReader"/> implementation providing a <see cref="LineReader.ReadLine()"/> method with a built-in line number.
    /// </summary>
    public class LineReader : FilterTextReader
    {
        /// <summary>
        /// Delegates let a wrapping reader share the inner reader's members instead of keeping its
        /// own count.
        /// </summary>
        private delegate string GetLastLineEndDelegate();
        private delegate int GetLineNumberDelegate();
        private delegate string ReadLineDelegate();

        private enum LineEndType
        {
            None = 0,
            CarriageReturnAndLineFeed,
            CarriageReturn,
            LineFeed,
        }

        private const string CarriageReturnAndLineFeed = "\r\n";
        private const string CarriageReturn = "\r";
        private const string LineFeed = "\n";

        private readonly GetLineNumberDelegate getLineNumber;
        private readonly GetLastLineEndDelegate getLastLineEnd;
        private readonly ReadLineDelegate readLine;

        /// <summary>
        /// Number of lines returned so far; 0 before the first ReadLine.
        /// </summary>
        private int lineNumber;
        private LineEndType lineEndType = LineEndType.None;

        public LineReader(TextReader reader)
            : this(reader, false)
        {
        }

        public LineReader(TextReader reader, bool leaveOpen)
            : base(reader, leaveOpen)
        {
            // Wrapping a LineReader binds all three delegates to the inner instance, so ReadLine,
            // LineNumber and LastLineEnd act on its counter and line-end state.
            var r = reader as LineReader;

            if (r != null)
            {
                this.getLineNumber = r.getLineNumber;
                this.getLastLineEnd = r.getLastLineEnd;
                this.readLine = r.readLine;
            }
            else
            {
                this.getLineNumber = this.GetLineNumber;
                this.getLastLineEnd = this.GetLastLineEnd;
                this.readLine = this.ReadLineImpl;
            }
        }

        /// <summary>
        /// Gets the current line number.
        /// </summary>
        public virtual int LineNumber => this.getLineNumber();

        /// <summary>
        /// Gets the last line end type.
        /// </summary>
        public string LastLineEnd => this.getLastLineEnd();

        /// <inheritdoc />
        public override string ReadLine() => this.readLine();

        private int GetLineNumber() => this.lineNumber;

        private string GetLastLineEnd()
        {
            switch (this.lineEndType)
            {
                // Covers None, which is set after a line ended by end of stream rather than by a
                // break.
                default:
                    return string.Empty;
                case LineEndType.CarriageReturnAndLineFeed:
                    return CarriageReturnAndLineFeed;
                case LineEndType.CarriageReturn:
                    return CarriageReturn;
                case LineEndType.LineFeed:
                    return LineFeed;
            }
        }

        private string ReadLineImpl()
        {
            var sb = new StringBuilder();

            while (true)
            {
                // read character
                var c = this.Read();
                // check for end of stream?
                if (c == -1) break;
                // check for carriage return
                if (c == '\r')
                {
                    // check for line-feed
                    if (this.Peek() == '\n')
                    {
                        // Consumes the "\n" after "\r" so the pair counts as one break, not as an
                        // extra empty line.
                        this.Read();
                        this.lineEndType = LineEndType.CarriageReturnAndLineFeed;
                    }
                    else
                        this.lineEndType = LineEndType.CarriageReturn;

                    this.lineNumber += 1;

                    return sb.ToString();
                }
                // check for line-feed
                if (c == '\n')
                {
                    this.lineEndType = LineEndType.LineFeed;
                    this.lineNumber += 1;
                    return sb.ToString();
                }
                // else        
                sb.Append((char)c);
            }

            this.lineEndType = LineEndType.None;

            // A final line without a break still counts. Empty text at end of stream returns null,
            // so input "a\n" yields "a" then null.
            if (sb.Length > 0)
            {
                this.lineNumber += 1;
                return sb.ToString();
            }

            return null;
        }
    }
}
