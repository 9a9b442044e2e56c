/*
 * Writes trace records to a text file whose path comes from initializeData or the filePath
 * attribute, rolling over to numbered files such as app.log, app-1.log and app-2.log once a size
 * threshold is reached. Each TraceData and TraceEvent call formats a whole record and passes it to
 * Write, which gets the current writer from GetWriter. GetWriter checks the file at most once per
 * check interval: NeedReOpen decides whether the path changed or the file grew too large, and
 * PrepareNewOutput opens the next candidate and swaps it in. The settings, the current output and
 * the two tick counts are shared state, updated under syncRoot.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Security.Permissions;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.IO;
    using EvvaVik.ZalriNia.Framework.Text;
    using EvvaVik.ZalriNia.Framework.Threading;

    /// <summary>
    /// Rollover never truncates a file: files are opened in append mode, and an existing file
    /// already at or above the threshold is skipped in favor of the next index.
    /// </summary>
    [HostProtection(Synchronization = true)]
    public class TextWriterTraceListener : TraceListener
    {
        #region | Constant / Constructor / Destructor |

        /// <summary>
        /// Settings.Parse matches these attribute names case-insensitively. It applies them after
        /// initializeData, so filePath wins when both are given.
        /// </summary>
        public const String FilePathAttributeName = "filePath";
        public const String FileEncodingAttributeName = "fileEncoding";
        public const String FileSizeThresholdAttributeName = "fileSizeThreshold";
        public const String FileCheckIntervalAttributeName = "fileCheckInterval";
        public const String EventIdFormatAttributeName = "eventIdFormat";
        public const String AppDomainIdAttributeName = "appDomainId";
        public const String AppDomainNameAttributeName = "appDomainName";
        public const String InvariantCultureAttributeName = "invariantCulture";

        /// <summary>
        /// Default milliseconds between file checks, measured against Environment.TickCount; the
        /// fileCheckInterval attribute overrides it.
        /// </summary>
        private const Int32 DefaultCheckInterval = 60000;
        private const String DefaultEventIdFormat = "D";
        private const Boolean DefaultAppDomainIdOut = false;
        private const Boolean DefaultAppDomainNameOut = false;
        /// <summary>
        /// Delay in milliseconds before the next check after an open attempt produced no writer, so
        /// a failed open is retried sooner than a normal check.
        /// </summary>
        private const Int32 ErrorCheckInterval = 3000;
        private const Int32 BufferSize = 4096;
        /// <summary>
        /// Caps both the probing of existing numbered files in FindLastFileIndex and the number of
        /// open attempts per reopen in GetWriter.
        /// </summary>
        private const Int32 RetryCount = 1000;
        private const Int32 WriteBuilderSize = 512;
        /// <summary>
        /// Indents shorter than this many spaces come from the precomputed IndentStrings table;
        /// longer ones are built on each call.
        /// </summary>
        private const Int32 IndentStringsCount = 256;

        public TextWriterTraceListener()
            : this(null, null)
        {
        }

        public TextWriterTraceListener(String initializeData)
            : this(initializeData, null)
        {
        }

        public TextWriterTraceListener(String initializeData, String name)
            : base(name)
        {
            // Kept unparsed; it is combined with Attributes only when GetSettings first needs
            // settings or when ApplySettings runs.
            this.initializeData = initializeData;
        }

        #endregion

        #region | Field |

        /// <summary>
        /// Entry n holds n spaces, so GetIndent can return an indent of length n without
        /// allocating.
        /// </summary>
        private static readonly String[] IndentStrings = InitializeIndentString();

        /// <summary>
        /// Guards settings parsing, tick count updates, and swapping or closing the output.
        /// </summary>
        private readonly Object syncRoot = new Object();
        private readonly String initializeData;
        /// <summary>
        /// Null until the first parse; volatile because GetSettings reads it outside the lock.
        /// </summary>
        private volatile Settings settings;
        /// <summary>
        /// Together with nextCheckTickCount, this bounds the window in which NeedReOpen skips all
        /// path and size checks. Both are written only while syncRoot is held.
        /// </summary>
        private Int32 latestCheckTickCount;
        private Int32 nextCheckTickCount;
        /// <summary>
        /// The currently open file. It is null before the first successful open and after Close.
        /// Flush and the GetWriter fast path read it without the lock.
        /// </summary>
        private volatile Output output;

        #endregion

        #region | Property |

        /// <summary>
        /// Every access runs GetWriter, so reading this property can itself trigger a size check or
        /// a rollover.
        /// </summary>
        protected TextWriter Writer
        {
            get { return this.GetWriter(); }
        }

        #endregion

        #region | Method |

        /// <summary>
        /// Re-parses initializeData and the current Attributes and resets the check window, so the
        /// path and size are re-evaluated on a later write.
        /// </summary>
        public virtual void ApplySettings()
        {
            this.ApplySettingsImpl();
        }

        public override void TraceData(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, Object data)
        {
            // The filter receives the single data object; a rejection returns before any
            // formatting work.
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
                return;

            // The whole record is built first and handed to the writer as one string.
            var builder = new StringBuilder(WriteBuilderSize);
            var currentSettings = this.GetSettings();
            // For source App, event type Information, id 42, format D, indent level 1 and indent
            // size 4, the header is four spaces followed by "App Information: 42 : ".
            AppendHeader(builder, source, eventType, id, currentSettings.EventIdFormat, this.IndentLevel, this.IndentSize);
            // A null data object produces an empty message line.
            builder.AppendLine(data != null ? data.ToString() : String.Empty);
            AppendFooter(builder, eventCache, this.TraceOutputOptions, currentSettings, this.IndentLevel, this.IndentSize);
            this.Write(builder.ToString());
        }

        public override void TraceData(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, params Object[] data)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
                return;

            var builder = new StringBuilder(WriteBuilderSize);
            var currentSettings = this.GetSettings();
            AppendHeader(builder, source, eventType, id, currentSettings.EventIdFormat, this.IndentLevel, this.IndentSize);
            if (data != null)
            {
                // Items are joined with a comma and a space, and a null item leaves an empty slot,
                // so {1, null, 3} becomes "1, , 3".
                for (var index = 0; index < data.Length; index++)
                {
                    if (index != 0)
                        builder.Append(", ");
                    if (data[index] != null)
                        builder.Append(data[index]);
                }
            }
            // The line break is added even when data is null, which leaves a header-only line.
            builder.AppendLine();
            AppendFooter(builder, eventCache, this.TraceOutputOptions, currentSettings, this.IndentLevel, this.IndentSize);
            this.Write(builder.ToString());
        }

        public override void TraceEvent(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, String message)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                return;

            var builder = new StringBuilder(WriteBuilderSize);
            var currentSettings = this.GetSettings();
            AppendHeader(builder, source, eventType, id, currentSettings.EventIdFormat, this.IndentLevel, this.IndentSize);
            builder.AppendLine(message);
            AppendFooter(builder, eventCache, this.TraceOutputOptions, currentSettings, this.IndentLevel, this.IndentSize);
            this.Write(builder.ToString());
        }

        public override void TraceEvent(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, String format, params Object[] args)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
                return;

            var builder = new StringBuilder(WriteBuilderSize);
            var currentSettings = this.GetSettings();
            AppendHeader(builder, source, eventType, id, currentSettings.EventIdFormat, this.IndentLevel, this.IndentSize);
            // With args present, format is expanded using the invariant culture; with no args it
            // is appended literally, so its braces are not interpreted.
            if (args != null)
                builder.AppendFormat(CultureInfo.InvariantCulture, format, args);
            else
                builder.Append(format);
            builder.AppendLine();
            AppendFooter(builder, eventCache, this.TraceOutputOptions, currentSettings, this.IndentLevel, this.IndentSize);
            this.Write(builder.ToString());
        }

        /// <summary>
        /// Returns silently when no file is configured or none could be opened. WriteIndent is the
        /// TraceListener member: it clears NeedIndent and then writes the indent through Write.
        /// </summary>
        public override void Write(String message)
        {
            var writer = this.GetWriter();
            if (writer == null)
                return;
            if (this.NeedIndent)
                this.WriteIndent();
            writer.Write(message);
        }

        public override void WriteLine(String message)
        {
            var writer = this.GetWriter();
            if (writer == null)
                return;
            if (this.NeedIndent)
                this.WriteIndent();
            writer.WriteLine(message);
            // Only WriteLine sets this flag, so the next Write or WriteLine starts with an indent.
            this.NeedIndent = true;
        }

        /// <summary>
        /// Flushes whichever output is current, without taking the lock. Output.Flush ignores
        /// ObjectDisposedException and IOException, so flushing a file that was just swapped out
        /// does not throw.
        /// </summary>
        public override void Flush()
        {
            var current = this.output;
            if (current == null)
                return;
            current.Flush();
        }

        public override void Close()
        {
            // Close does not reset the check window, so a later write reopens a file only once
            // NeedReOpen's check is due again.
            this.EnsureClose();
        }

        /// <summary>
        /// Returns a copy of the names that Settings.Parse recognizes.
        /// </summary>
        protected override String[] GetSupportedAttributes()
        {
            return Settings.GetSupportedAttributes();
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // Buffered text is flushed before the file is closed, and base.Dispose runs in
                // finally even if closing throws.
                if (disposing)
                {
                    this.Flush();
                    this.EnsureClose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static String[] InitializeIndentString()
        {
            var indents = new String[IndentStringsCount];
            for (var index = 0; index < IndentStringsCount; index++)
                indents[index] = String.Empty.PadRight(index, ' ');
            return indents;
        }

        private static void AppendHeader(StringBuilder builder, String source, TraceEventType eventType, Int32 id, String idFormat, Int32 indentLevel, Int32 indentSize)
        {
            builder.Append(GetIndent(indentLevel, indentSize));
            builder.Append(source);
            builder.Append(' ');
            builder.Append(eventType.ToString());
            builder.Append(": ");
            // Settings.Parse has already validated idFormat by formatting the number 1 with it.
            builder.Append(id.ToString(idFormat, CultureInfo.InvariantCulture));
            builder.Append(" : ");
        }

        private static void AppendFooter(StringBuilder builder, TraceEventCache eventCache, TraceOptions traceOptions, Settings settings, Int32 indentLevel, Int32 indentSize)
        {
            // Without an event cache, no footer lines are written, whatever TraceOptions requests.
            if (eventCache == null)
                return;

            // Footer lines sit one level deeper than the header; for example, level 1 with indent
            // size 4 gives 8 spaces.
            var indent = GetIndent(indentLevel + 1, indentSize);
            if ((traceOptions & TraceOptions.ProcessId) != 0)
            {
                builder.Append(indent);
                builder.Append("ProcessId=");
                builder.Append(eventCache.ProcessId);
                builder.AppendLine();
            }
            if ((traceOptions & TraceOptions.LogicalOperationStack) != 0)
            {
                builder.Append(indent);
                builder.Append("LogicalOperationStack=");
                var first = true;
                // The stack enumerates from the top down, so the innermost operation is written
                // first.
                foreach (var operation in eventCache.LogicalOperationStack)
                {
                    if (!first)
                        builder.Append(", ");
                    else
                        first = false;
                    builder.Append(operation);
                }
                builder.AppendLine();
            }
            if ((traceOptions & TraceOptions.ThreadId) != 0)
            {
                builder.Append(indent);
                builder.Append("ThreadId=");
                builder.AppendLine(eventCache.ThreadId);
            }
            // The two AppDomain lines depend on the appDomainId and appDomainName attributes, not
            // on TraceOptions.
            if (settings.AppDomainIdOut)
            {
                builder.Append(indent);
                builder.Append("AppDomainId=");
                builder.AppendLine(AppDomain.CurrentDomain.Id.ToString(CultureInfo.InvariantCulture));
            }
            if (settings.AppDomainNameOut)
            {
                builder.Append(indent);
                builder.Append("AppDomainName=");
                builder.AppendLine(AppDomain.CurrentDomain.FriendlyName);
            }
            if ((traceOptions & TraceOptions.DateTime) != 0)
            {
                builder.Append(indent);
                builder.Append("DateTime=");
                // The cached time is converted to local time and written in the round-trip "o"
                // format, which includes the offset.
                builder.AppendLine(eventCache.DateTime.ToLocalTime().ToString("o", CultureInfo.InvariantCulture));
            }
            if ((traceOptions & TraceOptions.Timestamp) != 0)
            {
                builder.Append(indent);
                builder.Append("Timestamp=");
                builder.Append(eventCache.Timestamp);
                builder.AppendLine();
            }
            if ((traceOptions & TraceOptions.Callstack) != 0)
            {
                builder.Append(indent);
                builder.Append("Callstack=");
                builder.AppendLine(eventCache.Callstack);
            }
        }

        private static String GetIndent(Int32 indentLevel, Int32 indentSize)
        {
            // Level 2 with indent size 4 gives length 8 and returns IndentStrings[8]. Level 70
            // with indent size 4 gives 280, which is past the table, so a new string is built.
            var length = indentLevel * indentSize;
            if (length >= IndentStringsCount)
                return String.Empty.PadRight(length, ' ');
            return IndentStrings[length];
        }

        private static Boolean IsExceedSize(Settings currentSettings, String path)
        {
            // A file exactly at the threshold counts as exceeded; with a threshold of 1048576, a
            // file of 1048576 bytes triggers a rollover.
            return new FileInfo(path).Length >= currentSettings.FileSizeThreshold;
        }

        private static String CreatePathBase(Settings currentSettings)
        {
            // Returns null when no path is configured or the path resolves to an empty string;
            // NeedReOpen then leaves the current output as it is.
            if (currentSettings.FilePathVariable == null)
                return null;
            // Resolution uses the culture from settings, which is null unless invariantCulture was
            // set to true.
            var resolved = ConfigurationLoader.ResolveValue(currentSettings.FilePathVariable, currentSettings.CultureInfo);
            if (String.IsNullOrEmpty(resolved))
                return null;
            // The resolved path is combined with the application base directory through
            // IOUtility.CombinePath.
            return IOUtility.CombinePath(AppDomain.CurrentDomain.BaseDirectory, resolved);
        }

        private static String CreateFilePath(String directoryName, String fileName, Int32 fileIndex, String fileExtension, Settings currentSettings)
        {
            // The index format writes a positive index as a hyphen followed by the number, and
            // zero as nothing. With name app and extension .log, index 0 gives app.log and index 2
            // gives app-2.log.
            return Path.Combine(
                directoryName,
                String.Format(
                    currentSettings.CultureInfo ?? CultureInfo.InvariantCulture,
                    "{0}{1:-0;;\"\"}{2}",
                    fileName,
                    fileIndex,
                    fileExtension));
        }

        private static Int32 FindLastFileIndex(String basePath, Settings currentSettings)
        {
            var directoryName = Path.GetDirectoryName(basePath);
            var fileName = Path.GetFileNameWithoutExtension(basePath);
            var fileExtension = Path.GetExtension(basePath);
            var lastIndex = 0;
            // Probes indexes upward and stops at the first missing file. If app.log and app-1.log
            // exist but app-2.log does not, the result is 1; if no file exists, it is 0. At most
            // RetryCount indexes are probed.
            for (var index = 0; index < RetryCount; index++)
            {
                var filePath = CreateFilePath(directoryName, fileName, index, fileExtension, currentSettings);
                if (!File.Exists(filePath))
                    break;
                lastIndex = index;
            }
            return lastIndex;
        }

        private Settings GetSettings()
        {
            // Fast path without a lock; the second null check under the lock stops two threads
            // from both parsing.
            var current = this.settings;
            if (current != null)
                return current;

            lock (this.syncRoot)
            {
                if (this.settings == null)
                    this.ApplySettingsImpl();
                return this.settings;
            }
        }

        private void ApplySettingsImpl()
        {
            lock (this.syncRoot)
            {
                this.settings = Settings.Parse(this.initializeData, this.Attributes);
                // Both tick counts are set to one tick before now, which collapses the check
                // window to a single past tick.
                this.latestCheckTickCount = this.nextCheckTickCount = Environment.TickCount - 1;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
        private TextWriter GetWriter()
        {
            String pathBase = null;
            var fileIndex = 0;
            Boolean needUpdateCheckTickCount;
            // The first NeedReOpen call runs without the lock as a cheap test. When it reports
            // nothing to reopen and no reschedule, the current output is returned at once.
            if (!this.NeedReOpen(ref pathBase, ref fileIndex, out needUpdateCheckTickCount) && !needUpdateCheckTickCount)
                return this.output;

            lock (this.syncRoot)
            {
                // Evaluated again under the lock, because another thread may already have reopened
                // the file or rescheduled the check.
                if (!this.NeedReOpen(ref pathBase, ref fileIndex, out needUpdateCheckTickCount))
                {
                    if (needUpdateCheckTickCount)
                    {
                        // No reopen is needed, so the next check is scheduled FileCheckInterval
                        // milliseconds from now.
                        this.latestCheckTickCount = Environment.TickCount;
                        this.nextCheckTickCount = this.latestCheckTickCount + this.GetSettings().FileCheckInterval;
                    }
                    return this.output;
                }

                var directoryName = Path.GetDirectoryName(pathBase);
                var fileName = Path.GetFileNameWithoutExtension(pathBase);
                var fileExtension = Path.GetExtension(pathBase);
                // If the directory cannot be created, the current output is returned without
                // rescheduling, so the next call checks again.
                if (directoryName != null && !Directory.Exists(directoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    catch
                    {
                        return this.output;
                    }
                }

                // Tries up to RetryCount consecutive indexes starting at fileIndex.
                // PrepareNewOutput returns false to move on to the next index and true to stop.
                for (Int32 index = fileIndex, lastIndex = fileIndex + RetryCount; index < lastIndex; index++)
                {
                    if (this.PrepareNewOutput(pathBase, directoryName, fileName, index, fileExtension))
                        break;
                }
            }
            return this.output;
        }

        private Boolean NeedReOpen(ref String newPathBase, ref Int32 newFileIndex, out Boolean needUpdateCheckTickCount)
        {
            var currentSettings = this.GetSettings();
            // While ThreadingUtility.IsTickBetween reports the current tick inside the window, no
            // path or size check takes place.
            if (ThreadingUtility.IsTickBetween(this.latestCheckTickCount, this.nextCheckTickCount, Environment.TickCount))
            {
                needUpdateCheckTickCount = false;
                return false;
            }

            // From here on, the caller must reschedule the check even when no reopen follows.
            needUpdateCheckTickCount = true;
            newPathBase = CreatePathBase(currentSettings);
            if (newPathBase == null)
                return false;

            var current = this.output;
            // A first open, or a changed path compared case-insensitively, resumes at the highest
            // existing numbered file instead of index 0.
            if (current == null || !String.Equals(newPathBase, current.PathBase, StringComparison.OrdinalIgnoreCase))
            {
                newFileIndex = FindLastFileIndex(newPathBase, currentSettings);
                return true;
            }

            // A threshold of 0 disables size rollover. The writer is flushed first so that the
            // file length includes buffered text.
            if (currentSettings.FileSizeThreshold > 0L)
            {
                current.Flush();
                if (IsExceedSize(currentSettings, current.Path))
                {
                    // Rollover continues at the next index; a full app-1.log leads to app-2.log.
                    newFileIndex = current.FileIndex + 1;
                    return true;
                }
            }
            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
        private Boolean PrepareNewOutput(String pathBase, String directoryName, String fileName, Int32 fileIndex, String fileExtension)
        {
            var currentSettings = this.GetSettings();
            TextWriter writer = null;
            var filePath = CreateFilePath(directoryName, fileName, fileIndex, fileExtension, currentSettings);
            try
            {
                // Opens in append mode with the configured encoding and a buffer of 4096
                // characters, so existing content is kept.
                writer = new StreamWriter(filePath, true, currentSettings.FileEncoding, BufferSize);
                // A file already at or above the threshold is closed again and skipped, which
                // makes GetWriter try the next index.
                if (currentSettings.FileSizeThreshold > 0L && IsExceedSize(currentSettings, filePath))
                {
                    try
                    {
                        writer.Dispose();
                    }
                    finally
                    {
                        writer = null;
                    }
                    return false;
                }
                return true;
            }
            catch (IOException)
            {
                // An IOException, such as a file held open by another process, moves on to the
                // next index.
                return false;
            }
            catch
            {
                // Any other exception stops the loop. writer stays null, so the finally block
                // keeps the old output and schedules a retry after ErrorCheckInterval.
                return true;
            }
            finally
            {
                // Runs on every outcome and records when this attempt happened.
                this.latestCheckTickCount = Environment.TickCount;
                if (writer != null)
                {
                    var previous = this.output;
                    this.nextCheckTickCount = this.latestCheckTickCount + currentSettings.FileCheckInterval;
                    // The new output is published before the previous one is disposed.
                    this.output = new Output(writer, pathBase, filePath, fileIndex);
                    if (previous != null)
                        previous.Dispose();
                }
                else
                {
                    // After an attempt without a writer, the next check comes after
                    // ErrorCheckInterval instead of the normal interval.
                    this.nextCheckTickCount = this.latestCheckTickCount + ErrorCheckInterval;
                }
            }
        }

        private void EnsureClose()
        {
            lock (this.syncRoot)
            {
                var current = this.output;
                if (current == null)
                    return;
                // The field is cleared before disposing, so code that reads it afterwards gets
                // null instead of a closed writer.
                this.output = null;
                current.Dispose();
            }
        }

        #endregion

        #region | Nested Type |

        /// <summary>
        /// Bundles an open writer with the path base it came from, its actual file path and its
        /// index, so NeedReOpen can compare the configured path and compute the next index.
        /// </summary>
        [DebuggerDisplay("{path}")]
        private sealed class Output : IDisposable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TextWriter writer;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String pathBase;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String path;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Int32 fileIndex;

            internal Output(TextWriter writer, String pathBase, String path, Int32 fileIndex)
            {
                this.writer = writer;
                this.pathBase = pathBase;
                this.path = path;
                this.fileIndex = fileIndex;
            }

            internal TextWriter Writer
            {
                get { return this.writer; }
            }

            internal String PathBase
            {
                get { return this.pathBase; }
            }

            internal String Path
            {
                get { return this.path; }
            }

            internal Int32 FileIndex
            {
                get { return this.fileIndex; }
            }

            /// <summary>
            /// Lets a null Output convert to a null TextWriter, which is how GetWriter returns
            /// this.output as its TextWriter result.
            /// </summary>
            public static implicit operator TextWriter(Output output)
            {
                if (output == null)
                    return null;
                return output.Writer;
            }

            /// <summary>
            /// Flushes while ignoring disposal and I/O errors, then closes the writer.
            /// </summary>
            public void Dispose()
            {
                this.Flush();
                this.writer.Close();
            }

            internal void Flush()
            {
                try
                {
                    this.writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// A snapshot of the parsed configuration with read-only fields; ApplySettingsImpl replaces
        /// the whole instance instead of changing it.
        /// </summary>
        private sealed class Settings
        {
            private static readonly String[] SupportedAttributes = new String[]
            {
                FilePathAttributeName,
                FileEncodingAttributeName,
                FileSizeThresholdAttributeName,
                FileCheckIntervalAttributeName,
                EventIdFormatAttributeName,
                AppDomainIdAttributeName,
                AppDomainNameAttributeName,
                InvariantCultureAttributeName,
            };

            /// <summary>
            /// UTF-8 without a byte order mark, with replacement fallbacks so unencodable text is
            /// replaced instead of throwing.
            /// </summary>
            private static readonly Encoding DefaultFileEncoding = InitializeFileEncoding();

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly VariableString filePathVariable;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Encoding fileEncoding;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Int64 fileSizeThreshold;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Int32 fileCheckInterval;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly String eventIdFormat;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Boolean appDomainIdOut;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Boolean appDomainNameOut;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly CultureInfo cultureInfo;

            private Settings(VariableString filePathVariable, Encoding fileEncoding, Int64 fileSizeThreshold, Int32 fileCheckInterval, String eventIdFormat, Boolean appDomainIdOut, Boolean appDomainNameOut, CultureInfo cultureInfo)
            {
                this.filePathVariable = filePathVariable;
                this.fileEncoding = fileEncoding;
                this.fileSizeThreshold = fileSizeThreshold;
                this.fileCheckInterval = fileCheckInterval;
                this.eventIdFormat = eventIdFormat;
                this.appDomainIdOut = appDomainIdOut;
                this.appDomainNameOut = appDomainNameOut;
                this.cultureInfo = cultureInfo;
            }

            internal VariableString FilePathVariable
            {
                get { return this.filePathVariable; }
            }

            internal Encoding FileEncoding
            {
                get { return this.fileEncoding; }
            }

            internal Int64 FileSizeThreshold
            {
                get { return this.fileSizeThreshold; }
            }

            internal Int32 FileCheckInterval
            {
                get { return this.fileCheckInterval; }
            }

            internal String EventIdFormat
            {
                get { return this.eventIdFormat; }
            }

            internal Boolean AppDomainIdOut
            {
                get { return this.appDomainIdOut; }
            }

            internal Boolean AppDomainNameOut
            {
                get { return this.appDomainNameOut; }
            }

            internal CultureInfo CultureInfo
            {
                get { return this.cultureInfo; }
            }

            internal static String[] GetSupportedAttributes()
            {
                return (String[])SupportedAttributes.Clone();
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
            internal static Settings Parse(String initializeData, StringDictionary attributes)
            {
                // Each value starts at its default, and an attribute that is missing or invalid
                // leaves that default in place.
                VariableString filePathVariable = null;
                var fileEncoding = DefaultFileEncoding;
                var fileSizeThreshold = 0L;
                var fileCheckInterval = DefaultCheckInterval;
                var eventIdFormat = DefaultEventIdFormat;
                var appDomainIdOut = DefaultAppDomainIdOut;
                var appDomainNameOut = DefaultAppDomainNameOut;
                CultureInfo cultureInfo = null;

                // initializeData passes through VariableString.Escape, while the filePath
                // attribute below is used as written.
                if (initializeData != null)
                    filePathVariable = new VariableString(VariableString.Escape(initializeData));

                foreach (DictionaryEntry entry in attributes)
                {
                    var key = (String)entry.Key;
                    var value = (String)entry.Value;

                    if (String.Equals(key, FilePathAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            filePathVariable = new VariableString(value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (String.Equals(key, FileEncodingAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Unknown encoding names raise ArgumentException and are ignored; a
                            // recognized encoding is also given replacement fallbacks.
                            fileEncoding = Encoding.GetEncoding(value, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                    else if (String.Equals(key, FileSizeThresholdAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        Int64 size;
                        // Parsed by TextUtility.TryParseSize with the invariant culture. Negative
                        // sizes are rejected, and 0 keeps size rollover off.
                        if (TextUtility.TryParseSize(value, CultureInfo.InvariantCulture, out size) && size >= 0L)
                            fileSizeThreshold = size;
                    }
                    else if (String.Equals(key, FileCheckIntervalAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        Int32 interval;
                        // Accepts thousands separators in the invariant culture, such as 120,000.
                        // Negatives are rejected, 0 is accepted, and values above 0x3FFFFFFF are
                        // capped to it.
                        if (Int32.TryParse(value, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out interval) && interval >= 0)
                            fileCheckInterval = interval > 0x3FFFFFFF ? 0x3FFFFFFF : interval;
                    }
                    else if (String.Equals(key, EventIdFormatAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Formatting the number 1 tests the format string; an invalid string
                            // throws, and the default D stays.
                            1.ToString(value, CultureInfo.InvariantCulture);
                            eventIdFormat = value;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (String.Equals(key, AppDomainIdAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        Boolean flag;
                        if (Boolean.TryParse(value, out flag))
                            appDomainIdOut = flag;
                    }
                    else if (String.Equals(key, AppDomainNameAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        Boolean flag;
                        if (Boolean.TryParse(value, out flag))
                            appDomainNameOut = flag;
                    }
                    else if (String.Equals(key, InvariantCultureAttributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        Boolean flag;
                        // Only true sets the invariant culture; false or an unparsable value
                        // leaves the culture null.
                        if (Boolean.TryParse(value, out flag) && flag)
                            cultureInfo = CultureInfo.InvariantCulture;
                    }
                }

                return new Settings(filePathVariable, fileEncoding, fileSizeThreshold, fileCheckInterval, eventIdFormat, appDomainIdOut, appDomainNameOut, cultureInfo);
            }

            private static Encoding InitializeFileEncoding()
            {
                // The clone is given replacement fallbacks for both encoding and decoding.
                var encoding = (Encoding)new UTF8Encoding(false).Clone();
                encoding.EncoderFallback = EncoderFallback.ReplacementFallback;
                encoding.DecoderFallback = DecoderFallback.ReplacementFallback;
                return encoding;
            }
        }

        #endregion
    }
}
