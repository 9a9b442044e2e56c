using System;
using System.Collections.Generic;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Threading;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>
    /// A thread-safe cache that creates each value on first request through a
    /// <see cref="Resolver{TSource,TResult}"/> and hands out the same value afterwards.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The cached value type.</typeparam>
    public class ObjectCacheManager<TKey, TValue> {
        private readonly Resolver<TKey, TValue> objectCreateHandler;
        private readonly IReaderWriterLock syncRoot;
        private readonly IDictionary<TKey, TValue> cache = new Dictionary<TKey, TValue>();

        public ObjectCacheManager(Resolver<TKey, TValue> objectCreateHandler)
            : this(null, objectCreateHandler) {
        }

        public ObjectCacheManager(string name, Resolver<TKey, TValue> objectCreateHandler)
            : this(name, objectCreateHandler, Timeout.Infinite, Timeout.Infinite) {
        }

        public ObjectCacheManager(string name, Resolver<TKey, TValue> objectCreateHandler, int readLockTimeout, int writeLockTimeout) {
            if (objectCreateHandler == null) {
                throw new ArgumentNullException("objectCreateHandler");
            }

            this.objectCreateHandler = objectCreateHandler;
            this.syncRoot = ThreadingUtility.CreateReaderWriterLock(name ?? GetType().FullName, readLockTimeout, writeLockTimeout, false);
        }

        /// <summary>
        /// Gets the lock that guards <see cref="Cache"/>.
        /// </summary>
        protected IReaderWriterLock SyncRoot {
            get { return this.syncRoot; }
        }

        /// <summary>
        /// Gets the cached values; read it under the reader lock and change it under the writer lock.
        /// </summary>
        protected IDictionary<TKey, TValue> Cache {
            get { return this.cache; }
        }

        /// <summary>
        /// Returns the value cached for <paramref name="key"/>, creating it on the first request.
        /// </summary>
        public TValue Get(TKey key) {
            TValue value;
            using (this.SyncRoot.AcquireReaderLock()) {
                if (this.Cache.TryGetValue(key, out value)) {
                    return value;
                }
            }

            // The value is created outside any lock, so a creator may itself read this cache (a
            // bean type that holds another bean type). When two threads create the same key, the
            // first value stored wins and both callers get it.
            value = this.Create(key);
            using (this.SyncRoot.AcquireWriterLock()) {
                TValue stored;
                if (this.Cache.TryGetValue(key, out stored)) {
                    return stored;
                }

                this.Cache.Add(key, value);
            }

            return value;
        }

        /// <summary>
        /// Creates the value for <paramref name="key"/> through the resolver given to the constructor.
        /// </summary>
        protected virtual TValue Create(TKey key) {
            return this.objectCreateHandler(key);
        }
    }
}
