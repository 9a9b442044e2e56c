/*
 * Loads a template into a collection of named SQL statement blocks and guards it with one
 * reader–writer lock per instance. Subclasses supply the raw stream and resolve include paths.
 * Build reads the stream through SqlTemplateReader, swaps the new block collection in under the
 * writer lock and disposes the old one. Include directives come back through
 * IncludeResolverHandler, which finds a template by its scheme among the registered creators, or
 * through the manager, and loads it on demand. Readers look up or enumerate the current
 * collection, change notices from it are re-raised as SqlTemplateChanged, and Dispose moves the
 * state to Disposed and releases the collection.
 */
namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using EvvaVik.ZalriNia.Framework;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Diagnostics;
    using EvvaVik.ZalriNia.Framework.IO;
    using EvvaVik.ZalriNia.Framework.Threading;

    /// <summary>
    /// Represents a statement defined in a template file.
    /// </summary>
    [DebuggerDisplay("Path = {Path}")]
    public abstract class SqlTemplate : INotifySqlTemplateChanged, IEnumerable<SqlStatementBlock>, IDisposable
    {
        /// <summary>
        /// Represents an empty instance of the <see cref="SqlTemplate"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly SqlTemplate Empty = new EmptySqlTemplate();

        /// <summary>
        /// Lock timeout shared by every instance's reader and writer locks, read once from the
        /// application settings by InitializeLockTimeout.
        /// </summary>
        private static readonly int LockTimeout = InitializeLockTimeout();

        /// <summary>
        /// Fallback of 30 * 1000 = 30000, used when the setting is missing, empty or not an
        /// integer.
        /// </summary>
        private const int LockTimeoutDefault = 30 * 1000;

        private const string LockTimeoutSettingName = "EvvaVik.ZalriNia.Framework.Data.SqlTemplate.LockTimeout";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string path;
        /// <summary>
        /// Passed to the manager or the creator when GetSqlTemplate fetches an included template.
        /// </summary>
        private readonly bool throwOnError;
        /// <summary>
        /// Chooses whether included templates come from SqlTemplateManager or straight from the
        /// matching creator's GetInstance.
        /// </summary>
        private readonly bool useManager;
        /// <summary>
        /// Cached delegate to SqlTemplateChangedEventHandler, so that the same delegate can be
        /// added to and removed from each block collection; it stays null for Empty, whose
        /// constructor does not set it.
        /// </summary>
        private readonly EventHandler<NotifySqlTemplateChangedEventArgs> sqlTemplateChangedEventHandler;
        /// <summary>
        /// Supports recursion because EnsureLoad holds the writer lock while Load calls Build,
        /// which takes the writer lock again.
        /// </summary>
        private readonly IReaderWriterLock syncRoot = ThreadingUtility.CreateReaderWriterLock(
            typeof(SqlTemplate).FullName,
            SupportedRecursion.SupportsRecursion,
            LockTimeout,
            LockTimeout,
            false);

        /// <summary>
        /// Starts as the shared empty collection, is replaced by each successful Build and becomes
        /// null after Dispose, so lock-free readers copy it to a local before using it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SqlTemplateBlockCollection templateBlocks = SqlTemplateBlockCollection.Empty;
        /// <summary>
        /// NotLoaded until the first Build, Loaded afterwards and Disposed once Dispose runs;
        /// outside the constructors it changes only under the writer lock.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SqlTemplateState state;
        /// <summary>
        /// Set before the lock is taken, so a repeated Dispose call returns at once without waiting
        /// for the lock.
        /// </summary>
        private bool alreadyDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplate"/> class with the specified path.
        /// </summary>
        /// <param name="path">The path of the SQL template.</param>
        /// <param name="throwOnError">Warns an exception when an error is occurred while loading a file.</param>
        /// <param name="useManager">Determines whether or not to use <see cref="SqlTemplateManager"/> manager.</param>
        /// <exception cref="FileNotFoundException">No file with path was found.</exception>
        protected SqlTemplate(string path, bool throwOnError, bool useManager)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (path.Length == 0)
            {
                throw new ArgumentException(Properties.Resources.Argument_EmptyPath, "path");
            }

            this.path = path;
            this.throwOnError = throwOnError;
            this.useManager = useManager;

            // A new template holds no blocks until Load, or an include-driven EnsureLoad, runs.
            this.state = SqlTemplateState.NotLoaded;
            this.sqlTemplateChangedEventHandler = SqlTemplateChangedEventHandler;
        }

        /// <summary>
        /// Used only by EmptySqlTemplate: the state starts as Loaded so enumeration works, no
        /// change handler is set and the collection stays the shared empty one.
        /// </summary>
        private SqlTemplate()
        {
            this.path = string.Empty;
            this.state = SqlTemplateState.Loaded;
        }

        /// <summary>
        /// Occurred when the replacement has succeeded.
        /// </summary>
        public event EventHandler<NotifySqlTemplateChangedEventArgs> SqlTemplateChanged;


        /// <summary>
        /// Gets the path for the file represents to this instance.
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }

        /// <summary>
        /// Gets the <see cref="SqlTemplateState"/> of the current instance.
        /// </summary>
        public SqlTemplateState State
        {
            get { return this.state; }
        }


        #region IDisposable

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        /// <summary>
        /// Reloads the SQL file.
        /// </summary>
        /// <returns><c>true</c> if loading template succeeded, otherwise <c>false</c>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging.")]
        public virtual bool Load()
        {
            // Every failure from Build, whether a format error, an I/O error or anything else, is
            // logged as a warning and turned into false. The change event is raised only after a
            // build that succeeded, and the end-of-load debug entry is written in either case.
            Logging.Data.Debug(Logging.DataSqlTemplateBeginLoad, Properties.Resources.Log_Data_SqlTemplate_BeginLoad, Path);

            try
            {
                try
                {
                    this.Build();
                }
                catch (FileFormatException e)
                {
                    Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlTemplateCatchFileFormatException, Properties.Resources.Log_Data_SqlTemplate_CatchFileFormatException, this.Path, e.GetType().FullName, e.Message);
                    return false;
                }
                catch (IOException e)
                {
                    Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlTemplateCatchIOException, Properties.Resources.Log_Data_SqlTemplate_CatchIOException, this.Path, e.GetType().FullName, e.Message);
                    return false;
                }
                catch (Exception e)
                {
                    Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlTemplateCatchException, Properties.Resources.Log_Data_SqlTemplate_CatchException, this.Path, e.GetType().FullName, e);
                    return false;
                }
            }
            finally
            {
                Logging.Data.Debug(Logging.DataSqlTemplateEndLoad, Properties.Resources.Log_Data_SqlTemplate_EndLoad, Path);
            }

            // Build has released its own writer lock by now, but a call that came through
            // EnsureLoad still holds the outer writer lock while handlers run.
            this.OnSqlTemplateChanged(new NotifySqlTemplateChangedEventArgs());
            return true;
        }

        /// <summary>
        /// Gets the <see cref="SqlStatementBlock"/> matching the specified name.
        /// </summary>
        /// <param name="name">The value of the name attribute of the block.</param>
        /// <returns>If matching block is found, the <see cref="SqlStatementBlock"/> is returned; otherwise, <c>null</c>.</returns>
        public virtual SqlStatementBlock GetSqlStatementBlock(string name)
        {
            return this.GetSqlStatementBlock(name, null);
        }

        /// <summary>
        /// Gets the <see cref="SqlStatementBlock"/> matching the specified name.
        /// </summary>
        /// <param name="name">The value of the name attribute of the block.</param>
        /// <param name="zone">The value of the zone attribute of the block.</param>
        /// <returns>If matching block is found, the <see cref="SqlStatementBlock"/> is returned; otherwise, <c>null</c>.</returns>
        public virtual SqlStatementBlock GetSqlStatementBlock(string name, string zone)
        {
            // Reads the field once without locking. After Dispose it is null, and before any load
            // it is the empty collection, so both cases give null rather than an exception.
            SqlTemplateBlockCollection templateBlockCollection = this.templateBlocks;
            if (templateBlockCollection == null)
            {
                return null;
            }

            return templateBlockCollection.GetSqlStatementBlock(name, zone);
        }

        #region IEnumerable<SqlStatementBlock>

        /// <summary>
        /// Returns an enumerator that iterates through an instance.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator{SqlStatementBlock}"/> that can be used to iterate through an instance.
        /// </returns>
        public IEnumerator<SqlStatementBlock> GetEnumerator()
        {
            // The reader lock covers only the state check and the creation of the enumerator.
            // Iteration runs after the lock is released, over the collection that was current at
            // that moment.
            using (this.syncRoot.AcquireReaderLock())
            {
                switch (this.state)
                {
                    case SqlTemplateState.NotLoaded:
                        throw new InvalidOperationException(Properties.Resources.InvalidOperation_SqlTempalte_NotLoaded);
                    case SqlTemplateState.Disposed:
                        throw new ObjectDisposedException(null);
                }

                // The struct is boxed into the interface result, so the state that MoveNext
                // changes persists between calls.
                return new Enumerator(this.templateBlocks);
            }
        }

        #endregion

        #region IEnumerable

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion


        /// <summary>
        /// When overridden, gets the <see cref="Stream"/> for accessing the templat file contents.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "OK.")]
        protected abstract Stream GetStream();

        /// <summary>
        /// When overridden, resolves an absolute path for the argument.
        /// </summary>
        /// <param name="relativePath">A relative path to resolv.</param>
        /// <returns>Absolute path for the specified path.</returns>
        protected abstract string ResolveAbsolutePath(string relativePath);


        /// <summary>
        /// Runs the same cleanup as Dispose() but skips GC.SuppressFinalize.
        /// </summary>
        internal void DisposeByManager()
        {
            this.Dispose(true);
        }

        internal IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> GetSqlStatementBlockMap()
        {
            // Uses the same state checks as GetEnumerator: an unloaded template raises
            // InvalidOperationException and a disposed one raises ObjectDisposedException.
            using (this.syncRoot.AcquireReaderLock())
            {
                switch (this.state)
                {
                    case SqlTemplateState.NotLoaded:
                        throw new InvalidOperationException(Properties.Resources.InvalidOperation_SqlTempalte_NotLoaded);
                    case SqlTemplateState.Disposed:
                        throw new ObjectDisposedException(null);
                }

                return this.templateBlocks.GetSqlStatementBlockMap();
            }
        }

        /// <summary>
        /// Raises the <see cref="SqlTemplateChanged"/> event.
        /// </summary>
        /// <param name="e">Arguments of this event.</param>
        protected virtual void OnSqlTemplateChanged(NotifySqlTemplateChangedEventArgs e)
        {
            // Copies the delegate to a local so that a handler removed on another thread between
            // the null check and the call cannot lead to a null invocation.
            EventHandler<NotifySqlTemplateChangedEventArgs> eh = this.SqlTemplateChanged;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// This isn't re-entrant.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> this method was called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit path does any work. A repeated call returns here, before the
            // logging in the outer finally block, while the early returns inside the try still
            // log.
            if ((!disposing) || this.alreadyDisposed)
            {
                return;
            }
            this.alreadyDisposed = true;

            try
            {
                using (this.syncRoot.AcquireWriterLock())
                {
                    if (this.state == SqlTemplateState.Disposed)
                    {
                        return;
                    }
                    this.state = SqlTemplateState.Disposed;

                    if (this.templateBlocks == null)
                    {
                        return;
                    }

                    try
                    {
                        // The handler is detached before the collection is disposed, so a notice
                        // raised while the collection shuts down does not reach this template; the
                        // finally block disposes and clears the collection even if removal throws.
                        if (this.sqlTemplateChangedEventHandler != null)
                        {
                            this.templateBlocks.SqlTemplateChanged -= this.sqlTemplateChangedEventHandler;
                        }
                    }
                    finally
                    {
                        this.templateBlocks.Dispose();
                        this.templateBlocks = null;
                    }
                }
            }
            finally
            {
                Logging.Data.Debug(Logging.DataSqlTemplateDisposed, Properties.Resources.Log_Data_SqlTemplate_Disposed, Path);
            }
        }

        /// <summary>
        /// Returns whatever integer parses, so zero or a negative value is used unchanged; for
        /// example "5000" gives 5000, while "abc" gives 30000.
        /// </summary>
        private static int InitializeLockTimeout()
        {
            string lockTimeoutString =
                ConfigurationLoader.AppSettings[LockTimeoutSettingName];

            if (string.IsNullOrEmpty(lockTimeoutString))
            {
                return LockTimeoutDefault;
            }

            int lockTimeout;
            if (!int.TryParse(lockTimeoutString, out lockTimeout))
            {
                return LockTimeoutDefault;
            }

            return lockTimeout;
        }

        /// <summary>
        /// Loads at most once. Any state other than NotLoaded returns without calling Load,
        /// including Loaded left behind by a build that failed partway.
        /// </summary>
        private void EnsureLoad()
        {
            using (this.syncRoot.AcquireWriterLock())
            {
                if (this.state != SqlTemplateState.NotLoaded)
                {
                    return;
                }

                this.Load();
            }
        }

        private void Build()
        {
            // Checked once without the lock for a quick exit and again under it, because Dispose
            // may run between the two checks.
            if (this.state == SqlTemplateState.Disposed)
            {
                throw new ObjectDisposedException(null);
            }

            SqlTemplateBlockCollection newTemplateBlocks;

            using (this.syncRoot.AcquireWriterLock())
            {
                if (this.state == SqlTemplateState.Disposed)
                {
                    throw new ObjectDisposedException(null);
                }
                // The state becomes Loaded before the stream is opened, so an exception while
                // reading leaves the state Loaded with the previous blocks still in place.
                this.state = SqlTemplateState.Loaded;

                // The reader is given IncludeResolverHandler so that include directives can pull
                // in other templates while this file is parsed; blocks are collected until
                // NextSqlTemplateBlock returns null.
                using (Stream stream = this.GetStream())
                using (SqlTemplateReader reader = new SqlTemplateReader(this.Path, stream, this.IncludeResolverHandler))
                {
                    List<SqlTemplateBlock> parsedBlocks = new List<SqlTemplateBlock>();

                    SqlTemplateBlock block;
                    while ((block = reader.NextSqlTemplateBlock()) != null)
                    {
                        parsedBlocks.Add(block);
                    }

                    newTemplateBlocks = new SqlTemplateBlockCollection(this.Path, parsedBlocks);
                }

                SqlTemplateBlockCollection oldTemplateBlocks = null;
                try
                {
                    // The shared empty collection is neither unsubscribed nor disposed, because
                    // every new instance starts with it.
                    if ((this.templateBlocks != null) && (this.templateBlocks != SqlTemplateBlockCollection.Empty))
                    {
                        if (this.sqlTemplateChangedEventHandler != null)
                        {
                            this.templateBlocks.SqlTemplateChanged -= this.sqlTemplateChangedEventHandler;
                        }
                        oldTemplateBlocks = this.templateBlocks;
                    }

                    // The subscription moves to the new collection before the old one is disposed
                    // in the finally block, so only notices from the current blocks reach
                    // listeners.
                    this.templateBlocks = newTemplateBlocks;
                    if (this.sqlTemplateChangedEventHandler != null)
                    {
                        this.templateBlocks.SqlTemplateChanged += this.sqlTemplateChangedEventHandler;
                    }
                }
                finally
                {
                    if (oldTemplateBlocks != null)
                    {
                        oldTemplateBlocks.Dispose();
                    }
                }
            }
        }

        private SqlTemplate IncludeResolverHandler(string includePath)
        {
            // Tries the include path as written first, then the path resolved by the subclass,
            // which covers a bare name that gains its scheme only through ResolveAbsolutePath.
            SqlTemplate sqlTemplate = this.GetSqlTemplate(includePath) ?? this.GetSqlTemplate(this.ResolveAbsolutePath(includePath));
            if (sqlTemplate == null)
            {
                throw new NotSupportedException(Utility.Format(Properties.Resources.NotSupported_SqlTemplateManager_NoCreator, includePath));
            }

            // An included template is loaded on first use under its own writer lock; one that is
            // already past NotLoaded is returned as it is.
            sqlTemplate.EnsureLoad();
            return sqlTemplate;
        }

        private SqlTemplate GetSqlTemplate(string targetPath)
        {
            // A scheme needs at least two characters before the colon. "constants:X" gives
            // "constants", while "C:\x" (colon at index 1) and a path without a colon both give
            // null.
            int colon = targetPath.IndexOf(':');
            if (colon > 1)
            {
                string scheme = targetPath.Substring(0, colon);
                // The first creator whose scheme matches, ignoring case, decides the result; with
                // useManager set the manager is asked and the creator itself is not called.
                foreach (ISqlTemplateCreator creator in DataManager.SqlTemplateCreators)
                {
                    if (scheme.Equals(creator.Scheme, StringComparison.OrdinalIgnoreCase))
                    {
                        return
                            this.useManager
                                ? SqlTemplateManager.GetSqlTemplate(targetPath, this.throwOnError)
                                : creator.GetInstance(targetPath, this.throwOnError, false);
                    }
                }
            }

            return null;
        }

        private void SqlTemplateChangedEventHandler(object sender, NotifySqlTemplateChangedEventArgs e)
        {
            using (this.syncRoot.AcquireReaderLock())
            {
                // Notices from a collection that has since been swapped out are ignored. The check
                // runs under the reader lock and the event is raised after the lock is released.
                if (!object.ReferenceEquals(sender, this.templateBlocks))
                {
                    return;
                }
            }
            this.OnSqlTemplateChanged(e);
        }


        /// <summary>
        /// Flattens the template blocks into their statement blocks, one inner enumerator at a
        /// time. For template blocks A with two statements, B with none and C with one, MoveNext
        /// yields A1, A2 and then C1, disposing each inner enumerator when it runs out.
        /// </summary>
        private struct Enumerator : IEnumerator<SqlStatementBlock>
        {
            private readonly IEnumerator<SqlTemplateBlock> templateBlocksEnumerator;
            private IEnumerator<SqlStatementBlock> statementBlocksEnumerator;

            internal Enumerator(IEnumerable<SqlTemplateBlock> templateBlocksEnumerable)
            {
                this.templateBlocksEnumerator = templateBlocksEnumerable != null ? templateBlocksEnumerable.GetEnumerator() : null;
                this.statementBlocksEnumerator = null;
            }

            public SqlStatementBlock Current
            {
                get
                {
                    // The inner enumerator is null before the first MoveNext and again after the
                    // sequence ends, because the last one is disposed and cleared.
                    if (this.statementBlocksEnumerator == null)
                    {
                        throw new InvalidOperationException();
                    }
                    return this.statementBlocksEnumerator.Current;
                }
            }

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            public bool MoveNext()
            {
                for (; ; )
                {
                    if (this.statementBlocksEnumerator != null)
                    {
                        if (this.statementBlocksEnumerator.MoveNext())
                        {
                            return true;
                        }
                        else
                        {
                            this.DisposeStatementBlocksEnumerator();
                        }
                    }

                    // A null collection, as after Dispose, yields an empty sequence.
                    if (this.templateBlocksEnumerator == null)
                    {
                        return false;
                    }

                    if (this.templateBlocksEnumerator.MoveNext())
                    {
                        this.statementBlocksEnumerator = this.templateBlocksEnumerator.Current.GetEnumerator();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            public void Reset()
            {
                this.DisposeStatementBlocksEnumerator();

                if (this.templateBlocksEnumerator != null)
                {
                    this.templateBlocksEnumerator.Reset();
                }
            }

            public void Dispose()
            {
                this.DisposeStatementBlocksEnumerator();

                if (this.templateBlocksEnumerator != null)
                {
                    this.templateBlocksEnumerator.Dispose();
                }
            }

            private void DisposeStatementBlocksEnumerator()
            {
                if (this.statementBlocksEnumerator != null)
                {
                    this.statementBlocksEnumerator.Dispose();
                    this.statementBlocksEnumerator = null;
                }
            }
        }

        /// <summary>
        /// Backs the static Empty instance: Load reports success without building anything, and
        /// Dispose does nothing, so the shared instance never moves to Disposed.
        /// </summary>
        private sealed class EmptySqlTemplate : SqlTemplate
        {
            internal EmptySqlTemplate()
            {
            }

            public override bool Load()
            {
                return true;
            }

            protected override Stream GetStream()
            {
                return new MemoryStream(0);
            }

            protected override string ResolveAbsolutePath(string relativePath)
            {
                return string.Empty;
            }

            protected override void Dispose(bool disposing)
            {
                // NOP.
            }
        }
    }
}
