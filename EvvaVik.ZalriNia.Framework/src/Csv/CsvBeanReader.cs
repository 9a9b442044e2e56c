/*
 * Reads CSV rows into objects of type T on top of CsvReader's column parsing. The constructor
 * looks up the column metadata for T once and takes a snapshot of the error handler from the
 * settings, so handlers attached to the settings afterwards are not seen. ReadHeader turns a
 * header row into a list of column infos kept in columnInfos, and each later ReadColumns call
 * hands that list to the base class to build the bean. The methods ending in Line first advance to
 * the next record with ReadLine and then act on it.
 */
using EvvaVik.ZalriNia.Framework.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Csv
{


    /// <summary>
    /// CSVのデータをパースしてデータの取得を行うクラスです。
    /// </summary>
    /// <typeparam name="T">Beanのタイプを指定します。</typeparam>
    public class CsvBeanReader<T> : CsvReader
    {


        //==============================================================
        // private field


        private readonly CsvBeanInfo beanInfo;

        /// <summary>
        /// Combined handler taken from the settings at construction; null when none had been
        /// attached by then.
        /// </summary>
        private readonly CsvErrorEventHandler errorEventHandler;

        /// <summary>
        /// Stays null when there is no handler, so the base class receives a null callback.
        /// </summary>
        private readonly CsvColumnErrorCallback errorCallback;

        /// <summary>
        /// Set by every ReadHeader call; null when the last header row matched no member or was
        /// rejected by the header evaluator.
        /// </summary>
        private IList<CsvColumnInfo> columnInfos;


        //==============================================================
        // public constructor


        public CsvBeanReader(TextReader reader)
            : this(reader, null)
        {
        }

        public CsvBeanReader(TextReader reader, CsvBeanReaderSettings settings)
            : this(reader, settings, false)
        {
        }

        /// <summary>
        /// A null settings is replaced by default bean settings, which keeps the cast in the
        /// Settings property valid.
        /// </summary>
        public CsvBeanReader(TextReader reader, CsvBeanReaderSettings settings, bool leaveOpen)
            : base(reader, settings ?? new CsvBeanReaderSettings(), leaveOpen)
        {
            this.beanInfo = CsvBeanInfoManager.Get(typeof(T));
            this.errorEventHandler = this.Settings.GetErrorEventHandler();
            if (this.errorEventHandler != null)
            {
                this.errorCallback = this.OnCsvColumnErrorCallback;
            }
        }


        //==============================================================
        // private property


        private new CsvBeanReaderSettings Settings
        {
            get { return (CsvBeanReaderSettings)base.Settings; }
        }


        //==============================================================
        // public virtual method


        public virtual bool ReadHeader()
        {
            // Throws when there is no current row; returns false when the row's columns are
            // already consumed.
            if (!this.LookColumns())
            {
                return false;
            }
            var settings = this.Settings;
            // Consumes the rest of the row. When no label matches, the base class restores the
            // column cursor, so the same row can still be read as data.
            this.columnInfos = this.ReadHeader(this.beanInfo,
                settings.MultiColumnLabelsDictionary, settings.ColumnLabelEvaluator, settings.HeaderEvaluator);
            return true;
        }


        public virtual bool ReadHeaderLine()
        {
            if (!this.ReadLine())
            {
                return false;
            }
            return this.ReadHeader();
        }

        /// <summary>
        /// Fills indices with one entry for each header column that is not bound to a single
        /// member: the column info's Index, or -1 for an unrecognized label. exists tells whether
        /// any such column was found.
        /// </summary>
        public virtual bool ReadHeader(out int[] indices, out bool exists)
        {
            if (!ReadHeader())
            {
                indices = null;
                exists = false;
                return false;
            }
            // No label matched, or the header was rejected: the bean's fixed column indices are
            // returned with false.
            if (this.columnInfos == null)
            {
                indices = this.beanInfo.GetFixedColumnIndices();
                exists = false;
                return false;
            }

            // Example with four entries [mapped, null, mapped, info with Index 5]: subtract is -1
            // when the array of 3 is created, so entry 1 writes -1 at position 0. The next mapped
            // entry makes subtract -2, the last entry writes 5 at position 1, and the resize
            // leaves [-1, 5].
            var subtract = 0;
            indices = null;
            for (int i = 0, l = this.columnInfos.Count; i < l; i++)
            {
                var columnInfo = this.columnInfos[i];
                if (columnInfo != null &&
                    columnInfo.MemberType != CsvMemberType.None && columnInfo.MemberType != CsvMemberType.MultiColumnValues)
                {
                    subtract--;
                    continue;
                }
                if (indices == null)
                {
                    indices = new int[this.columnInfos.Count + subtract];
                }
                indices[i + subtract] = columnInfo != null ? columnInfo.Index : -1;
            }
            // The array was sized before the later mapped columns were counted.
            if (indices != null)
            {
                Array.Resize(ref indices, this.columnInfos.Count + subtract);
            }
            // When every entry is bound to a member, indices stays null and exists is false.
            exists = indices != null;
            return true;
        }

        /// <summary>
        /// Returns true whenever a line was read, even when the header check fails; callers must
        /// look at indices and exists.
        /// </summary>
        public virtual bool ReadHeaderLine(out int[] indices, out bool exists)
        {
            if (!this.ReadLine())
            {
                indices = null;
                exists = false;
                return false;
            }
            this.ReadHeader(out indices, out exists);
            return true;
        }


        /// <summary>
        /// The bean is built even when LookColumns reports no remaining columns; the return value
        /// reflects only that check.
        /// </summary>
        public virtual bool ReadColumns(out T bean)
        {
            var isSuccess = this.LookColumns();
            bean = this.ReadColumns<T>(this.beanInfo, this.columnInfos, this.errorCallback);
            return isSuccess;
        }

        /// <summary>
        /// Returns true whenever a line was read, whatever the inner result.
        /// </summary>
        public virtual bool ReadColumnsLine(out T bean)
        {
            if (!this.ReadLine())
            {
                bean = default(T);
                return false;
            }
            this.ReadColumns(out bean);
            return true;
        }


        //==============================================================
        // private method


        private void OnCsvColumnErrorCallback(object bean, CsvColumnInfo columnInfo, int columnIndex, object value, CsvFormatException ex)
        {
            // Adapts the per-column callback to the settings' event, with this reader as sender;
            // the column index is not passed on.
            this.errorEventHandler(this, new CsvErrorEventArgs(bean, value, columnInfo.MemberInfo, ex));
        }


    } //class CsvBeanReader


}
