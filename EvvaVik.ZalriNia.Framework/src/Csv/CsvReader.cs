/*
 * Splits text into CSV records and hands out their columns as strings, arrays or bean objects.
 * ReadLine parses the next record into a shared context and sets the column cursor to 0; a quoted
 * field may span several physical lines. ReadColumn, the ReadColumns overloads and the bean
 * readers then consume columns from that cursor and move it forward. Every column read needs a
 * current record, or VerifyPreparedColumns throws. Empty fields are stored as null, and trimming
 * from the settings is applied only when values are returned. A reader built over another
 * CsvReader shares that reader's context, including the cursor and the line-number offset.
 */
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSVのデータをパースしてデータの取得を行うクラスです。
    /// </summary>
    public class CsvReader : LineReader
    {


        //==============================================================
        // internal static methods (static field)


        private static readonly Regex EmptyLineRegex = new Regex("^[,]*$", RegexOptions.Compiled);

        /// <summary>
        /// Control characters U+0000 to U+001F, minus tab, vertical tab, form feed and escape by
        /// character class subtraction.
        /// </summary>
        private static readonly Regex SpecialCharsRegex = new Regex(@"[\x00-\x1F-[\t\v\f\e]]", RegexOptions.Compiled);

        /// <summary>
        /// Inside quotes: any run of non-quote characters and doubled quotes, stopping before a
        /// single quote or the line end; the run may be empty.
        /// </summary>
        private static readonly Regex InnerDoubleQuotationRegex = new Regex(@"(?<value>(?:[^""]|"""")*)", RegexOptions.Compiled);

        /// <summary>
        /// Outside quotes: a run of characters that are neither comma nor quote; the run may be
        /// empty.
        /// </summary>
        private static readonly Regex OuterDoubleQuotationRegex = new Regex(@"(?<value>[^,""]*)", RegexOptions.Compiled);


        //==============================================================
        // private field


        private readonly CsvReaderContext context;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CsvReaderSettings settings;

        /// <summary>
        /// Built once from the settings, so later changes to TrimStart or TrimEnd do not affect
        /// ReadColumn or the string ReadColumns overloads.
        /// </summary>
        private readonly TrimDelegate trim;


        //==============================================================
        // private class


        private sealed class CsvReaderContext
        {
            //============================================================
            // private field


            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int lineNumberOffset;

            /// <summary>
            /// Reused between records: it is cleared rather than reallocated, and set to null at
            /// end of input or on dispose.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private List<string> columns;

            /// <summary>
            /// -1 when there is no current record; otherwise the index of the next column to read,
            /// equal to the column count once all columns are consumed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int columnIndex = -1;

            /// <summary>
            /// True when the first physical line of the record is empty or holds only commas.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool isEmptyLine;


            //============================================================
            // internal constructor


            internal CsvReaderContext() { }


            //============================================================
            // internal property


            internal int ColumnNumber
            {
                // One-based number of the next column, or 0 when there is no record or no column
                // is left. After 2 of 5 columns are read, the index is 2 and this returns 3; an
                // index of -1 also gives 0.
                get
                {
                    if (this.columns == null || this.columnIndex >= this.columns.Count)
                    {
                        return 0;
                    }
                    return this.columnIndex + 1;
                }
            }

            internal int ColumnCount
            {
                get
                {
                    if (this.columns == null)
                    {
                        return 0;
                    }
                    return this.columns.Count;
                }
            }

            /// <summary>
            /// Added to the base line count; lowered by one for each extra physical line that a
            /// quoted field pulls in.
            /// </summary>
            internal int LineNumberOffset
            {
                get { return this.lineNumberOffset; }
                set { this.lineNumberOffset = value; }
            }

            internal List<string> Columns
            {
                get { return this.columns; }
                set { this.columns = value; }
            }

            internal int ColumnIndex
            {
                get { return this.columnIndex; }
                set { this.columnIndex = value; }
            }

            internal bool IsEmptyLine
            {
                get { return this.isEmptyLine; }
                set { this.isEmptyLine = value; }
            }


        } // class CsvReaderContext


        //==============================================================
        // public constructor


        public CsvReader(TextReader reader)
            : this(reader, null)
        {
        }

        public CsvReader(TextReader reader, CsvReaderSettings settings)
            : this(reader, settings, false)
        {
        }

        public CsvReader(TextReader reader, CsvReaderSettings settings, bool leaveOpen)
            : base(reader, leaveOpen)
        {
            this.settings = settings ?? new CsvReaderSettings();
            // Wrapping another CsvReader shares its context, so both readers see the same record
            // and cursor.
            var csvReader = reader as CsvReader;
            this.context = csvReader != null ? csvReader.context : new CsvReaderContext();
            this.trim = TextUtility.CreateTrimDelegate(this.settings.TrimStart, this.settings.TrimEnd, true);
        }


        //==============================================================
        // public property


        public CsvReaderSettings Settings
        {
            get
            {
                return this.settings;
            }
        }


        //==============================================================
        // public abstract property (override LineReader)


        public override int LineNumber
        {
            get
            {
                return base.LineNumber + this.context.LineNumberOffset;
            }
        }


        //==============================================================
        // public virtual property


        public virtual int ColumnNumber
        {
            get { return this.context.ColumnNumber; }
        }

        public virtual int ColumnCount
        {
            get { return this.context.ColumnCount; }
        }


        //==============================================================
        // public virtual method


        public virtual bool ReadLine()
        {
            // A null base reader counts as disposed, as in VerifyPreparedColumns.
            if (this.BaseReader == null)
            {
                return false;
            }
            if (this.ParseColumns())
            {
                return true;
            }
            // With no record, later column reads throw InvalidOperationException.
            this.context.Columns = null;
            return false;
        }


        /// <summary>
        /// Returns null once the record's columns are used up.
        /// </summary>
        public virtual string ReadColumn()
        {
            if (!this.LookColumns())
            {
                return null;
            }
            var index = this.context.ColumnIndex;
            var columns = this.context.Columns;
            try
            {
                return this.trim(columns[index]);
            }
            finally
            {
                // Advances the cursor even when trimming throws.
                this.context.ColumnIndex = index + 1;
            }
        }


        public virtual string[] ReadColumns()
        {
            // int.MaxValue asks for every remaining column.
            return ReadColumns(int.MaxValue);
        }

        public virtual string[] ReadColumns(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if (!this.LookColumns())
            {
                return null;
            }
            // A count of 0 returns null, not an empty array, and leaves the cursor where it is.
            if (count == 0)
            {
                return null;
            }
            var index = this.context.ColumnIndex;
            var columns = this.context.Columns;

            var copyCount = 0;
            try
            {
                // Fast path when the whole record is requested from its first column. ToArray
                // gives a copy, so trimming does not change the stored columns.
                if (index == 0 && count >= columns.Count)
                {
                    copyCount = columns.Count;
                    return this.TrimValues(columns.ToArray());
                }
                // Example: 5 columns, cursor 2 and count 10 give copyCount min(10, 3) = 3, and the
                // finally block moves the cursor to 5.
                copyCount = Math.Min(count, columns.Count - index);
                var result = new string[copyCount];
                columns.CopyTo(index, result, 0, copyCount);
                return this.TrimValues(result);
            }
            finally
            {
                this.context.ColumnIndex = index + copyCount;
            }
        }


        /// <summary>
        /// Builds a bean of type T from the current cursor without a header mapping.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public virtual T ReadColumns<T>()
        {
            return this.ReadColumns<T>(null);
        }

        /// <summary>
        /// Unlike the internal overload, this one throws when there is no current record, and
        /// column errors go to no callback.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public virtual T ReadColumns<T>(IEnumerable<CsvColumnInfo> columnInfos)
        {
            this.VerifyPreparedColumns();
            var beanInfo = CsvBeanInfoManager.Get(typeof(T));
            return this.ReadColumnsImpl<T>(beanInfo, columnInfos, null);
        }


        //==============================================================
        // internal method


        // CsvBeanReader でのみ使用されます。
        internal IList<CsvColumnInfo> ReadHeader(
            CsvBeanInfo beanInfo,
            IDictionary<string, IList<string>> optionColumnLabelsDictionary,
            CsvColumnLabelEvaluator columnLabelEvaluator,
            CsvHeaderEvaluator headerEvaluator)
        {
            // Without an evaluator, labels are matched by DefaultCsvColumnLabelEvaluator.
            var columnLabelEvaluatorCore =
                columnLabelEvaluator ?? new CsvColumnLabelEvaluator(DefaultCsvColumnLabelEvaluator);

            var columnInfos = new List<CsvColumnInfo>(beanInfo.ColumnInfos.Count);

            // Saved so that an unmatched or rejected header can be put back and the row read as
            // data.
            var originalColumnIndex = this.context.ColumnIndex;
            var beanType = beanInfo.Type;
            var hasColumnInfos = false;
            // Consumes the rest of the row; an exhausted row yields no labels instead of null.
            foreach (var value in this.ReadColumns() ?? new string[0])
            {
                // An empty header cell keeps its position with a null entry, so entries stay
                // aligned with columns.
                if (value == null)
                {
                    columnInfos.Add(null);
                    continue;
                }
                // Labels are trimmed of white space whatever the trim settings say.
                var value2 = value.Trim();
                CsvColumnInfo columnInfo;
                if (beanInfo.TryGetTargetColumnInfo(value2, optionColumnLabelsDictionary, columnLabelEvaluatorCore, out columnInfo))
                {
                    columnInfos.Add(columnInfo);
                    hasColumnInfos = true;
                    continue;
                }
                columnInfos.Add(null);
            }
            // The header evaluator can veto a header that matched at least one label.
            if (hasColumnInfos && headerEvaluator != null && !headerEvaluator(beanType, columnInfos))
            {
                hasColumnInfos = false;
            }
            if (!hasColumnInfos)
            {
                columnInfos = null;
                this.context.ColumnIndex = originalColumnIndex;
            }
            else
            {
                // The bean's specified column infos go in front of the per-cell entries.
                columnInfos.InsertRange(0, beanInfo.SpecifiedColumnInfos);
            }
            return columnInfos;
        }

        // CsvBeanReader でのみ使用されます。
        internal T ReadColumns<T>(CsvBeanInfo beanInfo, IEnumerable<CsvColumnInfo> columnInfos, CsvColumnErrorCallback errorCallback)
        {
            return this.ReadColumnsImpl<T>(beanInfo, columnInfos, errorCallback);
        }


        //==============================================================
        // protected method


        protected void VerifyPreparedColumns()
        {
            // Common precondition of every column read: the reader is not disposed and a record is
            // current.
            if (this.BaseReader == null)
            {
                throw new ObjectDisposedException(null);
            }
            if (this.context.Columns == null || this.context.ColumnIndex < 0)
            {
                throw new InvalidOperationException(Resources.InvalidOperation_CsvReader_InvalidCurrentRow);
            }
        }

        protected bool LookColumns()
        {
            this.VerifyPreparedColumns();
            // True while unread columns remain; false for an empty record.
            return this.context.ColumnIndex < this.context.Columns.Count;
        }


        //==============================================================
        // protected override method (override LineReader)


        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                // The column list is cleared even when the base dispose throws. Because the
                // context can be shared, this also ends the record for a wrapping or wrapped
                // reader.
                if (disposing)
                {
                    this.context.Columns = null;
                }
            }
        }


        //==============================================================
        // private static method


        private static Boolean DefaultCsvColumnLabelEvaluator(String value, Type beanType, String label, CsvColumnAttribute attribute)
        {
            // Ordinal, case-insensitive equality; the bean type and the attribute are ignored.
            return String.Equals(value, label, StringComparison.OrdinalIgnoreCase);
        }


        //==============================================================
        // private method


        private bool ParseColumns()
        {
            // Reset before reading, so that end of input or an exception leaves no current record.
            this.context.ColumnIndex = -1;
            this.context.IsEmptyLine = false;
            if (this.context.Columns != null)
            {
                this.context.Columns.Clear();
            }

            var line = base.ReadLine();
            if (line == null)
            {
                this.context.Columns = null;
                return false;
            }
            this.context.ColumnIndex = 0;
            // Tested on the first physical line only.
            this.context.IsEmptyLine = EmptyLineRegex.IsMatch(line);
            if (this.context.Columns == null)
            {
                this.context.Columns = new List<string>();
            }

            int length = line.Length;
            // An empty line is a valid record with zero columns, so LookColumns returns false for
            // it.
            if (length == 0)
            {
                return true;
            }
            if (this.settings.DetectSpecialChars) // FF 行終端文字の判定を内蔵するため、初期値では無効になっています。
            {
                //----------------------------------------------------
                //MEMO [FF]
                // 制御文字はRegexを使用するので負荷が高いと思われます。
                //----------------------------------------------------
                var match = SpecialCharsRegex.Match(line);
                if (match.Success)
                {
                    this.context.ColumnIndex = -1; // for ReadLine().
                    // The reported column is the one-based position of the first control character
                    // in the line.
                    throw new CsvFormatException(this.LineNumber, match.Index + 1, line);
                }
            }
            ParseColumns(line, length);
            return true;
        }

        /// <summary>
        /// State machine over one record. isSub marks being inside quotes and survives line breaks,
        /// sb collects the current field, and fieldStart is true only before the first character of
        /// a field. Each inner pass appends one regex run, and the outer loop adds one column per
        /// field. Example: a,"b""c", gives a, b"c and a final null for the trailing comma.
        /// </summary>
        private void ParseColumns(string line, int length)
        {
            var index = 0;
            var sb = new StringBuilder();

            var isSub = false;
            bool addingColumn;
            var columns = this.context.Columns;
            do
            {
                addingColumn = false;
                var fieldStart = true;

                while (true)
                {
                    // A quote opens a quoted field only at the start of a field; elsewhere it is
                    // kept as text.
                    if (!isSub && line[index] == '"')
                    {
                        if (fieldStart)
                        {
                            isSub = true;
                        }
                        else
                        {
                            // A quote in the middle of an unquoted field is kept, so the field
                            // ab"c keeps its quote.
                            sb.Append('"');
                        }
                        index++;
                    }
                    fieldStart = false;
                    var match = (isSub ? InnerDoubleQuotationRegex : OuterDoubleQuotationRegex).Match(line, index);
                    if (!match.Success)
                    {
                        // On a failed match the line is dropped: the field built so far is still
                        // added, and the outer loop ends.
                        Logging.Csv.Warning(LoggingTargets.Trace, Logging.CsvCsvReaderCannotMatch, Resources.Log_Csv_CsvReader_CannotMatch, line, index);
                        line = null;
                        break; //while (true)
                    }
                    var value = match.Groups["value"].Value;
                    if (isSub)
                    {
                        //replace unescape symbol.
                        value = value.Replace("\"\"", "\"");
                    }
                    sb.Append(value);
                    index += match.Length;
                    if (isSub)
                    {
                        //----------------------------------------------------
                        //MEMO [FF]
                        // ダブルコーテーションで囲まれた項目内に、CRLF（行終端）がある場合は、この条件になります。
                        //----------------------------------------------------
                        if (index >= length)
                        {
                            // The closing quote is not on this line, so LastLineEnd is appended
                            // and the field continues on the next physical line.
                            sb.Append(LastLineEnd);
                            line = base.ReadLine();
                            if (line == null)
                            {
                                // End of input inside quotes: line is null, so the partial field
                                // is added and parsing stops.
                                break; //while (true)
                            }
                            index = 0;
                            length = line.Length;
                            //"LineNumberOffset" is reducing by the number of literal addition due to sub line of self.
                            this.context.LineNumberOffset -= 1;
                        }
                        // An empty continuation line contributes only its line end on the next
                        // pass.
                        if (index >= length) // length == 0.
                        {
                            continue; //while (true)
                        }
                        // The run stopped at the start of a new line, not at a quote, so matching
                        // of the quoted text goes on.
                        if (line[index] != '"')
                        {
                            continue; //while (true)
                        }
                        isSub = false;
                        index++;
                        // A closing quote at the end of the line ends the last field.
                        if (index == length)
                        {
                            break; //while (true)
                        }
                        // Text after the closing quote is appended unquoted: "ab"cd, gives abcd.
                        if (line[index] != ',')
                        {
                            continue; //while (true)
                        }
                        index++;
                        addingColumn = true;
                        break; //while (true)
                    }
                    // An unquoted field ends at a comma; the only other stopping character, a
                    // quote, continues the same field.
                    if (index < length)
                    {
                        if (line[index] != ',')
                        {
                            continue; //while (true)
                        }
                        index++;
                        addingColumn = true;
                    }
                    break; //while (true)
                }

                // Empty fields, quoted or not, are stored as null, and sb is reset for the next
                // field.
                if (sb.Length == 0)
                {
                    columns.Add(null);
                }
                else
                {
                    columns.Add(sb.ToString());
                    sb.Length = 0;
                }

            } while (line != null && index < length);

            // A comma at the end of the record adds a last, empty column.
            if (addingColumn)
            {
                columns.Add(null);
            }
        }

        /// <summary>
        /// Trims in place and returns the same array.
        /// </summary>
        private string[] TrimValues(string[] values)
        {
            if (values != null)
            {
                for (int i = 0, l = values.Length; i < l; ++i)
                {
                    values[i] = this.trim(values[i]);
                }
            }
            return values;
        }


        /// <summary>
        /// Returns default when there is no record. beanInfo.Create reports how many columns it
        /// used, and the cursor moves by that count. The current TrimStart and TrimEnd settings are
        /// passed, not the prebuilt delegate.
        /// </summary>
        private T ReadColumnsImpl<T>(CsvBeanInfo beanInfo, IEnumerable<CsvColumnInfo> columnInfos, CsvColumnErrorCallback errorCallback)
        {
            var columnIndex = this.context.ColumnIndex;
            var columns = this.context.Columns;
            if (columns == null || columnIndex == -1)
            {
                return default(T);
            }

            int columnCount;
            var value = (T)beanInfo.Create(this.LineNumber, columns, this.context.IsEmptyLine,
                columnIndex, columnInfos, this.settings.TrimStart, this.settings.TrimEnd,
                errorCallback, out columnCount);

            this.context.ColumnIndex = columnIndex + columnCount;
            return value;
        }


    } // class CsvReader


}
