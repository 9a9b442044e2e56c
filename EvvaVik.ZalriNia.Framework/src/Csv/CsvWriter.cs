using EvvaVik.ZalriNia.Framework.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// Writes beans as CSV columns: a value with a comma, a quote or a line break is quoted, with
    /// its quotes doubled; a null value is an empty column.
    /// </summary>
    public class CsvWriter : FilterTextWriter
    {


        //==============================================================
        // private static field


        private static readonly char[] QuoteRequiredChars = new char[] { ',', '"', '\r', '\n' };


        //==============================================================
        // private field


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CsvBeanWriterSettings settings;

        /// <summary>
        /// Columns written on the current line, so the next one knows whether a comma goes first.
        /// </summary>
        private int columnCount;


        //==============================================================
        // public constructor


        public CsvWriter(TextWriter writer, CsvBeanWriterSettings settings, bool leaveOpen)
            : base(writer, leaveOpen)
        {
            this.settings = settings ?? new CsvBeanWriterSettings();
        }


        //==============================================================
        // public property


        public CsvBeanWriterSettings Settings
        {
            get { return this.settings; }
        }


        //==============================================================
        // public override method (override TextWriter)


        public override void WriteLine()
        {
            base.WriteLine();
            this.columnCount = 0;
        }


        //==============================================================
        // internal method


        // CsvOperator と CsvBeanWriter でのみ使用されます。
        internal void WriteHeader(CsvBeanInfo beanInfo, IEnumerable<CsvColumnInfo> columnInfos, CsvColumnLabelResolver columnLabelResolver)
        {
            foreach (var columnInfo in columnInfos)
            {
                if (columnInfo == null)
                {
                    this.WriteColumn(null);
                    continue;
                }
                if (!IsColumn(columnInfo))
                {
                    continue;
                }
                // A multi-column clone is headed by its own option label.
                var label = columnInfo.TargetColumnLabel;
                this.WriteColumn(columnLabelResolver != null ? columnLabelResolver(beanInfo.Type, label, columnInfo.MemberAttribute) : label);
            }
        }

        // CsvOperator と CsvBeanWriter でのみ使用されます。
        internal void WriteColumns(object bean, IEnumerable<CsvColumnInfo> columnInfos)
        {
            if (this.BaseWriter == null)
            {
                throw new ObjectDisposedException(null);
            }
            var context = new CsvBeanWriterLineContext(bean, this.settings.FormatProvider, this.settings.ColumnFormatter);
            foreach (var columnInfo in columnInfos)
            {
                if (columnInfo == null)
                {
                    this.WriteColumn(null);
                    continue;
                }
                // LineNumber, ColumnCount and IsEmptyLine members take no column position.
                if (!IsColumn(columnInfo))
                {
                    continue;
                }
                this.WriteColumn(columnInfo.GetValueAsString(context));
            }
        }


        //==============================================================
        // private static method


        private static bool IsColumn(CsvColumnInfo columnInfo)
        {
            return columnInfo.MemberType == CsvMemberType.Value || columnInfo.MemberType == CsvMemberType.MultiColumnValues;
        }


        //==============================================================
        // private method


        private void WriteColumn(string value)
        {
            if (this.columnCount > 0)
            {
                this.Write(',');
            }
            this.columnCount++;
            if (value == null)
            {
                return;
            }
            if (value.IndexOfAny(QuoteRequiredChars) < 0)
            {
                this.Write(value);
                return;
            }
            this.Write('"');
            this.Write(value.Replace("\"", "\"\""));
            this.Write('"');
        }


    } // class CsvWriter


}
