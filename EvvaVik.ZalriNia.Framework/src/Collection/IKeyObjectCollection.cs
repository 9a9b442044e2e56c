namespace EvvaVik.ZalriNia.Framework.Collection
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// キーで要素を参照できるコレクションを表すインターフェースです。
    /// </summary>
    /// <typeparam name="TKey">キーの型。</typeparam>
    /// <typeparam name="TValue">要素の型。</typeparam>
    public interface IKeyObjectCollection<TKey, TValue> : IList<TValue>, ICollection
    {
        /// <summary>
        /// キーのコレクションを取得します。
        /// </summary>
        ICollection<TKey> Keys { get; }

        /// <summary>
        /// 要素の数を取得します。
        /// </summary>
        new int Count { get; }

        /// <summary>
        /// 指定したキーの要素を取得または設定します。
        /// </summary>
        /// <param name="key">キー。</param>
        /// <returns>要素。</returns>
        TValue this[TKey key] { get; set; }

        /// <summary>
        /// 指定したキーの要素が含まれているかどうかを判定します。
        /// </summary>
        /// <param name="key">キー。</param>
        /// <returns>含まれている場合は true。</returns>
        bool ContainsKey(TKey key);

        /// <summary>
        /// 指定したキーの要素を取得します。
        /// </summary>
        /// <param name="key">キー。</param>
        /// <param name="item">取得した要素。</param>
        /// <returns>取得できた場合は true。</returns>
        bool TryGetValue(TKey key, out TValue item);
    }
}
