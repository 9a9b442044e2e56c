namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// コマンドパラメータのイベントの種類を表す列挙型です。
    /// </summary>
    public enum CommandParameterEventType
    {
        /// <summary>
        /// パラメータが追加されたことを表します。
        /// </summary>
        ParameterAdded = 0,

        /// <summary>
        /// パラメータが削除されたことを表します。
        /// </summary>
        ParameterRemoved = 1,

        /// <summary>
        /// パラメータの値が変更されたことを表します。
        /// </summary>
        ParameterValueChanged = 2,
    }
}
