namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// One virtual path served as the concatenation of its resources, e.g.
    /// <c>&lt;add path="~/js/all.js"&gt;&lt;resources&gt;&lt;add path="~/js/a.js"/&gt;...</c>.
    /// </summary>
    [DebuggerDisplay(@"\{Path = {Path}\}")]
    public class CompoundStaticFileElement : GenericConfigurationElement<string> {
        private const string PathAttributeName = "path";
        private const string MimeTypeAttributeName = "mimeType";
        private const string EncodingAttributeName = "encoding";
        private const string CacheProfileNameAttributeName = "cacheProfileName";
        private const string ResourcesElementName = "resources";
        private const string FiltersElementName = "filters";

        public CompoundStaticFileElement() {
        }

        /// <summary>
        /// The application-relative virtual path, e.g. "~/js/all.js".
        /// </summary>
        [ConfigurationProperty(PathAttributeName, IsKey = true, IsRequired = true)]
        public string Path {
            get { return (string)this[PathAttributeName]; }
        }

        /// <summary>
        /// Empty lets the handler take the type from the path's extension.
        /// </summary>
        [ConfigurationProperty(MimeTypeAttributeName)]
        public string MimeType {
            get { return (string)this[MimeTypeAttributeName]; }
        }

        /// <summary>
        /// The charset of the response; empty sends the resources' bytes unchanged.
        /// </summary>
        [ConfigurationProperty(EncodingAttributeName)]
        public string Encoding {
            get { return (string)this[EncodingAttributeName]; }
        }

        /// <summary>
        /// The output cache profile of the response; empty sets no cache policy.
        /// </summary>
        [ConfigurationProperty(CacheProfileNameAttributeName)]
        public string CacheProfileName {
            get { return (string)this[CacheProfileNameAttributeName]; }
        }

        [ConfigurationProperty(ResourcesElementName)]
        public ResourceElementCollection Resources {
            get { return (ResourceElementCollection)base[ResourcesElementName]; }
        }

        /// <summary>
        /// Filters applied to every resource, after the resource's own filters.
        /// </summary>
        [ConfigurationProperty(FiltersElementName)]
        public StringFilterElementCollection Filters {
            get { return (StringFilterElementCollection)base[FiltersElementName]; }
        }

        public bool HasValidConditionFilters() {
            return Utility.HasValidConditionFilters(Filters);
        }

        public StringFilterElementCollection GetValidConditionFilters() {
            return Utility.GetValidConditionFilters(Filters);
        }
    }

    /// <summary>
    /// The indexer gives null for a path that is not configured.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class CompoundStaticFileElementCollection : GenericConfigurationElementCollection<string, CompoundStaticFileElement> {
        public CompoundStaticFileElementCollection() {
        }

        protected override string GetRawElementKey(CompoundStaticFileElement element) {
            return element.Path;
        }
    }
}
