/*
 * Wraps Collection<T> so that each public read takes the reader lock and each change takes the
 * writer lock of a lock owned by the instance. The base calls go through Collection<T>'s protected
 * virtual *Item methods, so overrides of those run while the writer lock is held. The public
 * members hide the base ones with new rather than override them, so a call made through a
 * Collection<T> reference reaches the base member without any lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Threading;

namespace EvvaVik.ZalriNia.Framework.Collection
{
    /// <summary>
    /// 以读写锁保护的集合。公共方法获取锁；受保护的 *Item 方法不获取锁，派生类可在持有写锁时调用它们。
    /// </summary>
    /// <typeparam name="T">项类型。</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    public class ReaderWriterLockCollection<T> : Collection<T>, IList<T>
    {
        private readonly IReaderWriterLock readerWriterLock;

        /// <summary>
        /// 初始化 ReaderWriterLockCollection(T) 类的新实例。
        /// </summary>
        public ReaderWriterLockCollection()
        {
            // The lock is named after the runtime type, so an instance of a derived class carries
            // the derived type's name.
            readerWriterLock = ThreadingUtility.CreateReaderWriterLock(GetType().FullName);
        }

        /// <summary>
        /// 获取保护此集合的读写锁。
        /// </summary>
        protected IReaderWriterLock ReaderWriterLock
        { get { return readerWriterLock; } }

        /// <summary>
        /// 获取项的数目。
        /// </summary>
        public new int Count
        {
            get { using (readerWriterLock.AcquireReaderLock()) { return base.Count; } }
        }

        /// <summary>
        /// 获取或设置指定索引处的项。
        /// </summary>
        /// <param name="index">索引。</param>
        public new T this[int index]
        {
            get { using (readerWriterLock.AcquireReaderLock()) { return base[index]; } }
            // Replacing an item needs the writer lock, the same as adding or removing.
            set { using (readerWriterLock.AcquireWriterLock()) { base[index] = value; } }
        }

        /// <summary>
        /// 添加项。
        /// </summary>
        public new void Add(T item)
        {
            using (readerWriterLock.AcquireWriterLock()) { base.Add(item); }
        }

        /// <summary>
        /// 在指定位置插入项。
        /// </summary>
        public new void Insert(int index, T item)
        {
            using (readerWriterLock.AcquireWriterLock()) { base.Insert(index, item); }
        }

        /// <summary>
        /// 移除项。
        /// </summary>
        public new bool Remove(T item)
        {
            using (readerWriterLock.AcquireWriterLock()) { return base.Remove(item); }
        }

        /// <summary>
        /// 移除指定位置的项。
        /// </summary>
        public new void RemoveAt(int index)
        {
            using (readerWriterLock.AcquireWriterLock()) { base.RemoveAt(index); }
        }

        /// <summary>
        /// 移除所有项。
        /// </summary>
        public new void Clear()
        {
            using (readerWriterLock.AcquireWriterLock()) { base.Clear(); }
        }

        /// <summary>
        /// 返回第一个满足条件的项；若没有则返回默认值。
        /// </summary>
        /// <param name="match">条件。</param>
        public T Find(Predicate<T> match)
        {
            // A null predicate throws before any lock is taken.
            if (match == null) { throw new ArgumentNullException("match"); }
            using (readerWriterLock.AcquireReaderLock())
            {
                // Items is the inner list, read directly while the reader lock is held, so match
                // also runs under that lock.
                foreach (T item in Items)
                { if (match(item)) { return item; } }
            }
            // No match gives default(T), which cannot be told apart from a stored item equal to
            // default(T).
            return default(T);
        }

        /// <summary>
        /// 返回循环访问当前项快照的枚举器。
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            // The items are copied under the reader lock, and the lock is released on return, so
            // the caller enumerates a snapshot that later changes do not affect.
            using (readerWriterLock.AcquireReaderLock()) { return new List<T>(Items).GetEnumerator(); }
        }
    }
}
