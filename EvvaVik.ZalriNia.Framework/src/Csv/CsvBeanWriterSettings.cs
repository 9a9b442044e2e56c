using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// Settings for writing beans as CSV.
    /// </summary>
    public class CsvBeanWriterSettings
    {


        //==============================================================
        // private field


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDictionary<string, IList<string>> multiColumnLabelsDictionary;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CsvColumnFilterDelegate columnFilter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CsvColumnLabelResolver columnLabelResolver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IFormatProvider formatProvider;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CsvColumnFormatter columnFormatter;


        //==============================================================
        // public constructor


        public CsvBeanWriterSettings() { }


        //==============================================================
        // public property


        /// <summary>
        /// For each multi-column member label, the labels of the columns it is written to.
        /// </summary>
        public IDictionary<string, IList<string>> MultiColumnLabelsDictionary
        {
            get { return this.multiColumnLabelsDictionary; }
            set { this.multiColumnLabelsDictionary = value; }
        }

        /// <summary>
        /// Chooses the columns to write; null writes all of them.
        /// </summary>
        public CsvColumnFilterDelegate ColumnFilter
        {
            get { return this.columnFilter; }
            set { this.columnFilter = value; }
        }

        /// <summary>
        /// Gives the header text of a column; null writes the column labels.
        /// </summary>
        public CsvColumnLabelResolver ColumnLabelResolver
        {
            get { return this.columnLabelResolver; }
            set { this.columnLabelResolver = value; }
        }

        public IFormatProvider FormatProvider
        {
            get { return this.formatProvider; }
            set { this.formatProvider = value; }
        }

        /// <summary>
        /// Never null: a plain <see cref="CsvColumnFormatter"/> stands in when none is set.
        /// </summary>
        public CsvColumnFormatter ColumnFormatter
        {
            get { return this.columnFormatter ?? (this.columnFormatter = new CsvColumnFormatter()); }
            set { this.columnFormatter = value; }
        }


    } // class CsvBeanWriterSettings


}
