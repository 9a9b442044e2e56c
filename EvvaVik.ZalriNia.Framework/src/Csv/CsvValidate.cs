namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSV Bean を検証するメソッドを表すデリゲートです。
    /// </summary>
    /// <typeparam name="T">Bean の型。</typeparam>
    /// <param name="lineNumber">行番号。</param>
    /// <param name="bean">検証する Bean。</param>
    /// <returns>妥当な場合は true。</returns>
    public delegate bool CsvValidate<T>(int lineNumber, T bean);
}
