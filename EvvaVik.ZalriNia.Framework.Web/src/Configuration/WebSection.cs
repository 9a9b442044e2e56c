namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;

    /// <summary>
    /// Represents the configuration section of the web library.
    /// </summary>
    public class WebSection : ConfigurationSection {
        /// <summary>
        /// Gets the section name.
        /// </summary>
        public const string SectionName = "evvavik.zalrinia/web";

        /// <summary>
        /// These constants must match the element and attribute names used in the configuration
        /// file and in the ConfigurationProperty attributes below.
        /// </summary>
        private const string JsonServicesElementName = "jsonServices";
        private const string CompoundStaticFilesElementName = "compoundStaticFiles";
        private const string ServiceErrorHandlerElementName = "serviceErrorHandler";
        private const string ConnectionsElementName = "connections";
        private const string WebResourceUrlResolverAttributeName = "webResourceUrlResolver";
        private const string WebResourceUrlFiltersElementName = "webResourceUrlFilters";
        private const string PostTooLargeRedirectUrlAttributeName = "postTooLargeRedirectUrl";
        private const string ControlsElementName = "controls";
        private const string ExternalResourceElementName = "externalResource";

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSection" /> class.
        /// </summary>
        public WebSection() {
        }

        /// <summary>
        /// Gets the JSON services configured by path.
        /// </summary>
        [ConfigurationProperty(JsonServicesElementName)]
        public JsonServiceElementCollection JsonServices {
            // The configuration system creates the element even when it is absent, so none of the
            // element getters below returns null.
            get { return (JsonServiceElementCollection)base[JsonServicesElementName]; }
        }

        /// <summary>
        /// Gets the compound static files configured by virtual path.
        /// </summary>
        [ConfigurationProperty(CompoundStaticFilesElementName)]
        public CompoundStaticFileElementCollection CompoundStaticFiles {
            get { return (CompoundStaticFileElementCollection)base[CompoundStaticFilesElementName]; }
        }

        /// <summary>
        /// Gets the settings of the JSON service error responses.
        /// </summary>
        [ConfigurationProperty(ServiceErrorHandlerElementName)]
        public ServiceErrorHandlerElement ServiceErrorHandler {
            get { return (ServiceErrorHandlerElement)base[ServiceErrorHandlerElementName]; }
        }

        /// <summary>
        /// Gets the connections that connection members are given, by name.
        /// </summary>
        [ConfigurationProperty(ConnectionsElementName)]
        public ConnectionElementCollection Connections {
            get { return (ConnectionElementCollection)base[ConnectionsElementName]; }
        }

        /// <summary>
        /// Gets the static method, as "type, assembly.method", that gives the URLs of embedded
        /// web resources; empty when none is set.
        /// </summary>
        [ConfigurationProperty(WebResourceUrlResolverAttributeName)]
        public string WebResourceUrlResolver {
            get { return (string)base[WebResourceUrlResolverAttributeName]; }
        }

        /// <summary>
        /// Gets the filters that rewrite the URLs of embedded web resources.
        /// </summary>
        [ConfigurationProperty(WebResourceUrlFiltersElementName)]
        public StringFilterElementCollection WebResourceUrlFilters {
            get { return (StringFilterElementCollection)base[WebResourceUrlFiltersElementName]; }
        }

        /// <summary>
        /// Gets the URL that a request with too large a body is redirected to; empty when none is
        /// set.
        /// </summary>
        [ConfigurationProperty(PostTooLargeRedirectUrlAttributeName)]
        public string PostTooLargeRedirectUrl {
            get { return (string)base[PostTooLargeRedirectUrlAttributeName]; }
        }

        /// <summary>
        /// Gets the default property values of controls, by control type.
        /// </summary>
        [ConfigurationProperty(ControlsElementName)]
        public ControlElementCollection Controls {
            get { return (ControlElementCollection)base[ControlsElementName]; }
        }

        /// <summary>
        /// Gets the URLs of the external scripts and styles.
        /// </summary>
        [ConfigurationProperty(ExternalResourceElementName)]
        public ExternalResourceElement ExternalResource {
            get { return (ExternalResourceElement)base[ExternalResourceElementName]; }
        }
    }
}
