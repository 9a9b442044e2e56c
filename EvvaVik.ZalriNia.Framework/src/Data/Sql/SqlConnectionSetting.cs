/*
 * Adds one SQL-specific flag, UseDateTime2, to the base connection setting. The flag is read from
 * the provider settings under a fixed key and defaults to false. Both constructors read it only
 * after the base constructor has run. Add builds a new SqlConnectionSetting from this one plus
 * extra connection-string text, and that new instance reads the flag again.
 */
using System.Configuration;

namespace EvvaVik.ZalriNia.Framework.Data.Sql {
    public class SqlConnectionSetting : ConnectionSetting {
        private const string DateTime2Key = "ZalriNia SqlClient DateTime2";
        private const bool DateTime2DefaultValue = false;
        private readonly bool useDateTime2;

        internal SqlConnectionSetting(ConnectionStringSettings settings)
            : base(settings, new string[] { DateTime2Key }) {
            this.useDateTime2 = this.GetProviderSettingBoolean(DateTime2Key, DateTime2DefaultValue);
        }

        private SqlConnectionSetting(SqlConnectionSetting connectionSetting, string additionalConnectionString)
            : base(connectionSetting, additionalConnectionString) {
            // The flag is re-read from this instance's provider settings rather than copied from
            // connectionSetting.
            this.useDateTime2 = this.GetProviderSettingBoolean(DateTime2Key, DateTime2DefaultValue);
        }

        public bool UseDateTime2 {
            get { return this.useDateTime2; }
        }

        /// <summary>
        /// Returning the SQL subtype keeps UseDateTime2 on the derived setting, and this instance's
        /// readonly flag stays unchanged.
        /// </summary>
        public override ConnectionSetting Add(string additionalConnectionString) {
            return new SqlConnectionSetting(this, additionalConnectionString);
        }

        /// <summary>
        /// A null ProviderSettings, a missing key or a null value gives defaultValue. A boxed bool
        /// is used as it is. Any other value is passed as text, with its name and default, to
        /// ConvertToBoolean.
        /// </summary>
        private bool GetProviderSettingBoolean(string name, bool defaultValue) {
            if(this.ProviderSettings == null) {
                return defaultValue;
            }
            object value;
            if(!this.ProviderSettings.TryGetValue(name, out value) ||
                value == null) {
                return defaultValue;
            }
            if(value is bool) {
                return (bool)value;
            }
            return ConvertToBoolean(name, value.ToString(), defaultValue);
        }
    }
}
