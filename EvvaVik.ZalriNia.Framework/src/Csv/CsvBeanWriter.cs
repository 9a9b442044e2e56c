/*
 * Writes beans of type T as CSV lines. The filtered column list for T is worked out once, at
 * construction, and reused for the header and for every record, so headers and values line up
 * column for column.
 */
using System.Collections.Generic;
using System.IO;

namespace EvvaVik.ZalriNia.Framework.Csv
{


    /// <summary>
    /// Writes beans of one type as CSV lines, with the column layout of that type.
    /// </summary>
    /// <typeparam name="T">Beanのタイプを指定します。</typeparam>
    public class CsvBeanWriter<T> : CsvWriter
    {


        //==============================================================
        // private field


        private readonly CsvBeanInfo beanInfo;

        private readonly IList<CsvColumnInfo> columnInfos;


        //==============================================================
        // public constructor


        public CsvBeanWriter(TextWriter writer, CsvBeanWriterSettings settings, bool leaveOpen)
            : base(writer, settings, leaveOpen)
        {
            this.beanInfo = CsvBeanInfoManager.Get(typeof(T));
            // Settings is never null here, because the base constructor runs first and puts in
            // default settings when none are given.
            this.columnInfos = this.beanInfo.GetFilteredColumnInfos(this.beanInfo, this.Settings.MultiColumnLabelsDictionary, this.Settings.ColumnFilter);
        }


        //==============================================================
        // public virtual method


        public virtual void WriteHeaderLine()
        {
            this.WriteHeader(this.beanInfo, this.columnInfos, this.Settings.ColumnLabelResolver);
            this.WriteLine();
        }

        /// <summary>
        /// Writes no line end, so a further call continues the same line after a comma.
        /// </summary>
        public virtual void WriteColumns(T bean)
        {
            this.WriteColumns(bean, this.columnInfos);
        }

        public virtual void WriteColumnsLine(T bean)
        {
            this.WriteColumns(bean);
            // WriteLine resets the column count, so the next record starts without a leading
            // comma.
            this.WriteLine();
        }


    } //class CsvBeanWriter


}
