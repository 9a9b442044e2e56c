namespace EvvaVik.ZalriNia.Framework
{
    using System;

    /// <summary>
    /// データベースに設定する特殊な値を表す列挙型です。
    /// </summary>
    [Serializable]
    public enum DbValue
    {
        /// <summary>
        /// 値が無効であることを表します。
        /// </summary>
        Ineffective = 0,

        /// <summary>
        /// データベースの既定値を表します。
        /// </summary>
        DbDefault = 1,

        /// <summary>
        /// データベースの NULL を表します。
        /// </summary>
        DbNull = 2,
    }
}
