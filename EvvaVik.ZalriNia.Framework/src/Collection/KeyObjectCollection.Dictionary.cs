using System;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Collection
{
    /// <summary>
    /// 键对象集合的字典视图。
    /// </summary>
    public partial class KeyObjectCollection<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// 确认键与项解析出的键一致。
        /// </summary>
        /// <param name="key">键。</param>
        /// <param name="value">项。</param>
        /// <exception cref="ArgumentException"><paramref name="key" /> 与 <paramref name="value" /> 的键不一致。</exception>
        private void VerifyKeyValue(TKey key, TValue value)
        {
            if (!EqualityComparer<TKey>.Default.Equals(key, GetItemKey(value)))
            { throw new ArgumentException(Resources.Argument_NotMatchKeyAndElementKey, "value"); }
        }
    }
}
