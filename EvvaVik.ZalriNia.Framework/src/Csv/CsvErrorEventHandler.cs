namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSV のエラーイベントを処理するメソッドを表すデリゲートです。
    /// </summary>
    /// <param name="sender">イベントの発生元。</param>
    /// <param name="e">イベントデータ。</param>
    public delegate void CsvErrorEventHandler(object sender, CsvErrorEventArgs e);
}
