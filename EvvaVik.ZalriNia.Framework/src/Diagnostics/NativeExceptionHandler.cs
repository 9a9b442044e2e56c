using System;
using System.Security;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// Represents infrastructure of exception handling.
    /// </summary>
    /// <remarks>
    /// <para>This implements the feature for catching unhandled exceptions of C++/CLI or C++.</para>
    /// <para>C# does not need this feature.</para>
    /// </remarks>
    public static class NativeExceptionHandler
    {
        #region Variables

        /// <summary>
        /// A single lock guards all settings and the register calls, so native setter calls never
        /// run concurrently.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static string logFile;
        private static string dumpDirectory;
        private static MiniDumpType miniDumpType;

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the log file name.
        /// </summary>
        /// <value>The log file name.</value>
        public static string LogFile
        {
            get
            {
                lock (SyncRoot)
                {
                    return logFile;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    // When the native library does not export the function, the call is ignored
                    // and the cached value stays unchanged. The getter therefore only reports
                    // values that were actually passed to the native side.
                    if (NativeLibrary.Instance.SetLogFile == null)
                    {
                        return;
                    }

                    NativeLibrary.Instance.SetLogFile(value);
                    // The managed copy is updated only after the native call returns. If that call
                    // throws, the old value is kept.
                    logFile = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the dump directory.
        /// </summary>
        /// <value>The dump directory.</value>
        public static string DumpDirectory
        {
            get
            {
                lock (SyncRoot)
                {
                    return dumpDirectory;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    // Same rule as LogFile: when the native entry point is missing, nothing is
                    // stored.
                    if (NativeLibrary.Instance.SetDumpDirectory == null)
                    {
                        return;
                    }

                    NativeLibrary.Instance.SetDumpDirectory(value);
                    dumpDirectory = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="MiniDumpType"/> value.
        /// </summary>
        /// <value>A <see cref="MiniDumpType"/> value.</value>
        public static MiniDumpType MiniDumpType
        {
            get
            {
                lock (SyncRoot)
                {
                    return miniDumpType;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    if (NativeLibrary.Instance.SetMiniDumpType == null)
                    {
                        return;
                    }

                    // The enum is passed to the native side as its underlying 32-bit value.
                    NativeLibrary.Instance.SetMiniDumpType((Int32)value);
                    miniDumpType = value;
                }
            }
        }

        #endregion
        #region Operations

        /// <summary>
        /// Registers the exception handler.
        /// </summary>
        /// <returns>true if the exception handler is registered successfully; otherwise, false.</returns>
        public static Boolean RegisterExceptionHandler()
        {
            lock (SyncRoot)
            {
                // Returns false rather than throwing when the native entry point is missing.
                return NativeLibrary.Instance.RegisterExceptionHandler != null && NativeLibrary.Instance.RegisterExceptionHandler();
            }
        }

        /// <summary>
        /// Unregisters the exception handler.
        /// </summary>
        /// <returns>
        /// <para>true if the specified exception handler was unregistered once previously registered; otherwise, false.</para>
        /// </returns>
        public static Boolean UnregisterExceptionHandler()
        {
            lock (SyncRoot)
            {
                // Returns false when the entry point is missing, or when the native side reports
                // that nothing was registered.
                return NativeLibrary.Instance.UnregisterExceptionHandler != null && NativeLibrary.Instance.UnregisterExceptionHandler();
            }
        }

        #endregion
    }
}
