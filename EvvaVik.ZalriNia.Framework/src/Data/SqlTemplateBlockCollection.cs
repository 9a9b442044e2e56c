/*
 * Keeps a read-only set of SQL template blocks plus an index from statement identity to statement
 * block, so that lookups by name and zone are dictionary hits. The collection subscribes to each
 * template block's change event. On a change it rebuilds the index under a writer lock and then
 * re-raises the event to its own subscribers. Disposal nulls both the list and the index under
 * that lock, then unsubscribes and disposes each block, so later enumeration, rebuild or map
 * access throws ObjectDisposedException. A shared Empty instance ignores subscriptions, rebuilds
 * and disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Threading;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// Represents a collection of the <see cref="T:SqlTemplateBlock"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    internal class SqlTemplateBlockCollection : INotifySqlTemplateChanged, ICollection<SqlTemplateBlock>, IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Fallback lock timeout, used when the app setting is missing, empty or not an integer.
        /// </summary>
        private const int LockTimeoutDefault = 30000;
        private const string LockTimeoutSettingName = "EvvaVik.ZalriNia.Framework.Data.SqlTemplateBlockCollection.LockTimeout";
        /// <summary>
        /// Read once during type initialization, so a change to the setting after that has no
        /// effect.
        /// </summary>
        private static readonly int LockTimeout = InitializeLockTimeout();
        /// <summary>
        /// Private identity key under which subscribers of SqlTemplateChanged are stored in
        /// eventHandlers.
        /// </summary>
        private static readonly object SqlTemplateChangedEventKey = new object();

        #endregion

        #region Fields

        /// <summary>
        /// Shared instance built through the protected constructor. Its path is null and its list
        /// is empty, and its overrides make Rebuild and Dispose no-ops, so no caller can dispose it
        /// for everyone.
        /// </summary>
        internal static readonly SqlTemplateBlockCollection Empty = new EmptySqlTemplateBlockCollection();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly String path;
        /// <summary>
        /// The same timeout is used for both timeout arguments. Only Rebuild and Dispose take this
        /// lock; readers instead copy the fields into locals.
        /// </summary>
        private readonly IReaderWriterLock syncRoot = ThreadingUtility.CreateReaderWriterLock(typeof(SqlTemplateBlockCollection).FullName, LockTimeout, LockTimeout, false);
        private readonly EventHandlerList eventHandlers = new EventHandlerList();

        /// <summary>
        /// Kept in a field so that the handler attached in the constructor can be detached in
        /// Dispose.
        /// </summary>
        private readonly EventHandler<NotifySqlTemplateChangedEventArgs> sqlTemplateChangedEventHandler;
        private IList<SqlTemplateBlock> templateBlocks;
        /// <summary>
        /// Replaced as a whole rather than edited, so a reader holding the old reference keeps a
        /// consistent map.
        /// </summary>
        private IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> statementBlockMap;

        private Boolean alreadyDisposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// The list is stored as given, not copied. When two statements share an identity, the one
        /// met later in iteration wins because the indexer overwrites; for example, two templates
        /// that both define ("Load", null) leave the second one in the map.
        /// </summary>
        internal SqlTemplateBlockCollection(String path, IList<SqlTemplateBlock> templateBlocks)
        {
            this.path = path;
            this.templateBlocks = templateBlocks;

            this.sqlTemplateChangedEventHandler = new EventHandler<NotifySqlTemplateChangedEventArgs>(this.SqlTemplateChangedEventHandler);

            this.statementBlockMap = new Dictionary<SqlStatementBlockIdentity, SqlStatementBlock>(SqlStatementBlockIdentityComparer.Default);
            foreach (SqlTemplateBlock templateBlock in templateBlocks)
            {
                templateBlock.SqlTemplateChanged += this.sqlTemplateChangedEventHandler;
                foreach (SqlStatementBlock statementBlock in templateBlock)
                    this.statementBlockMap[statementBlock.Identity] = statementBlock;
            }
        }

        /// <summary>
        /// Used by the Empty subclass. No handlers are attached and path stays null.
        /// </summary>
        protected SqlTemplateBlockCollection()
        {
            this.templateBlocks = new List<SqlTemplateBlock>();
            this.statementBlockMap = new Dictionary<SqlStatementBlockIdentity, SqlStatementBlock>(SqlStatementBlockIdentityComparer.Default);
        }

        #endregion

        #region Events

        /// <summary>
        /// Virtual so that the Empty subclass can discard subscriptions.
        /// </summary>
        public virtual event EventHandler<NotifySqlTemplateChangedEventArgs> SqlTemplateChanged
        {
            add { this.eventHandlers.AddHandler(SqlTemplateChangedEventKey, value); }
            remove { this.eventHandlers.RemoveHandler(SqlTemplateChangedEventKey, value); }
        }

        #endregion

        #region Properties

        public String Path
        {
            get { return this.path; }
        }

        /// <summary>
        /// Gets the number of elements actually contained in the <see cref="T:SqlTemplateBlockCollection"/>.
        /// </summary>
        public Int32 Count
        {
            get
            {
                // Snapshot of the field, so a concurrent Dispose that nulls it cannot cause a null
                // dereference; after disposal the count is 0.
                IList<SqlTemplateBlock> templateBlocks = this.templateBlocks;
                if (templateBlocks == null)
                    return 0;
                return templateBlocks.Count;
            }
        }

        /// <summary>
        /// Each mutating or searching ICollection member below throws NotSupportedException.
        /// </summary>
        Boolean ICollection<SqlTemplateBlock>.IsReadOnly
        {
            get { return true; }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IEnumerator<SqlTemplateBlock> GetEnumerator()
        {
            // Enumerates the underlying list directly; once the collection is disposed the field
            // is null and this throws.
            IList<SqlTemplateBlock> templateBlocks = this.templateBlocks;
            if (templateBlocks == null)
                throw new ObjectDisposedException(null);
            return templateBlocks.GetEnumerator();
        }

        /// <summary>
        /// Tries the zone-specific identity first and falls back to the zone-less one. For example,
        /// ("Get", "A") checks ("Get", "A") and then ("Get", null), while a null zone checks only
        /// ("Get", null). Returns null when nothing matches or the collection is disposed.
        /// </summary>
        public virtual SqlStatementBlock GetSqlStatementBlock(String name, String zone)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (name.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyName, "name");

            if (zone != null && zone.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyZone, "zone");

            IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> statementBlockMap = this.statementBlockMap;
            if (statementBlockMap == null)
                return null;

            SqlStatementBlockIdentity[] possibleIdentities;
            if (zone != null)
                possibleIdentities = new SqlStatementBlockIdentity[] { new SqlStatementBlockIdentity(name, zone), new SqlStatementBlockIdentity(name, null) };
            else
                possibleIdentities = new SqlStatementBlockIdentity[] { new SqlStatementBlockIdentity(name, null) };

            foreach (SqlStatementBlockIdentity possibleIdentity in possibleIdentities)
            {
                SqlStatementBlock result;
                if (statementBlockMap.TryGetValue(possibleIdentity, out result))
                    return result;
            }

            return null;
        }

        public virtual void Rebuild()
        {
            // Built before the lock is taken so that the write section only walks the blocks and
            // swaps the reference.
            IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> statementBlockMap = new Dictionary<SqlStatementBlockIdentity, SqlStatementBlock>(SqlStatementBlockIdentityComparer.Default);

            using (this.syncRoot.AcquireWriterLock())
            {
                if (this.templateBlocks == null)
                    throw new ObjectDisposedException(null);

                foreach (SqlTemplateBlock templateBlock in this.templateBlocks)
                    foreach (SqlStatementBlock statementBlock in templateBlock)
                        statementBlockMap[statementBlock.Identity] = statementBlock;

                // A single reference swap, so readers see either the old complete map or the new
                // complete one.
                this.statementBlockMap = statementBlockMap;
            }

            // Logged after the lock is released.
            Logging.Data.Debug(Logging.DataSqlTemplateBlockCollectionRebuild, Resources.Log_Data_SqlTemplateBlockCollection_Rebuild, this.path);
        }

        #region Explicit Implementations

        void ICollection<SqlTemplateBlock>.Add(SqlTemplateBlock item)
        {
            throw new NotSupportedException();
        }

        void ICollection<SqlTemplateBlock>.Clear()
        {
            throw new NotSupportedException();
        }

        Boolean ICollection<SqlTemplateBlock>.Contains(SqlTemplateBlock item)
        {
            throw new NotSupportedException();
        }

        void ICollection<SqlTemplateBlock>.CopyTo(SqlTemplateBlock[] array, Int32 arrayIndex)
        {
            throw new NotSupportedException();
        }

        Boolean ICollection<SqlTemplateBlock>.Remove(SqlTemplateBlock item)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion Explicit Implementations

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the current map reference itself rather than a copy. A later Rebuild swaps in a
        /// new map, so this result does not reflect rebuilds that happen afterwards.
        /// </summary>
        internal IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> GetSqlStatementBlockMap()
        {
            IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> result = this.statementBlockMap;
            if (result == null)
                throw new ObjectDisposedException(null);
            return result;
        }

        #endregion

        #region Protected Methods

        protected virtual void Dispose(Boolean disposing)
        {
            // The flag is set before the lock is taken, so a repeated call returns early without
            // touching the already-nulled list.
            if (!disposing || this.alreadyDisposed)
                return;

            this.alreadyDisposed = true;

            // Move all objects to local variables to keep them alive until the end of method.
            IList<SqlTemplateBlock> templateBlockList;
            using (this.syncRoot.AcquireWriterLock())
            {
                templateBlockList = this.templateBlocks;
                this.templateBlocks = null;
                this.statementBlockMap = null;

                foreach (SqlTemplateBlock templateBlock in templateBlockList)
                {
                    // Detached before each block is disposed, so a change raised during disposal
                    // does not reach Rebuild, which would throw on the nulled list.
                    templateBlock.SqlTemplateChanged -= this.sqlTemplateChangedEventHandler;
                    templateBlock.Dispose();
                }
            }

            // Subscriber storage is released after the lock, once no more events can be forwarded.
            this.eventHandlers.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// "5000" yields 5000 and "abc" yields 30000. Zero or negative numbers parse successfully
        /// and are returned unchanged.
        /// </summary>
        private static Int32 InitializeLockTimeout()
        {
            String lockTimeoutString = ConfigurationLoader.AppSettings[LockTimeoutSettingName];
            if (String.IsNullOrEmpty(lockTimeoutString))
                return LockTimeoutDefault;
            Int32 lockTimeout;
            if (!Int32.TryParse(lockTimeoutString, out lockTimeout))
                return LockTimeoutDefault;
            return lockTimeout;
        }

        /// <summary>
        /// Rebuilds first so that subscribers see the refreshed index when they are notified. The
        /// event is re-raised with this collection as sender and the original arguments.
        /// </summary>
        private void SqlTemplateChangedEventHandler(Object sender, NotifySqlTemplateChangedEventArgs e)
        {
            this.Rebuild();

            EventHandler<NotifySqlTemplateChangedEventArgs> eventHandler = this.eventHandlers[SqlTemplateChangedEventKey] as EventHandler<NotifySqlTemplateChangedEventArgs>;
            if (eventHandler != null)
                eventHandler(this, e);
        }

        #endregion

        #region EmptySqlTemplateBlockCollection Class

        /// <summary>
        /// The Empty subclass ignores subscriptions and treats Rebuild and Dispose as no-ops, so
        /// the shared Empty instance never changes or becomes disposed.
        /// </summary>
        private sealed class EmptySqlTemplateBlockCollection : SqlTemplateBlockCollection
        {
            internal EmptySqlTemplateBlockCollection()
            { }

            public override event EventHandler<NotifySqlTemplateChangedEventArgs> SqlTemplateChanged
            {
                add { }
                remove { }
            }

            public override void Rebuild()
            { }

            protected override void Dispose(Boolean disposing)
            { }
        }

        #endregion
    }
}
