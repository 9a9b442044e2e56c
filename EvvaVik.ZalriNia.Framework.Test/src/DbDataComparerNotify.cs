namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// <see cref="DbDataComparer"/> が不一致を見つけた時に呼び出されるメソッドを表します。
    /// </summary>
    /// <param name="lineNumber">外部データの行番号</param>
    /// <param name="tableName">テーブル名</param>
    /// <param name="rowNumber">テーブル内の行番号</param>
    /// <param name="fieldName">フィールド名 (行の過不足の場合はnull)</param>
    /// <param name="actual">実際の値</param>
    /// <param name="expected">期待値</param>
    /// <returns>比較を続ける場合はtrueを、比較を中止する場合はfalseを返します。</returns>
    public delegate bool DbDataComparerNotify(int lineNumber, string tableName, int rowNumber, string fieldName, object actual, object expected);
}
