using System.Collections.Generic;

namespace EvvaVik.ZalriNia.Framework.Collection
{
    /// <summary>
    /// 只读字典。
    /// </summary>
    /// <typeparam name="TKey">键类型。</typeparam>
    /// <typeparam name="TValue">值类型。</typeparam>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// 初始化包装指定字典的只读字典。
        /// </summary>
        /// <param name="dictionary">要包装的字典。</param>
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
    }
}
