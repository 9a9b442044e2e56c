/*
 * Internal callback signature that receives the bean, column info, column index, value and
 * CsvFormatException for a column error.
 */
namespace EvvaVik.ZalriNia.Framework.Csv
{
    internal delegate void CsvColumnErrorCallback(object bean, CsvColumnInfo columnInfo, int columnIndex, object value, CsvFormatException ex);
}
