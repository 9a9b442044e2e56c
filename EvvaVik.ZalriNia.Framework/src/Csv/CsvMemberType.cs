namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSV Bean のメンバの種類を表す列挙型です。
    /// </summary>
    public enum CsvMemberType
    {
        /// <summary>
        /// カラムに対応しないことを表します。
        /// </summary>
        None = -1,

        /// <summary>
        /// カラムの値を表します。
        /// </summary>
        Value = 0,

        /// <summary>
        /// 複数カラムの値を表します。
        /// </summary>
        MultiColumnValues = 1,

        /// <summary>
        /// 行番号を表します。
        /// </summary>
        LineNumber = 2,

        /// <summary>
        /// カラム数を表します。
        /// </summary>
        ColumnCount = 3,

        /// <summary>
        /// 空行かどうかを表します。
        /// </summary>
        IsEmptyLine = 4,
    }
}
