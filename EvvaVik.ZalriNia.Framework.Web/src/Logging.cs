using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Web
{
    /// <summary>
    /// Logging.
    /// </summary>
    internal static class Logging
    {
        #region Fields
        /// <summary>
        /// Each logger name is built from this prefix plus the area. For example, the hosting
        /// logger is named "EvvaVik.ZalriNia.Framework.Web.Hosting".
        /// </summary>
        private const string LoggerNamePrefix = "EvvaVik.ZalriNia.Framework.Web.";
        #endregion
        #region Properties
        internal static readonly ILogger Hosting = new LoggingHelper(LoggerNamePrefix + "Hosting");
        internal static readonly ILogger Service = new LoggingHelper(LoggerNamePrefix + "Service");
        internal static readonly ILogger StaticFile = new LoggingHelper(LoggerNamePrefix + "StaticFile");
        internal static readonly ILogger Error = new LoggingHelper(LoggerNamePrefix + "Error");
        internal static readonly ILogger Page = new LoggingHelper(LoggerNamePrefix + "Page");
        #endregion
    }
}
