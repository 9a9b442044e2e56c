/*
 * Writes debug traces for database commands: one path records the command text and its template
 * blocks, the other records elapsed time. Both build a MultilineTraceStringBuilder tagged with the
 * event's counter and send it to the data debug log. Any exception raised while building a trace
 * is caught and written as a trace warning, so logging never throws to the caller. Whether the
 * command text shows parameter values is read once from app settings into a static flag.
 */
namespace EvvaVik.ZalriNia.Framework.Data.Common {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Properties;

    internal static class CommonDbDebugging {
        private const string ExpandParameterSettingName = "EvvaVik.ZalriNia.Framework.Data.ExpandParameter";

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging.")]
        public static void Log(ICommonDbUtility utility, ICommonDbCommand command, CommandEventArgs e) {
            // Failures while building the trace, such as a throwing provider utility, are
            // swallowed here so the database call that triggered logging is not aborted.
            try {
                LogCommand(utility, command, e);
            }
            catch (Exception ex) {
                LogException(ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging.")]
        public static void Log(ICommonDbUtility utility, ICommonDbCommand command, CommandEventArgs e, TimeSpan time) {
            try {
                LogTimeSpan(utility, command, e, time);
            }
            catch (Exception ex) {
                LogException(ex);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "OK, `utility' is not use.")]
        public static void LogTimeSpan(ICommonDbUtility utility, ICommonDbCommand command, CommandEventArgs e, TimeSpan time) {
            // The command entry carries the same e.Counter, so a timing entry can be matched to
            // the command entry with that counter.
            MultilineTraceStringBuilder builder = new MultilineTraceStringBuilder(Resources.Log_Data_CommonDbDebugging_CommandTraceTag, e.Counter, Resources.Log_Data_CommonDbDebugging_TimeSpanHeader, true);

            builder.Append(Resources.Log_Data_CommonDbDebugging_CommandSourceKey, e.SourceName);
            // A command without a statement logs only its source and time.
            if (command.SqlStatement != null) {
                builder.Append(Resources.Log_Data_CommonDbDebugging_StatementNameKey, command.SqlStatement.Name);
            }
            builder.Append(Resources.Log_Data_CommonDbDebugging_CommandTraceTimeKey, time);

            Logging.Data.Debug(Logging.DataCommonDbDebuggingLogTimeSpan, builder.ToString());
        }

        public static IDictionary<string, string> GetParameterLiterals(ICommonDbUtility utility, ICommonDbCommand command) {
            return utility.GetParameterLiterals(command);
        }

        private static void LogCommand(ICommonDbUtility utility, ICommonDbCommand command, CommandEventArgs e) {
            MultilineTraceStringBuilder builder = new MultilineTraceStringBuilder(Resources.Log_Data_CommonDbDebugging_CommandTraceTag, e.Counter, Resources.Log_Data_CommonDbDebugging_CommandHeader, true);

            builder.Append(Resources.Log_Data_CommonDbDebugging_CommandSourceKey, e.SourceName);
            if (command.SqlStatement != null) {
                builder.Append(Resources.Log_Data_CommonDbDebugging_StatementNameKey, command.SqlStatement.Name);
                // Each template block is logged as one line, showing which template variable
                // received which statement text.
                foreach (SqlStatementBlock block in command.SqlStatement.SqlStatementOption) {
                    builder.Append(Resources.Log_Data_CommonDbDebugging_SqlTemplateVariableKey, Utility.Format(Resources.Log_Data_CommonDbDebugging_SqlTemplateVariableValue, block.Identity.Key, block.Statement.Value));
                }
            }
            // When ExpandParameter is true, the provider utility renders the statement with
            // parameter values; otherwise the raw text with its placeholders is logged.
            builder.Append(Resources.Log_Data_CommonDbDebugging_CommandTextKey, ExpandParameter ? utility.GetSqlStatement(command) : command.CommandText);

            Logging.Data.Debug(Logging.DataCommonDbDebuggingLogCommand, builder.ToString());
        }

        private static void LogException(Exception ex) {
            Logging.Data.Warning(LoggingTargets.Trace, Logging.DataCommonDbDebuggingLogException, Resources.Log_Data_CommonDbDebugging_ErrorOccurred, ex);
        }

        /// <summary>
        /// Defaults to true: a missing or empty setting, or one bool.TryParse rejects such as
        /// "yes", gives true. Only a parsable "false", in any letter case, turns expansion off.
        /// </summary>
        private static bool InitializeExpandParameter() {
            string value = ConfigurationLoader.AppSettings[ExpandParameterSettingName];
            if (string.IsNullOrEmpty(value)) {
                return true;
            }
            bool result;
            if (bool.TryParse(value, out result)) {
                return result;
            }
            return true;
        }

        /// <summary>
        /// Evaluated once at type initialization, so later changes to the setting are not picked up
        /// by this class.
        /// </summary>
        private static readonly bool ExpandParameter = InitializeExpandParameter();
    }
}
