/*
 * Stands in for the MSBuild engine in task tests. Errors and warnings are appended to public lists
 * in the order they are logged, while messages and custom events are dropped.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Build
{
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Build.Framework;

    /// <summary>A build engine that records the errors and warnings that a task logs.</summary>
    public class RecordingBuildEngine : IBuildEngine
    {
        public readonly List<BuildErrorEventArgs> Errors = new List<BuildErrorEventArgs>();
        public readonly List<BuildWarningEventArgs> Warnings = new List<BuildWarningEventArgs>();

        /// <summary>
        /// Returning false tells a task that an error should not be treated as a warning.
        /// </summary>
        public bool ContinueOnError { get { return false; } }
        public int LineNumberOfTaskNode { get { return 0; } }
        public int ColumnNumberOfTaskNode { get { return 0; } }
        /// <summary>
        /// A fixed project name, for tasks that put it into what they log.
        /// </summary>
        public string ProjectFileOfTaskNode { get { return "test.proj"; } }

        /// <summary>
        /// Nested project builds are not supported, so every request reports failure.
        /// </summary>
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            return false;
        }

        public void LogCustomEvent(CustomBuildEventArgs e) { }
        public void LogErrorEvent(BuildErrorEventArgs e) { this.Errors.Add(e); }
        public void LogWarningEvent(BuildWarningEventArgs e) { this.Warnings.Add(e); }
        public void LogMessageEvent(BuildMessageEventArgs e) { }
    }
}
