namespace EvvaVik.ZalriNia.Framework.IO {
    // System Imports
    using System;
    using System.Collections.Generic;
    using System.Security;
    using System.Security.Permissions;

    // Framework Imports
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Properties;
    using EvvaVik.ZalriNia.Framework.Threading;

    /// <summary>
    /// Base class for monitoring file system, network, or device path-based events.
    /// </summary>
    public abstract class FileStateMonitor: IFileStateMonitor, IDisposable {
        // Behavior
        private const int LockTimeoutDefault = 10000;
        private const string LockTimeoutSettingName = "EvvaVik.ZalriNia.Framework.IO.FileStateMonitor.LockTimeout";

        // Synchronization
        private readonly IDictionary<string, IList<MonitoredFileCallback>> registeredCallbacks =
            new Dictionary<string, IList<MonitoredFileCallback>>();
        /// <summary>
        /// Static initializers run before any instance is built, so LockTimeoutValue is already
        /// read from configuration here despite being declared below.
        /// </summary>
        private readonly IReaderWriterLock syncRoot = ThreadingUtility.CreateReaderWriterLock(typeof (FileStateMonitor).FullName, LockTimeoutValue, LockTimeoutValue, false);
        private static readonly int LockTimeoutValue = InitializeLockTimeout();

        /// <summary>
        /// Release resources associated with the file state monitor.
        /// </summary>
        public void Dispose() { //  Implements IDisposable.Dispose
            Dispose(true);
            // Lets a finalizer in a derived class be skipped once Dispose has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Register a path for state changes.
        /// </summary>
        /// <param name="path">Path that should be monitored.</param>
        /// <param name="callback">Callback that will be raised on not-null path state change.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void Register(string path, MonitoredFileCallback callback) {
            Logging.IO.Debug(Logging.IOFileStateMonitorRegister, Resources.Log_IO_FileStateMonitor_Register, path, callback.Method.ReflectedType.FullName, callback.Method.Name);
            
            IList<MonitoredFileCallback> registeredCallback;
            bool callbacksExist;
            using (IDisposable writeLock = syncRoot.AcquireWriterLock()) {    //  Lock for writing.
                callbacksExist = registeredCallbacks.TryGetValue(path, out registeredCallback);
                if (callbacksExist) {
                    // Delegate equality compares target and method, so the same handler on the
                    // same object is rejected on a second registration for this path.
                    if (registeredCallback.Contains(callback)) {
                        throw new ArgumentException(Resources.Argument_FileStateMonitor_AlreadyRegisterMonitoredFileCallback, "callback");
                    }
                }
                else {
                    // Only the first callback for a path starts monitoring. Later callbacks share
                    // it. The path is listed only once RegisterPath has succeeded.
                    registeredCallback = new List<MonitoredFileCallback>();
                    RegisterPath(path);
                    registeredCallbacks.Add(path, registeredCallback);
                }
                // BeginInvoke runs the callback on a pool thread, so it never runs under this
                // lock. The Registered notice may therefore arrive after later notices.
                callback.BeginInvoke(path, MonitoredFileState.Registered, null, null);
                registeredCallback.Add(callback);
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        protected abstract void RegisterPath(string path);

        /// <summary>
        /// Unregister a path and remove the associated state change callback registration.
        /// </summary>
        /// <param name="path">Path that is being monitored.</param>
        /// <param name="callback">State change callback.</param>
        public void Unregister(string path, MonitoredFileCallback callback) {
            Logging.IO.Debug(Logging.IOFileStateMonitorUnregister, Resources.Log_IO_FileStateMonitor_Unregister, path, callback.Method.ReflectedType.FullName, callback.Method.Name);

            IList<MonitoredFileCallback> registeredCallback;
            using (IDisposable writeLock = syncRoot.AcquireWriterLock()) {    //  Lock for writing.
                // An unknown path and an unregistered callback both raise the same
                // ArgumentException.
                if (! registeredCallbacks.TryGetValue(path, out registeredCallback) || ! registeredCallback.Remove(callback)) {
                    throw new ArgumentException(Resources.Argument_FileStateMonitor_NoRegisterMonitoredFileCallback, "callback");
                }
                callback.BeginInvoke(path, MonitoredFileState.Unregistered, null, null);
                // The path stays monitored while any callback remains. Only the last removal drops
                // it and calls UnregisterPath.
                if (registeredCallback.Count != 0) return;
                registeredCallbacks.Remove(path);
                UnregisterPath(path); //  No other callbacks exist for this path.
            }
        }
        
        protected abstract void UnregisterPath(string path);

        /// <summary>
        /// Release resources associated with the file state monitor.
        /// </summary>
        /// <param name="disposing">true if invoked from IDisposable.Dispose.</param>
        protected virtual void Dispose(bool disposing) {
        }

        /// <summary>
        /// Notify registered callbacks for a specified monitored path.
        /// </summary>
        /// <param name="path">Path that has been monitored.</param>
        /// <param name="state">File state of monitored path to be raised as callback parameter.</param>
        protected void Notify(string path, MonitoredFileState state) {
            Logging.IO.Debug(Logging.IOFileStateMonitorNotify, Resources.Log_IO_FileStateMonitor_Notify, path, state);
            
            if (path == null) throw new ArgumentNullException("path");
            // Zero and Unregistered are rejected here; Unregistered comes only from Unregister.
            if ((state == 0) || (state == MonitoredFileState.Unregistered)) { 
                throw new ArgumentException(Resources.Argument_FileStateMonitor_InvalidMonitoredFileState, "state");
            }

            IList<MonitoredFileCallback> registeredCallback;
            // The list is only changed under the writer lock, so enumerating it under the reader
            // lock is consistent. Concurrent Notify calls do not block each other.
            using (IDisposable readLock = syncRoot.AcquireReaderLock()) {    //  Lock for reading.
                if (registeredCallbacks.TryGetValue(path, out registeredCallback)) {
                    foreach (MonitoredFileCallback monitoredFileCallback in registeredCallback) {
                        Logging.IO.Debug(Logging.IOFileStateMonitorCallback, Resources.Log_IO_FileStateMonitor_Callback, path, state, monitoredFileCallback.Method.ReflectedType.FullName, monitoredFileCallback.Method.Name);
                        monitoredFileCallback.BeginInvoke(path, state, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Configuration is read once per app domain. A missing, empty or non-integer setting
        /// yields 10000; "5000" yields 5000.
        /// </summary>
        private static int InitializeLockTimeout() {
            string lockTimeoutString = ConfigurationLoader.AppSettings[LockTimeoutSettingName];
            if (string.IsNullOrEmpty(lockTimeoutString)) return LockTimeoutDefault;
            int lockTimeoutInt;
            if (! int.TryParse(lockTimeoutString, out lockTimeoutInt)) return LockTimeoutDefault;
            return lockTimeoutInt;
        }

        internal static int LockTimeout {
            get { return LockTimeoutValue; }
        }
    }
}
