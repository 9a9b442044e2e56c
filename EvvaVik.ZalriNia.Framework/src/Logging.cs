/*
 * Holds the framework's numeric event ids and one logger for each area. The ids are integer
 * constants grouped by area, with a hundreds range for each area. The loggers are static read-only
 * LoggingHelper instances, created once when the class is first used. Each logger's name joins the
 * shared prefix with its area, so code logs through the field for its area together with an id
 * from that area's range.
 */
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// Logging.
    /// </summary>
    internal static class Logging
    {
        #region Constants
        #region Framework
        /// <summary>
        /// Data ids run from 1101 to 1182, and each block of tens covers one source; for example,
        /// 1121 to 1125 cover the SQL template's load, dispose, rebuild and catch events. A new id
        /// belongs in the free slot of its block. No two constants in this class share a value, and
        /// keeping it so keeps log entries unambiguous.
        /// </summary>
        internal const int DataCommonCommonDbConnectionCannotOpen = 1101;
        internal const int DataCommonCommonDbConnectionCannotOpenWithDetail = 1102;
        internal const int DataCommonDbDebuggingLogCommand = 1111;
        internal const int DataCommonDbDebuggingLogException = 1112;
        internal const int DataCommonDbDebuggingLogTimeSpan = 1113;
        internal const int DataSqlTemplateBeginLoad = 1121;
        internal const int DataSqlTemplateEndLoad = 1122;
        internal const int DataSqlTemplateDisposed = 1123;
        internal const int DataSqlTemplateBlockCollectionRebuild = 1124;
        internal const int DataSqlTemplateCatchException = 1125;
        internal const int DataSqlTemplateCatchFileFormatException = 1126;
        internal const int DataSqlTemplateCatchIOException = 1127;
        internal const int DataSqlTemplateManagerAdd = 1131;
        internal const int DataSqlTemplateManagerNotSamePath = 1132;
        internal const int DataSqlTemplateReaderEqualNotFound = 1141;
        internal const int DataSqlTemplateReaderFileFormatException = 1142;
        internal const int DataSqlTemplateReaderInclude = 1143;
        internal const int DataSqlTemplateReaderResetEncoding = 1144;
        internal const int DataSqlStatementNormalVariablePartWarning = 1151;
        internal const int DataSqlStatementParameterVariablePartParameterNotFound = 1152;
        internal const int DataSqlStatementParameterVariablePartWarning = 1153;
        internal const int DataDataModelManagerCannotCommit = 1161;
        internal const int DataDbDataOperatorIdentityByInsert = 1171;
        internal const int DataSqlSqlConnectionTraceStatisticsDump = 1181;
        internal const int DataSqlSqlConnectionTraceStatisticsErrorOccurred = 1182;
        /// <summary>
        /// IO ids start at 1301, so the 1200s are left unused here.
        /// </summary>
        internal const int IOBasicFileStateMonitorCreateFileSystemWatcher = 1301;
        internal const int IOBasicFileStateMonitorDisposeFileSystemWatcher = 1302;
        internal const int IOFileStateMonitorRegister = 1303;
        internal const int IOFileStateMonitorUnregister = 1304;
        internal const int IOFileStateMonitorNotify = 1305;
        internal const int IOFileStateMonitorCallback = 1306;
        internal const int IOTemporaryDirectoryCannotDispose = 1311;
        internal const int IOTemporaryFileCannotDispose = 1312;
        #endregion
        #region Framework/CSV
        /// <summary>
        /// CSV ids take the 1400s.
        /// </summary>
        internal const int CsvCsvBeanInfoDuplicateIndex = 1401;
        internal const int CsvCsvReaderCannotMatch = 1402;
        #endregion
        #region Framework/XML
        /// <summary>
        /// XML ids start at 1511 rather than 1501.
        /// </summary>
        internal const int XmlXmlBeanManagerValidationErrorEvent = 1511;
        internal const int XmlXmlBeanManagerValidationWarningEvent = 1512;
        #endregion
        #region Framework/Media
        /// <summary>
        /// Media ids take the 1600s.
        /// </summary>
        internal const int MediaMimeManagerMimeTypeFileCannotOpen = 1601;
        internal const int MediaMimeManagerMimeTypeFileNotFound = 1602;
        internal const int MediaMimeManagerSecurityError = 1603;
        #endregion
        #endregion
        #region Fields
        /// <summary>
        /// Each logger name is built from this prefix plus the area. For example, the data logger
        /// is named "EvvaVik.ZalriNia.Framework.Data". The trailing dot keeps the prefix and the
        /// area apart.
        /// </summary>
        private const string LoggerNamePrefix = "EvvaVik.ZalriNia.Framework.";
        #endregion
        #region Properties
        #region Framework
        /// <summary>
        /// The prefix is a compile-time constant, so field order cannot leave it unset; this logger
        /// is named "EvvaVik.ZalriNia.Framework.Data".
        /// </summary>
        internal static readonly ILogger Data = new LoggingHelper(LoggerNamePrefix + "Data");
        /// <summary>
        /// Named "EvvaVik.ZalriNia.Framework.IO"; it pairs with the 1300s ids.
        /// </summary>
        internal static readonly ILogger IO = new LoggingHelper(LoggerNamePrefix + "IO");
        #endregion
        #region Framework/CSV
        /// <summary>
        /// Pairs with the 1400s ids.
        /// </summary>
        internal static readonly ILogger Csv = new LoggingHelper(LoggerNamePrefix + "Csv");
        #endregion
        #region Framework/XML
        /// <summary>
        /// Pairs with the 1500s ids.
        /// </summary>
        internal static readonly ILogger Xml = new LoggingHelper(LoggerNamePrefix + "Xml");
        #endregion
        #region Framework/Media
        /// <summary>
        /// Pairs with the 1600s ids.
        /// </summary>
        internal static readonly ILogger Media = new LoggingHelper(LoggerNamePrefix + "Media");
        #endregion
        #endregion
    }
}
