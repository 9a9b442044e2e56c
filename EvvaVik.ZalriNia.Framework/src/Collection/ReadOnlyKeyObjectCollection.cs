using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Collection
{
    /// <summary>
    /// 键对象集合的只读包装。
    /// </summary>
    /// <typeparam name="TKey">键类型。</typeparam>
    /// <typeparam name="TValue">值类型。</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    public class ReadOnlyKeyObjectCollection<TKey, TValue> : IEnumerable<TValue>
    {
        private readonly IKeyObjectCollection<TKey, TValue> items;

        /// <summary>
        /// 初始化包装指定集合的只读集合。
        /// </summary>
        /// <param name="collection">要包装的键对象集合。</param>
        public ReadOnlyKeyObjectCollection(IKeyObjectCollection<TKey, TValue> collection)
        {
            if (collection == null) { throw new ArgumentNullException("collection"); }
            items = collection;
        }

        /// <summary>
        /// 获取被包装的集合。
        /// </summary>
        protected IKeyObjectCollection<TKey, TValue> Items
        { get { return items; } }

        /// <summary>
        /// 获取项的数目。
        /// </summary>
        public int Count
        { get { return items.Count; } }

        /// <summary>
        /// 获取键的集合。
        /// </summary>
        public ICollection<TKey> Keys
        { get { return items.Keys; } }

        /// <summary>
        /// 获取指定索引处的项。
        /// </summary>
        /// <param name="index">索引。</param>
        public TValue this[int index]
        { get { return items[index]; } }

        /// <summary>
        /// 获取与指定的键相关联的项。
        /// </summary>
        /// <param name="key">键。</param>
        /// <exception cref="KeyNotFoundException">指定的键不存在于集合中。</exception>
        public TValue this[TKey key]
        { get { return items[key]; } }

        /// <summary>
        /// 确定是否包含指定的键。
        /// </summary>
        /// <param name="key">键。</param>
        public bool ContainsKey(TKey key)
        { return items.ContainsKey(key); }

        /// <summary>
        /// 获取与指定的键关联的项。
        /// </summary>
        /// <param name="key">键。</param>
        /// <param name="item">找到的项；否则为默认值。</param>
        public bool TryGetValue(TKey key, out TValue item)
        { return items.TryGetValue(key, out item); }

        /// <summary>
        /// 返回循环访问集合的枚举器。
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }
    }
}
