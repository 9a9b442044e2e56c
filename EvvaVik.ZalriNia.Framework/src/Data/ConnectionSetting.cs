namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.Common;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// Represents one connection string of the configuration together with the settings of the
    /// framework and of the provider that it carries.
    /// </summary>
    /// <remarks>
    /// The keys "ZalriNia Zone", "ZalriNia EmptyToNull", "ZalriNia Statement &lt;block key&gt;" and the
    /// provider's own keys are taken out of the connection string, so the driver never sees them.
    /// </remarks>
    [DebuggerDisplay("\\{Name = {name} ProviderName = {providerName}\\}")]
    public abstract class ConnectionSetting {
        private const string ZoneKey = "ZalriNia Zone";
        private const string EmptyToNullKey = "ZalriNia EmptyToNull";
        private const string StatementKeyPrefix = "ZalriNia Statement ";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string providerName;

        /// <summary>
        /// The connection string as configured, with the framework and provider keys still in it,
        /// so that a derived setting can take them out again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string sourceConnectionString;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string[] providerSettingKeys;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string connectionString;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string zone;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool emptyToNull;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SqlStatementOption statementOption;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<string, object> providerSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSetting" /> class from a
        /// connection string of the configuration.
        /// </summary>
        /// <param name="settings">
        /// The connection string of the configuration.
        /// </param>
        protected ConnectionSetting(ConnectionStringSettings settings)
            : this(settings, null) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSetting" /> class from a
        /// connection string of the configuration, taking the provider's own keys out of it.
        /// </summary>
        /// <param name="settings">
        /// The connection string of the configuration.
        /// </param>
        /// <param name="providerSettingKeys">
        /// The keys that belong to the provider and go to <see cref="ProviderSettings" />.
        /// </param>
        protected ConnectionSetting(ConnectionStringSettings settings, string[] providerSettingKeys)
            : this(settings.Name, settings.ProviderName, settings.ConnectionString, providerSettingKeys) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSetting" /> class from another
        /// setting and an additional connection string, whose keys win over the source's.
        /// </summary>
        /// <param name="source">
        /// The source setting.
        /// </param>
        /// <param name="additionalConnectionString">
        /// The additional connection string.
        /// </param>
        protected ConnectionSetting(ConnectionSetting source, string additionalConnectionString)
            : this(source.name, source.providerName, Merge(source.sourceConnectionString, additionalConnectionString), source.providerSettingKeys) {
        }

        private ConnectionSetting(string name, string providerName, string connectionString, string[] providerSettingKeys) {
            this.name = name;
            this.providerName = providerName;
            this.sourceConnectionString = connectionString;
            this.providerSettingKeys = providerSettingKeys;

            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            int count = builder.Count;

            this.zone = TakeValue(builder, ZoneKey);
            this.emptyToNull = ConvertToBoolean(EmptyToNullKey, TakeValue(builder, EmptyToNullKey), false);

            SqlStatementOption option = new SqlStatementOption();
            string[] keys = new string[builder.Keys.Count];
            builder.Keys.CopyTo(keys, 0);
            foreach (string key in keys) {
                if (key.StartsWith(StatementKeyPrefix, StringComparison.OrdinalIgnoreCase)) {
                    option.Add(key.Substring(StatementKeyPrefix.Length), TakeValue(builder, key));
                }
            }
            this.statementOption = option.AsReadOnly();

            this.providerSettings = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (providerSettingKeys != null) {
                foreach (string key in providerSettingKeys) {
                    object value;
                    if (builder.TryGetValue(key, out value)) {
                        this.providerSettings.Add(key, value);
                        builder.Remove(key);
                    }
                }
            }

            // The driver gets the text as configured unless a key was taken out of it.
            this.connectionString = builder.Count == count ? connectionString : builder.ConnectionString;
        }

        /// <summary>
        /// Gets the name of the connection string.
        /// </summary>
        public string Name {
            get { return name; }
        }

        /// <summary>
        /// Gets the name of the provider, which names a registered common database provider.
        /// </summary>
        public string ProviderName {
            get { return providerName; }
        }

        /// <summary>
        /// Gets the connection string handed to the driver, without the framework and provider keys.
        /// </summary>
        public string ConnectionString {
            get { return connectionString; }
        }

        /// <summary>
        /// Gets the zone of the SQL statement blocks that this connection prefers, or null.
        /// </summary>
        public string Zone {
            get { return zone; }
        }

        /// <summary>
        /// Gets the statement blocks that every command on this connection adds to its template.
        /// </summary>
        public SqlStatementOption StatementOption {
            get { return statementOption; }
        }

        /// <summary>
        /// Gets a value indicating whether an empty string parameter is sent as <c>DBNull</c>.
        /// </summary>
        public bool EmptyToNull {
            get { return emptyToNull; }
        }

        /// <summary>
        /// Gets the values of the provider's own keys that the connection string held.
        /// </summary>
        public IDictionary<string, object> ProviderSettings {
            get { return providerSettings; }
        }

        /// <summary>
        /// Returns a new setting whose connection string is this one plus the additional one.
        /// </summary>
        /// <param name="additionalConnectionString">
        /// The additional connection string.
        /// </param>
        /// <returns>
        /// The new setting.
        /// </returns>
        public abstract ConnectionSetting Add(string additionalConnectionString);

        /// <summary>
        /// Converts a setting text to a <see cref="Boolean" />; a null or empty text gives the default.
        /// </summary>
        /// <param name="name">
        /// The name of the setting, for the error message.
        /// </param>
        /// <param name="value">
        /// The setting text.
        /// </param>
        /// <param name="defaultValue">
        /// The value for a null or empty text.
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        /// <exception cref="ConfigurationErrorsException">
        /// The text is not a <see cref="Boolean" />.
        /// </exception>
        protected static bool ConvertToBoolean(string name, string value, bool defaultValue) {
            if (String.IsNullOrEmpty(value)) {
                return defaultValue;
            }
            bool result;
            if (!Boolean.TryParse(value, out result)) {
                throw new ConfigurationErrorsException(Utility.Format(Resources.ConfigurationErrors_InvalidBooleanString, name));
            }
            return result;
        }

        private static string Merge(string connectionString, string additionalConnectionString) {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            DbConnectionStringBuilder additional = new DbConnectionStringBuilder();
            additional.ConnectionString = additionalConnectionString;
            foreach (string key in additional.Keys) {
                builder[key] = additional[key];
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Removes the key from the builder and returns its text; an absent key or an empty text gives null.
        /// </summary>
        private static string TakeValue(DbConnectionStringBuilder builder, string key) {
            object value;
            if (!builder.TryGetValue(key, out value)) {
                return null;
            }
            builder.Remove(key);
            string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return text.Length > 0 ? text : null;
        }
    }
}
