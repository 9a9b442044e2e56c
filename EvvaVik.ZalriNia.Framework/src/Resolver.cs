namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// 値を別の値に解決するメソッドを表すデリゲートです。
    /// </summary>
    /// <typeparam name="TSource">解決元の型。</typeparam>
    /// <typeparam name="TResult">解決結果の型。</typeparam>
    /// <param name="source">解決元の値。</param>
    /// <returns>解決結果の値。</returns>
    public delegate TResult Resolver<TSource, TResult>(TSource source);
}
