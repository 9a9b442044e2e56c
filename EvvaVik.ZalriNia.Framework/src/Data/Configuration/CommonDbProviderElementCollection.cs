namespace EvvaVik.ZalriNia.Framework.Data.Configuration {
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Data.Sql;

    /// <summary>
    /// A collection of <see cref="CommonDbProviderElement" /> that represent the common database providers configuration object.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class CommonDbProviderElementCollection : GenericConfigurationElementCollection<string, CommonDbProviderElement> {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDbProviderElementCollection" /> class.
        /// </summary>
        public CommonDbProviderElementCollection() {
        }

        /// <summary>
        /// Gets the element key for a specified configuration element.
        /// </summary>
        /// <param name="element">The <see cref="CommonDbProviderElement" /> to return the key for.</param>
        /// <returns>
        /// An <see cref="string" /> that acts as the key for the specified <see cref="CommonDbProviderElement" />.
        /// </returns>
        protected override string GetRawElementKey(CommonDbProviderElement element) {
            // Providers are keyed by their Name, which is the invariant name that connection
            // strings give in providerName.
            return element.Name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Configuration.ConfigurationElementCollection" /> class.
        /// </summary>
        protected override void Init() {
            // The built-in provider is added after base initialization. Configured entries are
            // merged on top of it, so the built-in exists even when the section lists none.
            base.Init();
            Add(new CommonDbProviderElement("System.Data.SqlClient", typeof(SqlProvider)));
        }
    }
}
