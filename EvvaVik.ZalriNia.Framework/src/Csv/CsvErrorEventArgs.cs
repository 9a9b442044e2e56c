using System;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// Data of a column that could not be set on a bean while reading CSV.
    /// </summary>
    public class CsvErrorEventArgs : EventArgs
    {
        private readonly object bean;
        private readonly object value;
        private readonly MemberInfo memberInfo;
        private readonly CsvFormatException exception;

        public CsvErrorEventArgs(object bean, object value, MemberInfo memberInfo, CsvFormatException exception)
        {
            this.bean = bean;
            this.value = value;
            this.memberInfo = memberInfo;
            this.exception = exception;
        }

        /// <summary>
        /// The bean being filled; the failing member keeps the value it had.
        /// </summary>
        public object Bean
        {
            get { return this.bean; }
        }

        /// <summary>
        /// The column value that could not be set.
        /// </summary>
        public object Value
        {
            get { return this.value; }
        }

        public MemberInfo MemberInfo
        {
            get { return this.memberInfo; }
        }

        /// <summary>
        /// The error, with the line number of the record.
        /// </summary>
        public CsvFormatException Exception
        {
            get { return this.exception; }
        }
    }
}
