namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// データレコードのストリームにアクセスするメソッドを表すデリゲートです。
    /// </summary>
    /// <param name="stream">データレコードのストリーム。</param>
    /// <param name="length">長さ。</param>
    public delegate void DataRecordAccessDelegate(DataRecordStream stream, int length);
}
