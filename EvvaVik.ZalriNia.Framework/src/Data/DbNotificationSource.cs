namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// データベースの変更通知の発生元を表す列挙型です。
    /// </summary>
    public enum DbNotificationSource
    {
        /// <summary>
        /// クライアントを表します。
        /// </summary>
        Client = -2,

        /// <summary>
        /// 不明であることを表します。
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// データを表します。
        /// </summary>
        Data = 0,

        /// <summary>
        /// タイムアウトを表します。
        /// </summary>
        Timeout = 1,

        /// <summary>
        /// オブジェクトを表します。
        /// </summary>
        Object = 2,

        /// <summary>
        /// データベースを表します。
        /// </summary>
        Database = 3,

        /// <summary>
        /// システムを表します。
        /// </summary>
        System = 4,

        /// <summary>
        /// ステートメントを表します。
        /// </summary>
        Statement = 5,

        /// <summary>
        /// 環境を表します。
        /// </summary>
        Environment = 6,

        /// <summary>
        /// 実行を表します。
        /// </summary>
        Execution = 7,

        /// <summary>
        /// 所有者を表します。
        /// </summary>
        Owner = 8,
    }
}
