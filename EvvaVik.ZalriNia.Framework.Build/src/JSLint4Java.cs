#define CODE_ANALYSIS

namespace EvvaVik.ZalriNia.Framework.Build {

    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;

    /// <summary>
    /// Runs <a href="http://code.google.com/p/jslint4java/">JSLint 4 Java</a> using java.
    /// <para>
    /// jslint4java is a project that customizes version of <a href="http://www.jslint.com/">JSLint</a> for using java.
    /// The output JavaScript to compile using <a href="http://code.google.com/closure/compiler/">Google Closure Compiler</a>.
    /// </para>
    /// <para>
    /// See also the <code>closure_js_strict.js</code> file that exists in the <code>ZalriNia.Framework.Build/tools/jslint4java-1.3.1/core/src/jslint4java</code> directory.
    /// </para>
    /// <para>For closure compiler recommended is value of option as follows.</para>
    /// <para>-opt=1 -eqeqeqm=1 -widem=1 -strictm=1 -undefm=1</para>
    /// </summary>
    public class JSLint4Java : Task {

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
        /// Gets jslint4java option.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string options;

        /// <summary>
        /// Initializes a new instance of the <see cref="JSLint4Java" /> class.
        /// </summary>
        public JSLint4Java() {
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
        /// Gets or sets jslint4java option.
        /// </summary>
        public string Options {
            get { return this.options; }
            set { this.options = value; }
        }

        /// <summary>
        /// Runs JSLint4Java.
        /// </summary>
        /// <returns>
        /// <see langword="True" /> if the task successfully executed, otherwise <see langword="false" />.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK.")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "OK, Ignore invalid lineNo.")]
        [FileIOPermission(SecurityAction.LinkDemand)]
        public override bool Execute() {
            // Outputs is optional. When it is empty, each file's lint output goes to the build log
            // as warnings instead of to a file.
            int outputCount = JSLint4Java.GetItemCount(this.outputs);

            // When Outputs is given, it must pair one to one with Sources by index.
            if (outputCount > 0 && JSLint4Java.GetItemCount(this.sources) != outputCount) {
                Log.LogError(Properties.Resources.Log_JSLint4Java_InvalidSourcesAndOutputs, "Outputs", outputCount, "Sources", JSLint4Java.GetItemCount(this.sources));
                return false;
            }
            else if (JSLint4Java.GetItemCount(this.sources) == 0) {
                return true;
            }

            // The jar is checked once before the loop, so a bad path gives one error instead of
            // one per source.
            if (!File.Exists(this.jar.ItemSpec)) {
                Log.LogError(Properties.Resources.Log_JSLint4Java_JarFileNotFound, this.jar.ItemSpec);
                return false;
            }

            bool hasError = false;
            for (int i = 0; i < this.sources.Length; i++) {
                // A false return means jslint4java rejected the options or wrote to stderr. Every
                // later file would fail the same way, so the loop stops.
                if (!this.Execute(this.sources[i].ItemSpec, outputCount > 0 ? this.outputs[i].ItemSpec : null, ref hasError)) {
                    break;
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
        /// Execute jslint4java.
        /// </summary>
        /// <param name="sourcePath">The full path of the source file.</param>
        /// <param name="outputPath">The full path of the output file. May be string.null to ignore.</param>
        /// <param name="hasError">Returns <see langword="true" /> if the error occurred, otherwise <see langword="false" />.</param>
        /// <returns><see langword="True" /> for normal termination, <see langword="false" /> for interruption.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "OK, Invalid detect.", Target = "new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.Read)")]
        [FileIOPermission(SecurityAction.LinkDemand)]
        private bool Execute(string sourcePath, string outputPath, ref bool hasError) {
            if (!File.Exists(sourcePath)) {
                Log.LogError(Properties.Resources.Log_JSLint4Java_ResourceNotFound, sourcePath);
                hasError = true;
                // A missing source still returns true, so the remaining files are linted; only
                // hasError records the failure.
                return true;
            }
            Log.LogMessage(MessageImportance.Normal, Properties.Resources.Log_JSLint4Java_Analyze, sourcePath);

            // Options is placed into the command line unquoted, so it may hold several
            // space-separated switches. A null value formats as an empty string.
            ProcessStartInfo info = new ProcessStartInfo("java", String.Format(CultureInfo.InvariantCulture, "-jar \"{0}\" {1} \"{2}\"", this.jar.ItemSpec, this.options, sourcePath));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.ErrorDialog = false;
            info.WindowStyle = ProcessWindowStyle.Hidden;

            if (outputPath != null && !File.Exists(outputPath)) {
                string outputDirPath = Path.GetDirectoryName(outputPath);
                if (!String.IsNullOrEmpty(outputDirPath) && !Directory.Exists(outputDirPath)) {
                    Directory.CreateDirectory(outputDirPath);
                }
            }

            // FileMode.Create truncates any existing report before the process starts, so a run
            // that is stopped early leaves an empty or partial file, not a stale one.
            using (FileStream outputStream = outputPath != null ? new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.Read) : null) {
                using (StreamWriter outputWriter = outputStream != null ? new StreamWriter(outputStream, Encoding.UTF8) : null) {
                    using (Process process = Process.Start(info)) {
                        // Stderr is collected on a separate thread while stdout is drained, and both before WaitForExit.
                        string errorText = null;
                        Thread errorThread = new Thread(delegate() { errorText = process.StandardError.ReadToEnd(); });
                        errorThread.Start();
                        bool outputCompleted = this.ReadAllFromStandardOutput(process, outputWriter, ref hasError);
                        if (!outputCompleted) {
                            process.StandardOutput.ReadToEnd();
                        }
                        errorThread.Join();
                        if (!outputCompleted) {
                            return false;
                        }
                        if (!this.ReadAllFromStandardError(errorText, sourcePath, ref hasError)) {
                            return false;
                        }

                        process.WaitForExit();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a line of characters from jslint4java standard output stream.
        /// </summary>
        /// <param name="process">The jslint4java process.</param>
        /// <param name="outputWriter">The output writer.</param>
        /// <param name="hasError">Returns <see langword="true" /> if the error occurred, otherwise <see langword="false" />.</param>
        /// <returns>
        /// <see langword="True" /> for normal termination, <see langword="false" /> for interruption.
        /// </returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "OK, Direct output LogWarning.")]
        private bool ReadAllFromStandardOutput(Process process, StreamWriter outputWriter, ref bool hasError) {
            string value = process.StandardOutput.ReadLine();
            if (value == null) {
                return true;
            }
            else if (value.StartsWith("Usage: jslint4java", StringComparison.Ordinal)) {
                Log.LogError(Properties.Resources.Log_JSLint4Java_InvalidOptions, this.options);
                hasError = true;
                return false;
            }

            do {
                if (outputWriter != null) {
                    outputWriter.WriteLine(value);
                }
                else {
                    Log.LogWarning("{0}", value);
                }
                value = process.StandardOutput.ReadLine();
            } while (value != null);

            return true;
        }

        /// <summary>
        /// Reads the lines of the jslint4java standard error text.
        /// </summary>
        /// <param name="errorText">The standard error text of the jslint4java run.</param>
        /// <param name="sourcePath">The source path to call as a message when the error is output.</param>
        /// <param name="hasError">Returns <see langword="true" /> if the error occurred, otherwise <see langword="false" />.</param>
        /// <returns>
        /// <see langword="True" /> for normal termination, <see langword="false" /> for interruption.
        /// </returns>
        private bool ReadAllFromStandardError(string errorText, string sourcePath, ref bool hasError) {
            bool hasErrorLine = false;
            string line;
            StringReader errorReader = new StringReader(errorText);
            while ((line = errorReader.ReadLine()) != null) {
                // Leading blank lines are skipped. After the first real stderr line, blank lines
                // are logged too, so multi-line messages keep their shape.
                if (!hasErrorLine && String.IsNullOrEmpty(line)) {
                    continue;
                }
                hasError = true;
                hasErrorLine = true;
                Log.LogError(null, null, null, sourcePath, 0, 0, 0, 0, line);
            }
            // Any stderr output marks the task as failed and stops the remaining sources.
            return !hasErrorLine;
        }
    }
}
