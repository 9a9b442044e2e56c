namespace EvvaVik.ZalriNia.Framework.ComponentModel
{
    /// <summary>
    /// オブジェクトを破棄するメソッドを表すデリゲートです。
    /// </summary>
    /// <typeparam name="T">破棄するオブジェクトの型。</typeparam>
    /// <param name="object">破棄するオブジェクト。</param>
    public delegate void DisposeObjectDelegate<T>(T @object);
}
