using System;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// Formats column values while writing CSV; a derived class may format some values itself.
    /// </summary>
    public class CsvColumnFormatter
    {
        public CsvColumnFormatter() { }

        /// <summary>
        /// Formats <paramref name="value"/> with the column's format and the writer's format
        /// provider. Returns false, leaving the value to the member's converter, when neither is
        /// given or the value is not <see cref="IFormattable"/>.
        /// </summary>
        public virtual bool TryFormat(string format, object value, IFormatProvider formatProvider, out string result)
        {
            var formattable = value as IFormattable;
            if (formattable != null && (format != null || formatProvider != null))
            {
                result = formattable.ToString(format, formatProvider);
                return true;
            }
            result = null;
            return false;
        }
    }
}
