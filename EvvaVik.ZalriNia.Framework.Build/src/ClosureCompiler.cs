#define CODE_ANALYSIS

namespace EvvaVik.ZalriNia.Framework.Build {

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;

    /// <summary>
    /// Runs <a href="http://code.google.com/closure/compiler/">Google Closure Compiler</a> using java.
    /// <para>
    /// You can download the Closure Compiler latest version from <a href="http://code.google.com/closure/compiler/docs/gettingstarted_app.html">Getting Started - "Closure Compiler Application"</a>.
    /// </para>
    /// </summary>
    public class ClosureCompiler : Task {

        /// <summary>
        /// Regular expression for the error line first.
        /// </summary>
        private static readonly Regex ErrorFirstLineRegex = new Regex(@"^(?<path>([A-Z]:)?[^:]+):(?<line>[\d]+):((?<column>[\d]+):)?[\s]*(?<type>ERROR|WARNING)[\s]+-[\s]+(?<message>.*)", RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

        /// <summary>
        /// Regular expression for the error column line.
        /// </summary>
        private static readonly Regex ColumnArrowLineRegex = new Regex(@"^[\s]*\^$", RegexOptions.Compiled);

        /// <summary>
        /// Gets input source files.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem[] sources;

        /// <summary>
        /// Gets output target files.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem[] outputs;

        /// <summary>
        /// Gets jar file path.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem jar;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClosureCompiler" /> class.
        /// </summary>
        public ClosureCompiler() {
        }

        /// <summary>
        /// Gets or sets input source files.
        /// </summary>
        [Required]
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidReturningArraysOnPropertiesRule", Justification = "OK. Must array.")]
        public ITaskItem[] Sources {
            get { return this.sources; }
            set { this.sources = value; }
        }

        /// <summary>
        /// Gets or sets output target files.
        /// </summary>
        [Required]
        [Output]
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidReturningArraysOnPropertiesRule", Justification = "OK. Must array.")]
        public ITaskItem[] Outputs {
            get { return this.outputs; }
            set { this.outputs = value; }
        }

        /// <summary>
        /// Gets or sets jar file path.
        /// </summary>
        [Required]
        public ITaskItem Jar {
            get { return this.jar; }
            set { this.jar = value; }
        }

        /// <summary>
        /// Runs Google Closure Compiler.
        /// </summary>
        /// <returns>
        /// <see langword="True" /> if the task successfully executed, otherwise <see langword="false" />.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK.")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "OK, Ignore invalid lineNo.")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe process access.")]
        public override bool Execute() {
            // Sources and Outputs are paired by index, so the counts must match; a null array
            // counts as zero, so two null arrays pass here and reach the empty check below.
            if (ClosureCompiler.GetItemCount(this.sources) != ClosureCompiler.GetItemCount(this.outputs)) {
                // The arguments go in the order name, count, name, count, so each name fills the
                // resource placeholder beside its own count.
                Log.LogError(Properties.Resources.Log_ClosureCompiler_InvalidSourcesAndOutputs, "Outputs", ClosureCompiler.GetItemCount(this.outputs), "Sources", ClosureCompiler.GetItemCount(this.sources));
                return false;
            }
            else if (ClosureCompiler.GetItemCount(this.sources) == 0) {
                // No sources means nothing to compile; returning before the loop also keeps the
                // null sources array from being dereferenced.
                return true;
            }

            bool hasError = false;
            for (int i = 0; i < this.sources.Length; i++) {
                string sourcePath = this.sources[i].ItemSpec;
                string outputPath = this.outputs[i].ItemSpec;

                // A missing source is logged and marked as a failure, but the loop goes on so that
                // every other pair is still compiled and reported in one run.
                if (!File.Exists(sourcePath)) {
                    Log.LogError(Properties.Resources.Log_ClosureCompiler_ResourceNotFound, sourcePath);
                    hasError = true;
                    continue;
                }
                // This is an incremental build check: the source is skipped when its output exists
                // and is not older than it.
                if (!ClosureCompiler.ShouldCompile(sourcePath, outputPath)) {
                    continue;
                }

                // Only the parent folder is created here. The file itself is written by the
                // compiler. An empty directory name means a bare file name relative to the working
                // directory, so there is nothing to create.
                if (!File.Exists(outputPath)) {
                    string outputDirPath = Path.GetDirectoryName(outputPath);
                    if (!String.IsNullOrEmpty(outputDirPath) && !Directory.Exists(outputDirPath)) {
                        Directory.CreateDirectory(outputDirPath);
                    }
                }

                Log.LogMessage(MessageImportance.Normal, Properties.Resources.Log_ClosureCompiler_Compile, sourcePath, outputPath);

                // The source map path comes from the output path by swapping the extension. For
                // example, "out/app.min.js" gives "out/app.min.map". The compiler writes that file
                // as well.
                ProcessStartInfo info = new ProcessStartInfo("java", String.Format(CultureInfo.InvariantCulture, "-jar \"{0}\" --js \"{1}\" --js_output_file \"{2}\" --create_source_map \"{3}\"", this.jar.ItemSpec, sourcePath, outputPath, Path.ChangeExtension(outputPath, "map")));
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.CreateNoWindow = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                // This collects stderr lines that come before the first recognised "path:line:
                // ERROR|WARNING - msg" header. It stays null until such a line arrives.
                List<string> pendingLines = null;
                using (Process process = Process.Start(info)) {
                    string line;
                    CompilerOutput compilerOutput = null;

                    // Stderr is read to the end before stdout is read. If the process fills the
                    // stdout pipe buffer first, both sides can block, so the order of the two
                    // reads matters.
                    while ((line = process.StandardError.ReadLine()) != null) {
                        if (line.Length == 0) {
                            continue;
                        }
                        // A new header ends the entry before it, so that entry is logged first.
                        // Each CompilerOutput is written exactly once: here, or after the loop.
                        Match match = ClosureCompiler.ErrorFirstLineRegex.Match(line);
                        if (match.Success) {
                            if (compilerOutput != null) {
                                compilerOutput.Write();
                            }
                            GroupCollection groups = match.Groups;
                            int tmp;
                            // If the line number fails to parse, it falls back to 0 and the
                            // message is still logged, with no position.
                            int lineNumber = Int32.TryParse(groups["line"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out tmp) ? tmp : 0;
                            int columnNumber = 0;
                            if (groups["column"].Success) {
                                columnNumber = Int32.TryParse(groups["column"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out tmp) ? tmp : 0;
                            }
                            // Text that came before this first header is flushed as one warning
                            // against the source file, so it is not mixed into this entry.
                            if (pendingLines != null) {
                                this.Log.LogWarning(null, null, null, sourcePath, 0, 0, 0, 0, String.Join("\n", pendingLines.ToArray()));
                                pendingLines = null;
                            }
                            compilerOutput = new CompilerOutput(this.Log, groups["path"].Value, lineNumber, columnNumber, groups["type"].Value, groups["message"].Value);
                            continue;
                        }
                        else if (compilerOutput == null) {
                            if (pendingLines == null) {
                                pendingLines = new List<string>();
                            }
                            pendingLines.Add(line);
                            continue;
                        }
                        else if (compilerOutput.ColumnNumber > 0) {
                            compilerOutput.AppendMessageLine(line);
                            continue;
                        }

                        // The compiler prints the source line and then a line with only spaces and
                        // a '^' under the fault. The caret line's length becomes the column, which
                        // is 1-based. For example, "    ^" gives column 5.
                        Match columnArrowMatch = ClosureCompiler.ColumnArrowLineRegex.Match(line);
                        if (!columnArrowMatch.Success) {
                            compilerOutput.AppendMessageLine(line);
                        }
                        else {
                            compilerOutput.ColumnNumber = line.Length;
                        }
                    }
                    // The last entry has no following header to flush it, so it is written here.
                    if (compilerOutput != null) {
                        compilerOutput.Write();
                    }

                    // Stdout is read only after stderr reaches its end, and before WaitForExit, so
                    // the exit wait cannot stall on an undrained pipe.
                    string standardOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // Success needs both a zero exit code and an output file that exists. In that
                    // case leftover text is only a warning.
                    if (process.ExitCode == 0 && File.Exists(outputPath)) {
                        if (pendingLines != null) {
                            this.Log.LogWarning(null, null, null, sourcePath, 0, 0, 0, 0, String.Join("\n", pendingLines.ToArray()));
                        }
                        if (!String.IsNullOrEmpty(standardOutput)) {
                            this.Log.LogWarning(null, null, null, sourcePath, 0, 0, 0, 0, standardOutput);
                        }
                        continue;
                    }

                    // On failure, the same leftover text becomes an error, and any partial output
                    // is deleted so the next run's timestamp check does not treat it as up to
                    // date.
                    if (pendingLines != null) {
                        this.Log.LogError(null, null, null, sourcePath, 0, 0, 0, 0, String.Join("\n", pendingLines.ToArray()));
                    }
                    if (!String.IsNullOrEmpty(standardOutput)) {
                        this.Log.LogError(null, null, null, sourcePath, 0, 0, 0, 0, standardOutput);
                    }
                    try {
                        File.Delete(outputPath);
                    }
                    catch (Exception e) {
                        // A failed delete is logged, but it does not hide the compile failure;
                        // hasError is still set below.
                        Log.LogErrorFromException(e, false, false, sourcePath);
                    }
                    hasError = true;
                }
            }

            return !hasError;
        }

        /// <summary>
        /// Gets count of <see cref="ITaskItem"/>.
        /// </summary>
        /// <param name="items">The collection of <see cref="ITaskItem"/>.</param>
        /// <returns>The number of elements contained in the <see cref="ITaskItem"/>.</returns>
        private static int GetItemCount(ITaskItem[] items) {
            return items == null ? 0 : items.Length;
        }

        /// <summary>
        /// Returns a value indicating whether to compile from the source file.
        /// </summary>
        /// <param name="sourceFilePath">The full path of the source file.</param>
        /// <param name="outputFilePath">The full path of the output file.</param>
        /// <returns><see langword="True" /> if the source file should be compile; otherwise <see langword="false"/>.</returns>
        private static bool ShouldCompile(string sourceFilePath, string outputFilePath) {
            // A missing output always triggers a compile. Otherwise the source must be strictly
            // newer, so equal timestamps count as up to date.
            if (!File.Exists(outputFilePath)) {
                return true;
            }
            return File.GetLastWriteTime(sourceFilePath) > File.GetLastWriteTime(outputFilePath);
        }

        /// <summary>
        /// Represents an compiler output.
        /// </summary>
        private sealed class CompilerOutput {

            /// <summary>
            /// The task logging helper.
            /// </summary>
            private readonly TaskLoggingHelper log;

            /// <summary>
            /// The error or warning source file path.
            /// </summary>
            private readonly string path;

            /// <summary>
            /// The error or warning line number.
            /// </summary>
            private readonly int lineNumber;

            /// <summary>
            /// The error or warning message type.
            /// </summary>
            private readonly string type;

            /// <summary>
            /// Gets error or warning detail message.
            /// </summary>
            private string message;

            /// <summary>
            /// Gets or sets the error or warning column number.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int columnNumber;

            /// <summary>
            /// Initializes a new instance of the <see cref="CompilerOutput" /> class.
            /// </summary>
            /// <param name="log">The log.</param>
            /// <param name="path">The path.</param>
            /// <param name="lineNumber">The line number.</param>
            /// <param name="columnNumber">The column number.</param>
            /// <param name="type">The type.</param>
            /// <param name="message">The message.</param>
            internal CompilerOutput(TaskLoggingHelper log, string path, int lineNumber, int columnNumber, string type, string message) {
                this.log = log;
                this.path = path;
                this.lineNumber = lineNumber;
                this.columnNumber = columnNumber;
                this.type = type;
                this.message = message;
            }

            /// <summary>
            /// Gets or sets the error or warning column number.
            /// </summary>
            internal int ColumnNumber {
                get { return this.columnNumber; }
                set { this.columnNumber = value; }
            }

            /// <summary>
            /// Appends a message to the next line.
            /// </summary>
            /// <param name="value">The message to append.</param>
            internal void AppendMessageLine(string value) {
                this.message = this.message + "\n" + value;
            }

            /// <summary>
            /// Writes a log-message.
            /// </summary>
            internal void Write() {
                // Any type other than WARNING is logged as an error. The header regex lets only
                // ERROR or WARNING through, in any letter case.
                if (this.type.Equals("WARNING", StringComparison.OrdinalIgnoreCase)) {
                    this.log.LogWarning(null, null, null, this.path, this.lineNumber, this.columnNumber, 0, 0, this.message);
                }
                else {
                    this.log.LogError(null, null, null, this.path, this.lineNumber, this.columnNumber, 0, 0, this.message);
                }
            }
        }
    }
}
