using System;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Threading;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// Provides a central management of <see cref="SqlTemplate"/> objects.
    /// </summary>
    public static class SqlTemplateManager
    {
        /// <summary>
        /// Milliseconds, used for both reader and writer lock acquisition when the setting is
        /// absent or invalid.
        /// </summary>
        private const int LockTimeoutDefault = 30000;
        private const string LockTimeoutSettingName = "EvvaVik.ZalriNia.Framework.Data.SqlTemplateManager.LockTimeout";

        /// <summary>
        /// Declared before SyncRoot because static initializers run in textual order and SyncRoot
        /// reads LockTimeout.
        /// </summary>
        private static readonly int LockTimeout = InitializeLockTimeout();
        /// <summary>
        /// Keys compare ignoring case, so paths differing only in letter case share one template
        /// instance.
        /// </summary>
        private static readonly IDictionary<string, SqlTemplate> Templates = new Dictionary<string, SqlTemplate>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Recursion is supported so a thread that already holds the lock can enter it again.
        /// </summary>
        private static readonly IReaderWriterLock SyncRoot = ThreadingUtility.CreateReaderWriterLock(typeof(SqlTemplateManager).FullName, SupportedRecursion.SupportsRecursion, LockTimeout, LockTimeout, false);

        /// <summary>
        /// Returns an <see cref="SqlTemplate"/> object used for the specified path.
        /// </summary>
        /// <param name="path">The absolute or relative path of an SQL template.</param>
        /// <returns>
        /// An <see cref="SqlTemplate"/> object resolving the specified path.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="path"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>
        /// <paramref name="path"/> is empty.
        /// </para>
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <para>
        /// No <see cref="ISqlTemplateCreator"/> manipulates <paramref name="path"/>.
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
        /// <remarks>
        /// <para>
        /// This method throws an exception if the specified path could not be instantiated.
        /// </para>
        /// </remarks>
        public static SqlTemplate GetSqlTemplate(string path)
        {
            return GetSqlTemplate(path, true);
        }

        /// <summary>
        /// Returns an <see cref="SqlTemplate"/> object used for the specified path, while controlling the behavior of
        /// error handling.
        /// </summary>
        /// <param name="path">The absolute or relative path of an SQL template.</param>
        /// <param name="throwOnError">
        /// <para>
        /// If <see langword="true"/>, this method throws an exception when logic errors is detected.
        /// This includes the specified path could not be instantiated.
        /// </para>
        /// <para>
        /// If <see langword="false"/>, the method suppress error handling and could return <see langword="null"/> when the specified path could not be instantiated.
        /// </para>
        /// </param>
        /// <returns>
        /// An <see cref="SqlTemplate"/> object resolving the specified path; or
        /// <see langword="null"/> if <paramref name="throwOnError"/> is <see langword="false"/> and the specified path could not be instantiated.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="path"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>
        /// <paramref name="path"/> is empty.
        /// </para>
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <para>
        /// <paramref name="throwOnError"/> is <see langword="true"/> and either:
        /// </para>
        /// <list type="bullet">
        ///     <item>
        ///         <description>
        ///         No <see cref="ISqlTemplateCreator"/> manipulates <paramref name="path"/>.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <description>
        ///         <paramref name="path"/> is relative and it was not possible to get the base directory.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <description>
        ///         No <see cref="ISqlTemplateCreator"/> creates an instance with the specified path.
        ///         </description>
        ///     </item>
        /// </list>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para>
        /// The <see cref="DataManager"/> has been disposed or is disposing.
        /// </para>
        /// </exception>
        public static SqlTemplate GetSqlTemplate(string path, bool throwOnError)
        {
            ISqlTemplateCreator creator;

            // Rewrites path into the form the first matching creator accepts, so cache lookups use
            // the normalized key; throws when no creator matches.
            NormalizePath(ref path, out creator);

            // A cheap read-locked lookup comes first; the writer lock is taken only on a cache
            // miss.
            return GetLoadedSqlTemplate(path)
                   ?? GetOrCreateSqlTemplate(path, throwOnError, creator);
        }

        /// <summary>
        /// Disposes the template unless it is the very instance cached under its path, and returns
        /// true when it was disposed; a different instance with the same path counts as not cached.
        /// </summary>
        internal static bool DisposeIfNotExists(SqlTemplate template)
        {
            using (SyncRoot.AcquireReaderLock())
            {
                SqlTemplate existing;

                if (Templates.TryGetValue(template.Path, out existing) && ReferenceEquals(template, existing))
                    return false;
            }

            // Disposal runs after the reader lock is released, so it does not happen while holding
            // the lock.
            template.DisposeByManager();

            return true;
        }

        private static SqlTemplate GetLoadedSqlTemplate(string path)
        {
            using (SyncRoot.AcquireReaderLock())
            {
                SqlTemplate template;

                if (Templates.TryGetValue(path, out template))
                    return template;
            }

            return null;
        }

        private static SqlTemplate GetOrCreateSqlTemplate(string path, bool throwOnError, ISqlTemplateCreator creator)
        {
            using (SyncRoot.AcquireWriterLock())
            {
                SqlTemplate template;

                // Checked again under the writer lock because another thread may have added the
                // template between the read-locked lookup and this point.
                if (Templates.TryGetValue(path, out template))
                    return template;

                // The last argument asks the creator for a manager-owned instance.
                template = creator.GetInstance(path, throwOnError, true);

                // Thrown regardless of throwOnError, so a null result from the creator never
                // reaches the caller.
                if (template == null)
                    throw new NotSupportedException(Utility.Format(Resources.NotSupported_SqlTemplateManager_CannotCreate, creator.GetType().FullName, path));

                // Loaded while still holding the writer lock so no other thread can obtain the
                // template before its content is read.
                template.Load();

                // The template is cached only if its own path equals the lookup key; otherwise it
                // is returned uncached and a warning is logged, so each call will create a new
                // instance.
                if (path == template.Path)
                {
                    Templates.Add(path, template);

                    Logging.Data.Debug(Logging.DataSqlTemplateManagerAdd, Resources.Log_Data_SqlTemplateManager_Add, path);
                }
                else
                {
                    Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlTemplateManagerNotSamePath, Resources.Log_Data_SqlTemplateManager_NotSamePath, template.Path, path);
                }

                return template;
            }
        }

        private static void NormalizePath(ref string path, out ISqlTemplateCreator creator)
        {
            foreach (var item in DataManager.SqlTemplateCreators)
            {
                if (item.NormalizePath(ref path))
                {
                    creator = item;

                    return;
                }
            }

            // Reached when no creator normalizes the path, including when no creators are
            // registered.
            throw new NotSupportedException(Utility.Format(Resources.NotSupported_SqlTemplateManager_NoCreator, path));
        }

        /// <summary>
        /// Reads the lock timeout from application settings; a missing, empty or non-integer value
        /// gives the default of 30000. Any parsed integer, including zero or negatives, is used as
        /// is.
        /// </summary>
        private static int InitializeLockTimeout()
        {
            string value = ConfigurationLoader.AppSettings[LockTimeoutSettingName];

            if (string.IsNullOrEmpty(value))
                return LockTimeoutDefault;

            int result;

            if (int.TryParse(value, out result))
                return result;

            return LockTimeoutDefault;
        }
    }
}
