using System.Collections.Specialized;
using global::EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Shared test settings and logger, built once per application domain when the type is first
    /// used.
    /// </summary>
    public sealed class UnitTestUtility
    {
        /// <summary>
        /// The "testSettings" section as Utility reads it: empty when the configuration has no such
        /// name/value section, so lookups give null instead of failing on the section itself.
        /// </summary>
        private static readonly NameValueCollection ConfigurationInstance = Utility.Configuration;
        /// <summary>
        /// Logs under this type's namespace name.
        /// </summary>
        private static readonly ILogger LoggerInstance = new LoggingHelper(typeof(UnitTestUtility).Namespace);

        public static NameValueCollection Configuration {
            get { return ConfigurationInstance; }
        }

        public static ILogger Logger {
            get { return LoggerInstance; }
        }
    }
}
