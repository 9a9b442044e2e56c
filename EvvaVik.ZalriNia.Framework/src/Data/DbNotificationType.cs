namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// データベースの変更通知の種類を表す列挙型です。
    /// </summary>
    public enum DbNotificationType
    {
        /// <summary>
        /// 不明であることを表します。
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// 変更を表します。
        /// </summary>
        Change = 0,

        /// <summary>
        /// 購読を表します。
        /// </summary>
        Subscribe = 1,
    }
}
