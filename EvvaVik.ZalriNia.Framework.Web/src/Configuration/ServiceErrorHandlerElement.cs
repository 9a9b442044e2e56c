namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// Settings of the JSON error responses of ServiceErrorHandlerModule.
    /// </summary>
    public class ServiceErrorHandlerElement : ConfigurationElement {
        private const string KeepResponseHeadersElementName = "keepResponseHeaders";

        public ServiceErrorHandlerElement() {
        }

        /// <summary>
        /// Gets the names of the response headers that an error response keeps.
        /// </summary>
        [ConfigurationProperty(KeepResponseHeadersElementName)]
        public NameElementCollection KeepResponseHeaders {
            get { return (NameElementCollection)base[KeepResponseHeadersElementName]; }
        }
    }
}
