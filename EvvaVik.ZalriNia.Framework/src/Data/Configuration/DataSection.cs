namespace EvvaVik.ZalriNia.Framework.Data.Configuration {
    using System.Configuration;
    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// Represents the configuration section that handles the settings
    /// for common database connection.
    /// </summary>
    public class DataSection : ConfigurationSection {
        /// <summary>
        /// Gets the section name.
        /// </summary>
        public const string SectionName = "evvavik.zalrinia/data";

        /// <summary>
        /// These constants must match the element names used in the configuration file and in the
        /// ConfigurationProperty attributes below.
        /// </summary>
        private const string CommonDbProvidersElementName = "commonDbProviders";
        private const string SqlTemplateCreatorsElementName = "sqlTemplateCreators";

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSection" /> class.
        /// </summary>
        public DataSection() {
        }

        /// <summary>
        /// Gets the common database providers.
        /// </summary>
        /// <value>
        /// The <see cref="CommonDbProviderElementCollection" /> that
        /// contains the <see cref="CommonDbProviderElement" /> object.
        /// The default value is an empty <see cref="CommonDbProviderElementCollection" />.
        /// </value>
        [ConfigurationProperty(CommonDbProvidersElementName)]
        public CommonDbProviderElementCollection CommonDbProviders {
            // The configuration system creates the collection even when the element is absent, so
            // the cast never sees null for a declared property.
            get { return (CommonDbProviderElementCollection)base[CommonDbProvidersElementName]; }
        }

        /// <summary>
        /// Gets the SQL template creators.
        /// </summary>
        /// <value>
        /// The <see cref="SqlTemplateCreatorElementCollection" /> that
        /// contains the <see cref="SqlTemplateCreatorElement" /> object.
        /// The default value is an empty <see cref="SqlTemplateCreatorElementCollection" />.
        /// </value>
        [ConfigurationProperty(SqlTemplateCreatorsElementName)]
        public SqlTemplateCreatorElementCollection SqlTemplateCreators {
            get { return (SqlTemplateCreatorElementCollection)base[SqlTemplateCreatorsElementName]; }
        }
    }
}
