namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using System.Configuration;
    using System.Data.Common;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Data.Common;
    using EvvaVik.ZalriNia.Framework.Data.Configuration;
    using EvvaVik.ZalriNia.Framework.Properties;
    using EvvaVik.ZalriNia.Framework.Reflection;

    /// <summary>
    /// 提供管理数据访问功能的操作。
    /// </summary>
    public static class DataManager {
        /// <summary>
        /// These static fields initialize in textual order. ConfigurationInstance must come first,
        /// and CommonDbProvidersInstance must come before ConnectionSettingsInstance, which looks
        /// providers up in it. Reordering them causes null references.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly DataSection ConfigurationInstance = InitializeConfiguration();

        private const string DiagnosticModeSettingName = "EvvaVik.ZalriNia.Framework.Data.DiagnosticMode";
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly bool DiagnosticModeValue = InitializeDiagnosticMode();
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CommonDbProviderDictionary CommonDbProvidersInstance = InitializeCommonDbProviders();
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ConnectionSettingDictionary ConnectionSettingsInstance = InitializeConnectionSettings();
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly SqlTemplateCreatorCollection SqlTemplateCreatorsInstance = InitializeSqlTemplateCreators();

        /// <summary>
        /// Gets the configuration information (settings) for common database connection.
        /// </summary>
        /// <value>
        /// An instance of <see cref="DataSection" />.
        /// </value>
        public static DataSection Configuration {
            get { return ConfigurationInstance; }
        }

        /// <summary>
        /// Tells whether the diagnostic mode is on or not.
        /// </summary>
        /// <remarks>
        /// In the diagnostic mode, all data manipulations are traced into the logging system.
        /// </remarks>
        public static bool DiagnosticMode {
            get { return DiagnosticModeValue; }
        }

        /// <summary>
        /// Gets the common database providers as a <see cref="CommonDbProviderDictionary" />.
        /// </summary>
        /// <value>
        /// An instance of <see cref="CommonDbProviderDictionary" />.
        /// </value>
        public static CommonDbProviderDictionary CommonDbProviders {
            get { return CommonDbProvidersInstance; }
        }

        /// <summary>
        /// Gets the connection settings as a <see cref="ConnectionSettingDictionary" />.
        /// </summary>
        /// <value>
        /// An instance of <see cref="ConnectionSettingDictionary" />.
        /// </value>
        public static ConnectionSettingDictionary ConnectionSettings {
            get { return ConnectionSettingsInstance; }
        }

        /// <summary>
        /// Gets the SQL template creators as a <see cref="SqlTemplateCreatorCollection" />.
        /// </summary>
        /// <value>
        /// An instance of <see cref="SqlTemplateCreatorCollection" />.
        /// </value>
        public static SqlTemplateCreatorCollection SqlTemplateCreators {
            get { return SqlTemplateCreatorsInstance; }
        }

        /// <summary>
        /// Creates and returns an instance of <see cref="ICommonDbConnection" /> class by the specified
        /// connection setting.
        /// </summary>
        /// <param name="name">
        /// The <see cref="ConnectionSetting" />'s Name.
        /// </param>
        /// <returns>
        /// An instance of <see cref="ICommonDbConnection" /> class by the specified connection setting.
        /// </returns>
        public static ICommonDbConnection CreateConnection(string name) {
            // The cast to SqlTemplate picks the overload with a template; a bare null would be
            // ambiguous.
            return CreateConnection(name, (SqlTemplate)null);
        }

        /// <summary>
        /// Creates and returns an instance of <see cref="ICommonDbConnection" /> class by the specified
        /// connection setting.
        /// </summary>
        /// <param name="name">
        /// The <see cref="ConnectionSetting" />'s Name.
        /// </param>
        /// <param name="template">
        /// The SQL Template.
        /// </param>
        /// <returns>
        /// An instance of <see cref="ICommonDbConnection" /> class by the specified connection setting.
        /// </returns>
        public static ICommonDbConnection CreateConnection(string name, SqlTemplate template) {
            return CreateConnection(name, null, template);
        }

        /// <summary>
        /// Creates and returns an instance of <see cref="ICommonDbConnection" /> class by the specified
        /// connection setting.
        /// </summary>
        /// <param name="name">
        /// The <see cref="ConnectionSetting" />'s Name.
        /// </param>
        /// <param name="additionalConnectionString">
        /// The additional connection string for <see cref="ConnectionSetting" />'s <see cref="ConnectionSetting.ConnectionString"/>.
        /// </param>
        /// <param name="template">
        /// The SQL Template.
        /// </param>
        /// <returns>
        /// An instance of <see cref="ICommonDbConnection" /> class by the specified connection setting.
        /// </returns>
        public static ICommonDbConnection CreateConnection(string name, string additionalConnectionString, SqlTemplate template) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            ConnectionSetting setting;
            // An unknown name gives an ArgumentException, not a KeyNotFoundException, so callers
            // see which setting was missing.
            if (!ConnectionSettingsInstance.TryGetValue(name, out setting)) {
                throw new ArgumentException(Utility.Format(Resources.Argument_DataManager_ConnectionSettingNotFound, name), "name");
            }

            // A null or empty addition leaves the shared setting untouched. Otherwise Add returns
            // the setting to use, and only that result is passed on.
            if (!String.IsNullOrEmpty(additionalConnectionString)) {
                setting = setting.Add(additionalConnectionString);
            }

            // The indexer does not need a guard here, because every connection setting was built
            // from a provider found during initialization.
            return CommonDbProvidersInstance[setting.ProviderName].CreateConnection(setting, template);
        }

        private static DataSection InitializeConfiguration() {
            return ConfigurationLoader.GetSection<DataSection>(DataSection.SectionName);
        }

        /// <summary>
        /// A missing, empty or unparsable value leaves diagnostic mode off; only an explicit "true"
        /// turns it on.
        /// </summary>
        private static bool InitializeDiagnosticMode() {
            string value = ConfigurationLoader.AppSettings[DiagnosticModeSettingName];
            if (String.IsNullOrEmpty(value)) {
                return false;
            }
            bool result;
            if (Boolean.TryParse(value, out result)) {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Each provider is created from its configured type and initialized with its element. A
        /// duplicate name makes Dictionary.Add throw during type initialization.
        /// </summary>
        private static CommonDbProviderDictionary InitializeCommonDbProviders() {
            CommonDbProviderElementCollection elements = Configuration.CommonDbProviders;
            System.Collections.Generic.IDictionary<string, ICommonDbProvider> dictionary = new System.Collections.Generic.Dictionary<string, ICommonDbProvider>(elements.Count);
            ICommonDbProvider provider;

            foreach (CommonDbProviderElement element in elements) {
                provider = InstanceCreator.Invoke<ICommonDbProvider>(element.Type);
                provider.Initialize(element);
                dictionary.Add(element.Name, provider);
            }

            return new CommonDbProviderDictionary(dictionary);
        }

        /// <summary>
        /// Every connection string in the application configuration must name a registered
        /// provider. Otherwise startup fails with the configuration file source and line for that
        /// entry.
        /// </summary>
        private static ConnectionSettingDictionary InitializeConnectionSettings() {
            ConnectionStringSettingsCollection settings = ConfigurationLoader.ConnectionStrings;
            System.Collections.Generic.IDictionary<string, ConnectionSetting> connectionSettings = new System.Collections.Generic.Dictionary<string, ConnectionSetting>(settings.Count);
            ICommonDbProvider provider;
            ElementInformation information;
            ConnectionSetting setting;

            foreach (ConnectionStringSettings connection in settings) {
                if (!CommonDbProvidersInstance.TryGetValue(connection.ProviderName, out provider)) {
                    information = connection.ElementInformation;
                    throw new ConfigurationErrorsException(Utility.Format(Resources.Configuration_DataManager_NotExistsCommonDbProvider, connection.ProviderName, connection.Name), information.Source, information.LineNumber);
                }
                setting = provider.CreateConnectionSetting(connection);
                // This is keyed by the setting's Name; a duplicate name throws here.
                connectionSettings.Add(setting.Name, setting);
            }

            return new ConnectionSettingDictionary(connectionSettings);
        }

        /// <summary>
        /// The list keeps configuration order, so the built-in creators come before any added ones.
        /// </summary>
        private static SqlTemplateCreatorCollection InitializeSqlTemplateCreators() {
            System.Collections.Generic.IList<ISqlTemplateCreator> creators = new System.Collections.Generic.List<ISqlTemplateCreator>(ConfigurationInstance.SqlTemplateCreators.Count);
            ISqlTemplateCreator creator;

            foreach (SqlTemplateCreatorElement element in ConfigurationInstance.SqlTemplateCreators) {
                creator = InstanceCreator.Invoke<ISqlTemplateCreator>(element.Type);
                creator.Initialize(element);
                creators.Add(creator);
            }

            return new SqlTemplateCreatorCollection(creators);
        }
    }
}
