namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// データベースの変更通知の内容を表す列挙型です。
    /// </summary>
    public enum DbNotificationInfo
    {
        /// <summary>
        /// 既に変更されていることを表します。
        /// </summary>
        AlreadyChanged = -2,

        /// <summary>
        /// 不明であることを表します。
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Truncate を表します。
        /// </summary>
        Truncate = 0,

        /// <summary>
        /// Insert を表します。
        /// </summary>
        Insert = 1,

        /// <summary>
        /// Update を表します。
        /// </summary>
        Update = 2,

        /// <summary>
        /// Delete を表します。
        /// </summary>
        Delete = 3,

        /// <summary>
        /// Drop を表します。
        /// </summary>
        Drop = 4,

        /// <summary>
        /// Alter を表します。
        /// </summary>
        Alter = 5,

        /// <summary>
        /// Restart を表します。
        /// </summary>
        Restart = 6,

        /// <summary>
        /// Error を表します。
        /// </summary>
        Error = 7,

        /// <summary>
        /// Query を表します。
        /// </summary>
        Query = 8,

        /// <summary>
        /// Invalid を表します。
        /// </summary>
        Invalid = 9,

        /// <summary>
        /// Options を表します。
        /// </summary>
        Options = 10,

        /// <summary>
        /// Isolation を表します。
        /// </summary>
        Isolation = 11,

        /// <summary>
        /// Expired を表します。
        /// </summary>
        Expired = 12,

        /// <summary>
        /// Resource を表します。
        /// </summary>
        Resource = 13,

        /// <summary>
        /// PreviousFire を表します。
        /// </summary>
        PreviousFire = 14,

        /// <summary>
        /// TemplateLimit を表します。
        /// </summary>
        TemplateLimit = 15,

        /// <summary>
        /// Merge を表します。
        /// </summary>
        Merge = 16,
    }
}
