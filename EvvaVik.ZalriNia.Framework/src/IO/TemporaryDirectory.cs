/*
 * Creates a new, uniquely named directory under a given parent and deletes it when disposed or
 * finalized. The constructor builds each name from a three-character prefix, five hexadecimal
 * digits from Random and an optional extension. When the native CreateDirectory call fails with
 * error 183 it retries with a new random value, and any other error is thrown. Dispose deletes the
 * directory once, recursively by default, and logs a warning instead of throwing when deletion
 * fails.
 */
namespace EvvaVik.ZalriNia.Framework.IO
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using EvvaVik.ZalriNia.Framework.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Properties;

    public class TemporaryDirectory : IDisposable
    {
        #region | Field |

        /// <summary>
        /// Serves both as the attempt count and as the exclusive upper bound of the random value,
        /// which keeps every value within five hexadecimal digits.
        /// </summary>
        private const Int32 MaxRetryCount = 0xFFFFF;

        private const String DefaultPrefix = "tmp";
        private const String DefaultExtension = "";

        private readonly String path;
        private Boolean alreadyDisposed;

        /// <summary>
        /// Both flags default to true, so disposal removes the directory and its contents unless
        /// they are changed first.
        /// </summary>
        private Boolean deleteOnDispose = true;
        private Boolean deleteRecursive = true;

        #endregion

        #region | Constructor / Destructor |

        public TemporaryDirectory()
            : this(System.IO.Path.GetTempPath())
        {
        }

        public TemporaryDirectory(String directory)
            : this(directory, DefaultPrefix)
        {
        }

        public TemporaryDirectory(String directory, String prefix)
            : this(directory, prefix, DefaultExtension)
        {
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe Marshal.GetLastWin32Error().")]
        public TemporaryDirectory(String directory, String prefix, String extension)
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            if (directory.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyDirectory, "directory");
            if (prefix == null)
                throw new ArgumentNullException("prefix");
            // The prefix must be exactly three characters. An extension without a leading dot gets
            // one, so dat becomes .dat.
            if (prefix.Length != 3)
                throw new ArgumentException(Resources.Argument_TemporaryFile_PrefixMustThreeChar, "prefix");
            if (extension == null)
                extension = String.Empty;
            else if (extension.Length > 0 && extension[0] != '.')
                extension = '.' + extension;

            var random = new Random();
            for (var retry = 0; retry < MaxRetryCount; retry++)
            {
                // Prefix tmp with value 74565 gives tmp12345, because x5 pads to five lowercase
                // hexadecimal digits; value 10 gives tmp0000a.
                var value = random.Next(0, MaxRetryCount);
                var candidatePath = System.IO.Path.Combine(
                    directory,
                    prefix + value.ToString("x5", CultureInfo.InvariantCulture) + extension);
                if (NativeMethods.CreateDirectory(candidatePath, IntPtr.Zero) == false)
                {
                    var error = Marshal.GetLastWin32Error();
                    // On error 183 the loop tries another random name; any other error goes to
                    // IOUtility.ThrowWinIOError.
                    if (error == 183)
                        continue;
                    IOUtility.ThrowWinIOError(error, candidatePath);
                }
                this.path = candidatePath;
                break;
            }

            // path is still null only when every attempt failed with error 183.
            if (this.path == null)
                throw new IOException(Utility.Format(Resources.IO_NoMoreTemporaryDirectory, directory));
        }

        ~TemporaryDirectory()
        {
            // The finalizer also deletes the directory if Dispose was never called.
            this.Dispose(false);
        }

        #endregion

        #region | Property |

        public String Path
        {
            get { return this.path; }
        }

        /// <summary>
        /// ディレクトリを削除するかどうかを取得または設定します。
        /// </summary>
        public Boolean DeleteOnDispose
        {
            get { return this.deleteOnDispose; }
            // Read only during the first Dispose; changing it afterwards has no effect.
            set { this.deleteOnDispose = value; }
        }

        /// <summary>
        /// ディレクトリをサブフォルダと共に廃棄するかどうかを取得また設定します。
        /// </summary>
        public Boolean DeleteRecursive
        {
            get { return this.deleteRecursive; }
            set { this.deleteRecursive = value; }
        }

        #endregion

        #region | Method |

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging.")]
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.alreadyDisposed)
            {
                // path is null only when the constructor threw, and the finalizer can still run on
                // such an object, so no delete is attempted then.
                if (this.deleteOnDispose && this.path != null)
                {
                    try
                    {
                        Directory.Delete(this.path, this.deleteRecursive);
                    }
                    catch (Exception exception)
                    {
                        // Failures are logged with the path, exception type, message and stack
                        // trace and are not rethrown, so neither Dispose nor the finalizer throws
                        // from here.
                        Logging.IO.Warning(
                            LoggingTargets.Trace,
                            Logging.IOTemporaryDirectoryCannotDispose,
                            Resources.Log_IO_TemporaryDirectory_CannotDispose,
                            this.path,
                            exception.GetType().Name,
                            exception.Message,
                            exception.StackTrace);
                    }
                }
            }
            // Set even when nothing was deleted, so a later call never attempts deletion.
            this.alreadyDisposed = true;
        }

        #endregion
    }
}
