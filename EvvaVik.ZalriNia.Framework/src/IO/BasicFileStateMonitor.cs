/*
 * Watches individual files by grouping them per folder: registering a path finds or creates that
 * folder's entry, which owns one FileSystemWatcher, and adds the file name to the entry's map.
 * Watcher events arrive on other threads. Each is looked up in the map under the reader lock and
 * passed to the base monitor's Notify as a created, changed or deleted state. Unregistering
 * removes the name and disposes the folder's watcher once no names remain, while Dispose releases
 * every remaining watcher before the base class cleans up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resources = EvvaVik.ZalriNia.Framework.Properties.Resources;
using System.Security.Permissions;
using EvvaVik.ZalriNia.Framework.Threading;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.IO
{
    public class BasicFileStateMonitor : FileStateMonitor
    {
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        protected override void RegisterPath(string path)
        {
            using (syncRoot.AcquireWriterLock())
            {
                string folder = Path.GetDirectoryName(path);
                // Path.GetDirectoryName returns null for a root path, so a root directory itself
                // is never watched.
                if (folder == null)
                    return;

                MonitoredFolder monitoredFolder;
                if (!monitoredFolders.TryGetValue(folder, out monitoredFolder))
                {
                    monitoredFolder = new MonitoredFolder(this, folder);
                    monitoredFolders.Add(folder, monitoredFolder);
                }

                // Names are compared ignoring case, so adding a name the folder already holds
                // makes the dictionary throw; a path must be unregistered before it is registered
                // again.
                monitoredFolder.Add(Path.GetFileName(path));
            }
        }

        protected override void UnregisterPath(string path)
        {
            using (syncRoot.AcquireWriterLock())
            {
                string folder = Path.GetDirectoryName(path);
                if (folder == null)
                    return;

                MonitoredFolder monitoredFolder;
                if (!monitoredFolders.TryGetValue(folder, out monitoredFolder))
                    return;

                monitoredFolder.Remove(Path.GetFileName(path));
                // The watcher stays alive while other files in the same folder are registered;
                // with two files in one folder, removing one leaves Count at 1.
                if (monitoredFolder.Count != 0)
                    return;

                monitoredFolders.Remove(folder);
                monitoredFolder.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block lets the base class dispose even if disposing one of the watchers
            // throws.
            try
            {
                if (disposing)
                    using (syncRoot.AcquireWriterLock())
                    {
                        foreach (MonitoredFolder folder in monitoredFolders.Values)
                            folder.Dispose();

                        monitoredFolders.Clear();
                    }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region ==================== MonitoredFolder ====================

        private sealed class MonitoredFolder : IDisposable
        {
            [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
                Justification = "OK.")]
            internal MonitoredFolder(BasicFileStateMonitor monitor, string folder)
            {
                Logging.IO.Debug(Logging.IOBasicFileStateMonitorCreateFileSystemWatcher, Resources.Log_IO_BasicFileStateMonitor_CreateFileSystemWatcher, folder);

                this.monitor = monitor;
                // Handlers are attached before EnableRaisingEvents is set, so no event is raised
                // before a handler can receive it.
                watcher = new FileSystemWatcher(folder, "*.*");
                watcher.Changed += OnChangedHandler;
                watcher.Created += OnChangedHandler;
                watcher.Deleted += OnChangedHandler;
                watcher.Renamed += OnRenamedHandler;
                watcher.EnableRaisingEvents = true;
            }

            internal int Count
            {
                get { return files.Count; }
            }

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
                Justification = "OK, Safe FileSystemWatcher.Dispose().")]
            public void Dispose()
            {
                Logging.IO.Debug(Logging.IOBasicFileStateMonitorDisposeFileSystemWatcher, Resources.Log_IO_BasicFileStateMonitor_DisposeFileSystemWatcher, watcher.Path);
                watcher.Dispose();
            }

            internal void Add(string name)
            {
                // The key is the bare name because watcher events report names relative to the
                // watched folder; the value is the full path later given to Notify.
                files.Add(name, Path.Combine(watcher.Path, name));
            }

            internal void Remove(string name)
            {
                files.Remove(name);
            }

            private void OnChangedHandler(object source, FileSystemEventArgs e)
            {
                // Events run on watcher threads; the reader lock keeps the file map from changing
                // while it is read. Notify runs after it is released: Register holds the base
                // monitor's lock while it takes this one.
                string path;
                using (monitor.syncRoot.AcquireReaderLock())
                {
                    if (!files.TryGetValue(e.Name, out path))
                        return;
                }

                // ChangeType is tested bit by bit, so each set flag produces its own notification.
                if ((e.ChangeType & WatcherChangeTypes.Created) != 0)
                    monitor.Notify(path, MonitoredFileState.FileCreated);

                if ((e.ChangeType & WatcherChangeTypes.Changed) != 0)
                    monitor.Notify(path, MonitoredFileState.FileChanged);

                if ((e.ChangeType & WatcherChangeTypes.Deleted) != 0)
                    monitor.Notify(path, MonitoredFileState.FileDeleted);
            }

            private void OnRenamedHandler(object source, RenamedEventArgs e)
            {
                string path, oldPath;
                using (monitor.syncRoot.AcquireReaderLock())
                {
                    files.TryGetValue(e.Name, out path);
                    files.TryGetValue(e.OldName, out oldPath);
                }

                // A rename is reported as creation of the new name and deletion of the old one,
                // each only if that name is registered; renaming a.tmp to a.txt with only a.txt
                // registered gives just FileCreated for a.txt.
                if (path != null)
                    monitor.Notify(path, MonitoredFileState.FileCreated);

                if (oldPath != null)
                    monitor.Notify(oldPath, MonitoredFileState.FileDeleted);
            }

            private readonly BasicFileStateMonitor monitor;
            private readonly FileSystemWatcher watcher;
            private readonly IDictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// Folder keys use the default case-sensitive string comparer, so two spellings of one
        /// folder that differ only in case get separate watchers.
        /// </summary>
        private readonly IDictionary<string, MonitoredFolder> monitoredFolders = new Dictionary<string, MonitoredFolder>();
        /// <summary>
        /// Guards monitoredFolders and every folder's file map; register and unregister take the
        /// writer lock, while event handlers take the reader lock.
        /// </summary>
        private readonly IReaderWriterLock syncRoot = ThreadingUtility.CreateReaderWriterLock(typeof(BasicFileStateMonitor).FullName, LockTimeout, LockTimeout, false);
    }
}
