using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// 期待値の比較に使用する特別な値を定義します。
    /// </summary>
    public sealed class JsonExpectedData
    {
        /// <summary>
        /// 任意の値を期待值として示します。
        /// </summary>
        public static readonly object Any = new NamedObject("Any");

        /// <summary>
        /// null であることを期待值として示します。
        /// </summary>
        public static readonly object Null = new NamedObject("Null");

        /// <summary>
        /// null でないことを期待值として示します。
        /// </summary>
        public static readonly object NotNull = new NamedObject("NotNull");

        /// <summary>
        /// <see cref="string.Empty"/> であることを期待值として示します。
        /// </summary>
        public static readonly object Empty = new NamedObject("Empty");

        /// <summary>
        /// <see cref="string.Empty"/> でないことを期待值として示します。
        /// </summary>
        public static readonly object NotEmpty = new NamedObject("NotEmpty");

        /// <summary>
        /// 0 でないことを期待值として示します。
        /// </summary>
        public static readonly object NotZero = new NamedObject("NotZero");
    }
}
