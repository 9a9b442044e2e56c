/*
 * Represents a ConnectionSetting created from a configuration connection-string entry, which can
 * be extended by building a new instance of the same type from an existing setting plus an
 * additional connection string.
 */
using System.Configuration;
namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    public class CommonConnectionSetting : ConnectionSetting
    {
        internal CommonConnectionSetting(
            ConnectionStringSettings settings)
            : base(settings) { }

        private CommonConnectionSetting(
            CommonConnectionSetting connectionSetting,
            string additionalConnectionString)
            : base(connectionSetting, additionalConnectionString) { }

        /// <summary>
        /// Keeps the subclass type when extended, using the private copy constructor.
        /// </summary>
        public override ConnectionSetting Add(string additionalConnectionString)
        {
            return new CommonConnectionSetting(this, additionalConnectionString);
        }
    }
}
