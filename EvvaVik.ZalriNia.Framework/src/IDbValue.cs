namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// データベースに設定する値を表すインターフェースです。
    /// </summary>
    public interface IDbValue
    {
        /// <summary>
        /// 値が有効かどうかを取得します。
        /// </summary>
        bool IsEffective { get; }

        /// <summary>
        /// 値がデータベースの既定値かどうかを取得します。
        /// </summary>
        bool IsDbDefault { get; }

        /// <summary>
        /// 値がデータベースの NULL かどうかを取得します。
        /// </summary>
        bool IsDbNull { get; }

        /// <summary>
        /// 値を保持しているかどうかを取得します。
        /// </summary>
        bool HasValue { get; }

        /// <summary>
        /// 値を取得します。
        /// </summary>
        object Value { get; }
    }
}
