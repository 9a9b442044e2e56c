namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSV Bean を順に供給するメソッドを表すデリゲートです。
    /// </summary>
    /// <typeparam name="T">Bean の型。</typeparam>
    /// <param name="bean">供給する Bean。</param>
    /// <returns>Bean を供給した場合は true。</returns>
    public delegate bool CsvBeanFeedDelegate<T>(out T bean);
}
