/*
 * Keeps items in positional order in a list and indexes them by a key that a resolver delegate
 * computes from each item, so the list serves index access and enumeration while the dictionary
 * serves keyed lookup. The dictionary maps each key to its item's list position, and the mutating
 * members keep the two stores in step. Insert shifts stored positions up through IncrementIndex,
 * the removals shift them down through DecrementIndex, and the index setter swaps keys when an
 * item with a new key replaces an old one. Null items and keys are rejected and keys stay unique.
 * Item-based lookups such as Contains, IndexOf and Remove(TValue) also require the stored item to
 * be the same instance. Keyed enumeration wraps the list enumerator and calls GetItemKey again for
 * each element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Collection
{
    /// <summary>
    /// 键对象集合。
    /// </summary>
    /// <typeparam name="TKey">键类型。</typeparam>
    /// <typeparam name="TValue">值类型。</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    public partial class KeyObjectCollection<TKey, TValue> : IKeyObjectCollection<TKey, TValue>
    {
        #region 字段和构造函数

        /// <summary>
        /// Returned by ICollection.SyncRoot for callers that synchronize on the collection
        /// themselves.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Computes an item's key. It is null only after the protected constructor, in which case
        /// the base GetItemKey throws InvalidOperationException.
        /// </summary>
        private readonly Resolver<TValue, TKey> resolver;
        /// <summary>
        /// Maps each key to its item's position in list: for every stored item,
        /// dictionary[GetItemKey(list[i])] is i.
        /// </summary>
        private readonly IDictionary<TKey, int> dictionary;
        /// <summary>
        /// Holds the items in positional order; Count, CopyTo and the plain enumerator read from
        /// it.
        /// </summary>
        private readonly IList<TValue> list;

        /// <summary>
        /// 使用指定的键对象解析器初始化 KeyObjectCollection(TKey, TValue) 类的新实例。
        /// </summary>
        /// <param name="resolver">键对象解析器。</param>
        public KeyObjectCollection(Resolver<TValue, TKey> resolver) : this()
        {
            // The chained protected constructor has already created the empty dictionary and list,
            // so only the resolver remains to be set.
            if (resolver == null) { throw new ArgumentNullException("resolver"); }
            this.resolver = resolver;
        }

        /// <summary>
        /// 使用指定的键对象解析器和初始容量初始化 KeyObjectCollection(TKey, TValue) 类的新实例。
        /// </summary>
        /// <param name="resolver">键对象解析器。</param>
        /// <param name="capacity">KeyObjectCollection(TKey, TValue) 可包含的元素数。</param>
        public KeyObjectCollection(Resolver<TValue, TKey> resolver, int capacity)
        {
            if (resolver == null) { throw new ArgumentNullException("resolver"); }
            this.resolver = resolver;
            // Both stores are presized with the same capacity, and a negative capacity makes their
            // constructors throw.
            dictionary = new Dictionary<TKey, int>(capacity);
            list = new List<TValue>(capacity);
        }

        /// <summary>
        /// 使用指定的键对象解析器和集合初始化 KeyObjectCollection(TKey, TValue) 类的新实例。
        /// </summary>
        /// <param name="resolver">键对象解析器。</param>
        /// <param name="collection">集合。</param>
        public KeyObjectCollection(Resolver<TValue, TKey> resolver, IEnumerable<TValue> collection) : this(resolver)
        {
            if (collection == null) { throw new ArgumentNullException("collection"); }
            // Each item goes through Add, so a null item or a repeated key makes construction
            // throw.
            foreach (var item in collection) { Add(item); }
        }

        /// <summary>
        /// 使用默认的键对象解析器初始化 KeyObjectCollection(TKey, TValue) 类的新实例。
        /// </summary>
        protected KeyObjectCollection()
        {
            // The resolver stays null here, so a derived class using this constructor has to
            // override GetItemKey.
            dictionary = new Dictionary<TKey, int>();
            list = new List<TValue>();
        }

        #endregion

        #region 属性和索引

        /// <summary>
        /// 获取 KeyObjectCollection(TKey, TValue) 中包含的键与值对的数目。
        /// </summary>
        public int Count
        { get { return list.Count; } }

        /// <summary>
        /// 获取包含 KeyObjectCollection(TKey, TValue) 中的键的集合。
        /// </summary>
        public ICollection<TKey> Keys
        { get { return dictionary.Keys; } }

        /// <summary>
        /// A read-only wrapper around this collection in list order. It is a view, not a copy, so
        /// it reflects later changes.
        /// </summary>
        [SuppressMessage("Microsoft.Design",
            "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        ICollection<TValue> IDictionary<TKey, TValue>.Values
        { get { return new ReadOnlyCollection<TValue>(this); } }

        [SuppressMessage("Microsoft.Design",
            "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }
        
        [SuppressMessage("Microsoft.Design",
            "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        bool ICollection<TValue>.IsReadOnly { get { return false; } }
        
        /// <summary>
        /// Reported as not synchronized, so thread safety is up to the caller, for example by
        /// locking SyncRoot.
        /// </summary>
        [SuppressMessage("Microsoft.Design",
            "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        bool ICollection.IsSynchronized { get { return false; } }
        
        [SuppressMessage("Microsoft.Design",
            "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        object ICollection.SyncRoot { get { return syncRoot; } }
        
        /// <summary>
        /// 获取或设置与指定的索引相关联的值。
        /// </summary>
        /// <param name="index">索引。</param>
        /// <returns>与指定的索引相关联的值。如果指定的索引不在键值对中，get 操作会引发 System.ArgumentOutOfRangeException 异常， set 则在该索引处添加新键/值对。</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index" /> 超出范围。</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> 为 null。</exception>
        /// <exception cref="ArgumentException"><paramref name="value" /> 已经存在于 Dictionary&lt;TKey, TValue&gt; 中且与索引关联的值不同。</exception>
        public TValue this[int index]
        {
            get
            {
                // Valid indexes run from 0 to Count - 1.
                if (index < 0 || index >= list.Count)
                { throw new ArgumentOutOfRangeException("index", index, Resources.ArgumentOutOfRange_NeedNonNegNum); }
                return list[index];
            }
            set
            {
                if (index < 0 || index >= list.Count)
                { throw new ArgumentOutOfRangeException("index", index, Resources.ArgumentOutOfRange_NeedNonNegNum); }
                // The replacement's resolved key decides which of the two cases below applies.
                if (ReferenceEquals(value, null)) { throw new ArgumentNullException("value"); }
                var key = GetItemKey(value);
                int oldIndex;
                // If the key is already present, it must belong to this same slot. This allows
                // replacing an item with another of the same key, while a key held at a different
                // position throws and keys stay unique.
                if (dictionary.TryGetValue(key, out oldIndex))
                {
                    if (index != oldIndex)
                    { throw new ArgumentException(Utility.Format(Resources.Argument_AddingDuplicate, key), "value"); }
                    list[index] = value;
                }
                else
                {
                    // For a new key, the old item's key is resolved again and removed, then the
                    // new key takes over this index. Example: with A at 0 and B at 1, setting
                    // index 1 to C keeps A at 0 and maps C to 1 in place of B.
                    var oldValue = list[index];
                    list[index] = value;
                    dictionary.Remove(GetItemKey(oldValue));
                    dictionary.Add(key, index);
                }
            }
        }

        /// <summary>
        /// 获取或设置与指定的键相关联的值。
        /// </summary>
        /// <param name="key">要获取或设置其值的键。</param>
        /// <returns>与指定的键相关联的值。如果指定的键未找到，get 操作会引发 System.Collections.Generic.KeyNotFoundException，set 操作则创建一个带有指定键的新元素。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key" /> 为 null。</exception>
        /// <exception cref="KeyNotFoundException">指定的键不存在于集合中。</exception>
        public TValue this[TKey key]
        {
            get
            {
                if (ReferenceEquals(key, null)) { throw new ArgumentNullException("key"); }
                int index;
                // The key gives the position and the list supplies the item.
                if (!dictionary.TryGetValue(key, out index)) { throw new KeyNotFoundException(); }
                return list[index];
            }
            set
            {
                if (ReferenceEquals(key, null)) { throw new ArgumentNullException("key"); }
                if (ReferenceEquals(value, null)) { throw new ArgumentNullException("value"); }
                // VerifyKeyValue runs before either store is changed.
                VerifyKeyValue(key, value);
                int index;
                // An existing key replaces the item at its current position. A new key appends the
                // item and maps the key to the last index, which is Count - 1 after the append.
                if (dictionary.TryGetValue(key, out index)) { list[index] = value; }
                else
                {
                    list.Add(value);
                    dictionary.Add(key, list.Count - 1);
                }
            }
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 从指定的项解析键。
        /// </summary>
        /// <param name="item">项。</param>
        /// <returns>项的键。</returns>
        public virtual TKey GetItemKey(TValue item)
        {
            // Every item-based member relies on this method; derived classes can override it to
            // supply keys without a resolver.
            if (resolver == null)
            { throw new InvalidOperationException(); }
            return resolver.Invoke(item);
        }

        /// <summary>
        /// 将项添加到 KeyObjectCollection(TKey, TValue)。
        /// </summary>
        /// <param name="item">要添加到 KeyObjectCollection(TKey, TValue) 中的项。值可以为 null。</param>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> 为 null。</exception>
        /// <exception cref="ArgumentException">主体 KeyObjectCollection(TKey, TValue) 已包含与要添加的键等效的键。（通过使用默认的相等比较器来进行键比较。）</exception>
        /// <exception cref="InvalidOperationException">解析器没有提供键。</exception>
        public void Add(TValue item)
        {
            if (ReferenceEquals(item, null)) { throw new ArgumentNullException("item"); }
            var key = GetItemKey(item);
            // The duplicate check comes before any change, so a rejected item leaves both stores
            // untouched.
            if (dictionary.ContainsKey(key))
            { throw new ArgumentException(Utility.Format(Resources.Argument_AddingDuplicate, key), "item"); }
            list.Add(item);
            // After the append, the new item sits at Count - 1.
            dictionary.Add(key, list.Count - 1);
        }

        /// <summary>
        /// 将某项插入到 KeyObjectCollection(TKey, TValue) 的指定位置。
        /// </summary>
        /// <param name="index">应插入 <paramref name="item" /> 的位置。</param>
        /// <param name="item">要插入的值。</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index" /> 大于 KeyObjectCollection(TKey, TValue) 的大小。</exception>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> 为 null。</exception>
        /// <exception cref="ArgumentException">主体 KeyObjectCollection(TKey, TValue) 已包含与要添加的键等效的键。（通过使用默认的相等比较器来进行键比较。）</exception>
        /// <exception cref="InvalidOperationException">解析器没有提供键。</exception>
        public void Insert(int index, TValue item)
        {
            // index may equal Count, which appends at the end.
            if (index < 0 || index > list.Count)
            { throw new ArgumentOutOfRangeException("index", index, Resources.ArgumentOutOfRange_NeedNonNegNum); }
            if (ReferenceEquals(item, null)) { throw new ArgumentNullException("item"); }
            var key = GetItemKey(item);
            if (dictionary.ContainsKey(key))
            { throw new ArgumentException(Utility.Format(Resources.Argument_AddingDuplicate, key), "item"); }
            list.Insert(index, item);
            // Positions at or after index move up by one before the new key is added, so the new
            // entry is not shifted itself. Example: with A→0, B→1, C→2, inserting X at 1 gives B→2
            // and C→3, then X→1. When appending, index equals the old count and nothing shifts.
            if (index < dictionary.Count) { IncrementIndex(index); }
            dictionary.Add(key, index);
        }

        /// <summary>
        /// 移除 KeyObjectCollection(TKey, TValue) 中盛有指定键的项。
        /// </summary>
        /// <param name="item">要移除的项。</param>
        /// <returns>如果该项成功被移除，则为 true；否则为 false。如果在 KeyObjectCollection(TKey, TValue) 中没有找到 <paramref name="item" />，该方法也会返回 false。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> 为 null。</exception>
        /// <exception cref="InvalidOperationException">解析器没有提供键。</exception>
        public bool Remove(TValue item)
        {
            if (ReferenceEquals(item, null)) { throw new ArgumentNullException("item"); }
            var key = GetItemKey(item);
            int index;
            if (!dictionary.TryGetValue(key, out index)) { return false; }
            // A matching key is not enough: the stored item must be the same instance, so a
            // different object with the same key is left in place and false is returned.
            if (!ReferenceEquals(list[index], item)) { return false; }
            // Removing from the list moves later items down one place, so DecrementIndex renumbers
            // their stored positions. Example: with A→0, B→1, C→2, D→3, removing B leaves C→1 and
            // D→2.
            list.RemoveAt(index);
            dictionary.Remove(key);
            DecrementIndex(index);
            return true;
        }

        /// <summary>
        /// 移除 KeyObjectCollection(TKey, TValue) 中指定的索引处的项。
        /// </summary>
        /// <param name="index">要移除的项的索引。</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index" /> 不是 KeyObjectCollection(TKey, TValue) 中的有效索引。</exception>
        /// <exception cref="InvalidOperationException">解析器没有提供键。</exception>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= list.Count)
            { throw new ArgumentOutOfRangeException("index", index, Resources.ArgumentOutOfRange_NeedNonNegNum); }
            // The key must be resolved while the item is still in the list.
            var key = GetItemKey(list[index]);
            list.RemoveAt(index);
            dictionary.Remove(key);
            DecrementIndex(index);
        }

        /// <summary>
        /// 从 Dictionary&lt;TKey, TValue&gt; 中移除盛有指定键的值。
        /// </summary>
        /// <param name="key">要移除的项的键。</param>
        /// <returns>如果项是成功要移除的，则为 true；否则为 false。如果 KeyObjectCollection(TKey, TValue) 中没有找到 key，则该方法也会返回 false。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key" /> 为 null。</exception>
        public bool RemoveAt(TKey key)
        {
            if (ReferenceEquals(key, null)) { throw new ArgumentNullException("key"); }
            int index;
            // Unlike Remove(TValue), removal by key needs no identity check.
            if (!dictionary.TryGetValue(key, out index)) { return false; }
            list.RemoveAt(index);
            dictionary.Remove(key);
            DecrementIndex(index);
            return true;
        }

        /// <summary>
        /// 从 KeyObjectCollection(TKey, TValue) 中移除所有项。
        /// </summary>
        public void Clear()
        {
            // Both stores are emptied together so that no key is left pointing at a missing
            // position.
            dictionary.Clear();
            list.Clear();
        }

        /// <summary>
        /// 搜索指定的项，并返回其在 KeyObjectCollection(TKey, TValue) 中从零开始的索引。
        /// </summary>
        /// <param name="item">要在 KeyObjectCollection(TKey, TValue) 查找的项。</param>
        /// <returns>如果在 KeyObjectCollection(TKey, TValue) 中找到项，则为该项的索引；否则为 -1。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> 为 null。</exception>
        /// <exception cref="InvalidOperationException">解析器没有提供键。</exception>
        public int IndexOf(TValue item)
        {
            if (ReferenceEquals(item, null)) { throw new ArgumentNullException("item"); }
            int index;
            // Finds the position by key and confirms it holds this exact instance; otherwise the
            // result is -1.
            return
                dictionary.TryGetValue(GetItemKey(item), out index) &&
                ReferenceEquals(list[index], item) ?
                    index : -1;
        }

        /// <summary>
        /// 确定 KeyObjectCollection(TKey, TValue) 是否包含指定的项。
        /// </summary>
        /// <param name="item">要在 KeyObjectCollection(TKey, TValue) 查找的项。值可以为 null。</param>
        /// <returns>如果在 KeyObjectCollection(TKey, TValue) 中找到项，则为 true；否则为 false。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item" /> 为 null。</exception>
        /// <exception cref="InvalidOperationException">解析器没有提供键。</exception>
        public bool Contains(TValue item)
        {
            if (ReferenceEquals(item, null)) { throw new ArgumentNullException("item"); }
            int index;
            // Applies the same key-plus-identity rule as IndexOf.
            return
                dictionary.TryGetValue(GetItemKey(item), out index) &&
                ReferenceEquals(list[index], item);
        }

        /// <summary>
        /// 确定 KeyObjectCollection(TKey, TValue) 是否包含指定的键。
        /// </summary>
        /// <param name="key">要在 KeyObjectCollection(TKey, TValue) 中定位的键。</param>
        /// <returns>如果 KeyObjectCollection(TKey, TValue) 包含具有指定的键的元素，则为 true；否则为 false。</returns>
        public bool ContainsKey(TKey key)
        {
            // A null key throws rather than returning false.
            if (ReferenceEquals(key, null)) { throw new ArgumentNullException("key"); }
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// 获取与指定的键关联的值。
        /// </summary>
        /// <param name="key">要获取其值的键。</param>
        /// <param name="item">当此方法返回值时，如果找到指定的键，则返回与该键相关联的值；否则，返回值类型的默认值。此参数未经初始化即被传递。</param>
        /// <returns>如果 KeyObjectCollection(TKey, TValue) 包含具有指定的键的元素，则为 true；否则为 false。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key" /> 为 null。</exception>
        public bool TryGetValue(TKey key, out TValue item)
        {
            if (ReferenceEquals(key, null)) { throw new ArgumentNullException("key"); }
            int index;
            if (!dictionary.TryGetValue(key, out index))
            {
                // On a miss, the out value is default(TValue).
                item = default(TValue);
                return false;
            }
            item = list[index];
            return true;
        }

        /// <summary>
        /// 将一个数组的元素复制到 KeyObjectCollection(TKey, TValue) 中的指定索引位置开始。
        /// </summary>
        /// <param name="array">一维数组，作为从 KeyObjectCollection(TKey, TValue) 复制的元素的目标位置。 数组必须具有从零开始的索引编制。</param>
        /// <param name="arrayIndex">array 中从零开始的索引，从这里开始复制。</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex" /> 小于 0 或大于 <paramref name="array" /> 的长度。</exception>
        public void CopyTo(TValue[] array, int arrayIndex)
        { list.CopyTo(array, arrayIndex); }

        /// <summary>
        /// 返回循环访问 KeyObjectCollection(TKey, TValue) 的枚举器。
        /// </summary>
        /// <returns>KeyObjectCollection(TKey, TValue) 的枚举数。</returns>
        public IEnumerator<TValue> GetEnumerator()
        { return list.GetEnumerator(); }

        #endregion

        #region IDictionary 成员

        /// <summary>
        /// The stored key is whatever GetItemKey resolves from value. The key argument only reaches
        /// VerifyKeyValue, and Add then repeats the null and duplicate checks.
        /// </summary>
        void IDictionary<TKey, TValue>.Add(TKey key, TValue value)
        {
            if (ReferenceEquals(key, null)) { throw new ArgumentNullException("key"); }
            if (ReferenceEquals(value, null)) { throw new ArgumentNullException("value"); }
            VerifyKeyValue(key, value);
            Add(value);
        }

        /// <summary>
        /// Removal by key maps directly to RemoveAt(TKey).
        /// </summary>
        bool IDictionary<TKey, TValue>.Remove(TKey key)
        { return RemoveAt(key); }

        #endregion

        #region ICollection<KeyValuePair<TKey, TValue>> 成员

        /// <summary>
        /// Both null checks name item because the pair is the single argument. The value is then
        /// added under its resolved key.
        /// </summary>
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            if (ReferenceEquals(item.Key, null)) { throw new ArgumentNullException("item"); }
            if (ReferenceEquals(item.Value, null)) { throw new ArgumentNullException("item"); }
            VerifyKeyValue(item.Key, item.Value);
            Add(item.Value);
        }

        /// <summary>
        /// After VerifyKeyValue, removal goes by key only; the pair's value is not compared with
        /// the stored instance.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            if (ReferenceEquals(item.Key, null)) { throw new ArgumentNullException("item"); }
            if (ReferenceEquals(item.Value, null)) { throw new ArgumentNullException("item"); }
            VerifyKeyValue(item.Key, item.Value);
            return RemoveAt(item.Key);
        }

        /// <summary>
        /// After VerifyKeyValue, membership is decided by the key alone, without comparing the
        /// stored item.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            if (ReferenceEquals(item.Key, null)) { throw new ArgumentNullException("item"); }
            if (ReferenceEquals(item.Value, null)) { throw new ArgumentNullException("item"); }
            VerifyKeyValue(item.Key, item.Value);
            return ContainsKey(item.Key);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (array == null) { throw new ArgumentNullException("array"); }
            // There must be room for all Count pairs from arrayIndex onward. Example: 3 items into
            // an array of length 4 allow arrayIndex 0 or 1 only.
            if (arrayIndex < 0 || arrayIndex + list.Count > array.Length)
            { throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, Resources.ArgumentOutOfRange_NeedNonNegNum); }
            // Pairs follow the dictionary's enumeration order, which need not match list order.
            // Each value is read from the list through its stored position.
            foreach (var item in dictionary)
            { array[arrayIndex++] = new KeyValuePair<TKey, TValue>(item.Key, list[item.Value]); }
        }

        #endregion

        #region ICollection 成员

        /// <summary>
        /// The untyped array is cast to TValue[], so an array that is not a TValue[] throws
        /// InvalidCastException before List.CopyTo runs.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        { CopyTo((TValue[]) array, index); }

        #endregion

        #region IEnumerator<KeyValuePair<TKey, TValue>> 成员

        // ReSharper disable PossibleInterfaceMemberAmbiguity
        IEnumerator<KeyValuePair<TKey, TValue>>
            IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            // Pairs are produced lazily in list order, with each key resolved per element. This
            // differs from the pair CopyTo, which walks the dictionary.
            return new KeyValuePairEnumerator(this, list.GetEnumerator());
        }
        // ReSharper restore PossibleInterfaceMemberAmbiguity

        #endregion

        #region IEnumerator 成员

        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }

        #endregion

        #region 对象初始化

        /// <summary>
        /// Turns the item enumerator into pairs and dictionary entries. It caches no keys, so each
        /// read of Current calls GetItemKey on the current item. Returned through an interface, the
        /// struct is boxed, and all calls go to that one boxed copy.
        /// </summary>
        private struct KeyValuePairEnumerator : IEnumerator<KeyValuePair<TKey, TValue>>, IDictionaryEnumerator
        {
            private readonly KeyObjectCollection<TKey, TValue> keyObject;
            private readonly IEnumerator<TValue> enumerator;
            internal KeyValuePairEnumerator(KeyObjectCollection<TKey, TValue> keyObject, IEnumerator<TValue> enumerator)
            {
                this.keyObject = keyObject;
                this.enumerator = enumerator;
            }

            #region IEnumerator<KeyValuePair<TKey, TValue>> 成员

            /// <summary>
            /// Key and value both come from enumerator.Current, so the underlying enumerator's rule
            /// of calling MoveNext before Current applies.
            /// </summary>
            public KeyValuePair<TKey, TValue> Current
            { get { return new KeyValuePair<TKey, TValue>(keyObject.GetItemKey(enumerator.Current), enumerator.Current); } }

            #endregion

            #region IDictionaryEnumerator 成员

            /// <summary>
            /// Built from Current in the same way as the Key and Value properties below.
            /// </summary>
            DictionaryEntry IDictionaryEnumerator.Entry
            { get { var current = Current; return new DictionaryEntry(current.Key, Current.Value); } }

            object IDictionaryEnumerator.Key { get { return Current.Key; } }

            object IDictionaryEnumerator.Value { get { return Current.Value; } }

            #endregion

            #region IEnumerator 成员

            object IEnumerator.Current { get { return Current; } }

            /// <summary>
            /// Advancing is passed straight to the list enumerator, so changing the collection
            /// during enumeration makes this call throw InvalidOperationException.
            /// </summary>
            public bool MoveNext()
            { return enumerator.MoveNext(); }

            /// <summary>
            /// Reset is passed to the list enumerator unchanged.
            /// </summary>
            public void Reset()
            { enumerator.Reset(); }

            #endregion

            #region IDisposable 成员

            /// <summary>
            /// Disposal goes to the wrapped enumerator.
            /// </summary>
            public void Dispose()
            { enumerator.Dispose(); }

            #endregion
        }

        /// <summary>
        /// Iterates a snapshot of the pairs, because assigning through the dictionary indexer while
        /// enumerating it would make the enumerator throw. Every position at or above index grows
        /// by one, in time linear in Count.
        /// </summary>
        private void IncrementIndex(int index)
        {
            foreach (var item in new List<KeyValuePair<TKey, int>>(dictionary))
            { if (item.Value >= index) { dictionary[item.Key] = item.Value + 1; } }
        }

        /// <summary>
        /// Uses the same snapshot approach. Only positions strictly above the removed index move
        /// down, because the removed key is already gone from the dictionary.
        /// </summary>
        private void DecrementIndex(int index)
        {
            foreach (var item in new List<KeyValuePair<TKey, int>>(dictionary))
            { if (item.Value > index) { dictionary[item.Key] = item.Value - 1; } }
        }

        #endregion
    }
}
