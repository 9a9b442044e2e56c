namespace EvvaVik.ZalriNia.Framework.ComponentModel
{
    /// <summary>
    /// オブジェクトを生成するメソッドを表すデリゲートです。
    /// </summary>
    /// <typeparam name="T">生成するオブジェクトの型。</typeparam>
    /// <returns>生成したオブジェクト。</returns>
    public delegate T CreateObjectDelegate<T>();
}
