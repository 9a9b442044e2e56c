using System;
using System.IO;
using System.Security.Permissions;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Properties;
using Path = System.IO.Path;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// Represents an SQL template file and provides instances from the specified path.
    /// </summary>
    public class SqlTemplateFile : SqlTemplate
    {
        /// <summary>
        /// The URI scheme to identify file SQL templates.
        /// </summary>
        /// <remarks>
        /// The value of this field is "<see cref="Uri.UriSchemeFile"/>".
        /// </remarks>
        public static readonly string Scheme = Uri.UriSchemeFile;

        /// <summary>
        /// Local file path derived from the normalized Path; used for opening the stream,
        /// monitoring and resolving relative paths.
        /// </summary>
        private readonly string localPath;
        /// <summary>
        /// Kept in a field so that Dispose unregisters the very same delegate instance that was
        /// registered; it stays null when auto reload is off.
        /// </summary>
        private readonly MonitoredFileCallback fileStateChangeHandler;
        private bool alreadyDisposed;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateFile"/> class, using the specified path of an SQL
        /// template file.
        /// </summary>
        /// <param name="path">The path of an SQL template file.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="path"/> is <see langword="null"/> or empty.
        /// </para>
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// <para>
        /// The file specified in <paramref name="path"/> was not found.
        /// </para>
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <para>
        /// No manipulation for the specified path was found.
        /// </para>
        /// <para>-or-</para>
        /// <para>
        /// <paramref name="path"/> is relative and it was not possible to get the base directory.
        /// </para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para>
        /// The <see cref="DataManager"/> has been disposed or is disposing.
        /// </para>
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// <para>
        /// <paramref name="path"/> is relative and the caller does not have path discovery permission.
        /// </para>
        /// </exception>
        /// <remarks>
        /// <para>
        /// This constructor disables the use of <see cref="FileStateMonitor"/>.
        /// </para>
        /// </remarks>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateFile(string path)
            : this(path, false, true) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateFile"/> class, using the specified path of an SQL
        /// template file and controlling the use of <see cref="FileStateMonitor"/>.
        /// </summary>
        /// <param name="path">The path of an SQL template file.</param>
        /// <param name="autoReload">
        /// <para>
        /// If <see langword="true"/>, the instance automatically loads the SQL template file according to the change of.
        /// </para>
        /// <para>
        /// If <see langword="false"/>, the instance is then stable once loaded and unchangeable even though the file has changed.
        /// </para>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="path"/> is <see langword="null"/> or empty.
        /// </para>
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// <para>
        /// The file specified in <paramref name="path"/> was not found.
        /// </para>
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <para>
        /// No manipulation for the specified path was found.
        /// </para>
        /// <para>-or-</para>
        /// <para>
        /// <paramref name="path"/> is relative and it was not possible to get the base directory.
        /// </para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para>
        /// The <see cref="DataManager"/> has been disposed or is disposing.
        /// </para>
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// <para>
        /// <paramref name="path"/> is relative and the caller does not have path discovery permission.
        /// </para>
        /// </exception>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateFile(string path, bool autoReload)
            : this(path, autoReload, true) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateFile"/> class, using the specified path of an SQL
        /// template file, controlling the use of <see cref="FileStateMonitor"/>, and controlling the behavior of error
        /// handling.
        /// </summary>
        /// <param name="path">The path of an SQL template file.</param>
        /// <param name="autoReload">
        /// <para>
        /// If <see langword="true"/>, the instance automatically loads the SQL template file according to the change of.
        /// </para>
        /// <para>
        /// If <see langword="false"/>, the instance is then stable once loaded and unchangeable even though the file has changed.
        /// </para>
        /// </param>
        /// <param name="throwOnError">
        /// <para>
        /// If <see langword="true"/>, this class throws an exception when logic errors is detected.
        /// </para>
        /// <para>
        /// If <see langword="false"/>, this class suppress error handling.
        /// </para>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="path"/> is <see langword="null"/> or empty.
        /// </para>
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// <para>
        /// The file specified in <paramref name="path"/> was not found.
        /// </para>
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <para>
        /// No manipulation for the specified path was found.
        /// </para>
        /// <para>-or-</para>
        /// <para>
        /// <paramref name="path"/> is relative and it was not possible to get the base directory.
        /// </para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para>
        /// The <see cref="DataManager"/> has been disposed or is disposing.
        /// </para>
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// <para>
        /// <paramref name="path"/> is relative and the caller does not have path discovery permission.
        /// </para>
        /// </exception>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateFile(string path, bool autoReload, bool throwOnError)
            : this(path, autoReload, throwOnError, false) {}

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        internal SqlTemplateFile(string path, bool autoReload, bool throwOnError, bool useManager)
            : base(Utility.NormalizeScheme(Scheme, path), throwOnError, useManager)
        {
            // The base constructor normalizes the path to "file:..." form, so skipping the scheme
            // and its colon leaves the local file path; for example "file:C:\sql\a.sql" yields
            // "C:\sql\a.sql".
            localPath = Path.Substring(Scheme.Length + 1);

            // The existence check runs only when throwOnError is set; otherwise a missing file is
            // accepted here and surfaces later when the stream is opened.
            if (throwOnError && !File.Exists(localPath))
                throw new FileNotFoundException(Resources.FileNotFound_SqlTemplateFile_FileNotFound, path);

            if (autoReload)
            {
                // The method group is converted to a delegate once and stored, because a second
                // conversion would create a different delegate that Unregister might not match.
                fileStateChangeHandler = FileStateChangeHandler;
                IOManager.FileStateMonitor.Register(localPath, fileStateChangeHandler);
            }
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Releases the resources owned by this instance.
        /// </summary>
        /// <param name="disposing">
        /// If <see langword="true"/>, the method was called by <see cref="IDisposable.Dispose()"/> or its overrides.
        /// If <see langword="false"/>, the method was called from the finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unregistering happens only on an explicit dispose and only once; the finalizer
                // path leaves the monitor alone and just forwards to the base class.
                if (disposing && !alreadyDisposed)
                {
                    // Set before unregistering so that a repeated Dispose call does not unregister
                    // again, even if the first attempt throws.
                    alreadyDisposed = true;

                    if (fileStateChangeHandler != null)
                        IOManager.FileStateMonitor.Unregister(localPath, fileStateChangeHandler);
                }
            }
            finally
            {
                // Runs in finally so the base class releases its resources even when unregistering
                // fails.
                base.Dispose(disposing);
            }
        }
        #endregion

        protected override Stream GetStream()
        {
            // Opens read-only with FileShare.Read so other readers can open the template at the
            // same time, while writers are refused until the stream is closed.
            return new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <inheritdoc/>
        protected override string ResolveAbsolutePath(string relativePath)
        {
            // A relative reference inside a template is combined with this file's local path and
            // prefixed with the scheme again, so the result can go back through the manager as an
            // absolute path.
            return Scheme + ":" + IOUtility.CreatePath(localPath, relativePath);
        }

        /// <summary>
        /// Called by the file state monitor with the monitored path and its new state.
        /// </summary>
        private void FileStateChangeHandler(string path, MonitoredFileState state)
        {
            switch (state)
            {
                // No change, unregistration or deletion keeps the content loaded last; any other
                // state reloads the file from disk.
                case MonitoredFileState.Unchanged:
                case MonitoredFileState.Unregistered:
                case MonitoredFileState.FileDeleted:
                    return;
            }

            Load();
        }
    }
}
