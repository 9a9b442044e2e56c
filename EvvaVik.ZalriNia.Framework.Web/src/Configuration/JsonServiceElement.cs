namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// A JSON service whose definition is an embedded resource: the path that requests name it by,
    /// and the resource name and assembly of the definition.
    /// </summary>
    [DebuggerDisplay(@"\{Path = {Path} Name = {Name} Assembly = {Assembly}\}")]
    public class JsonServiceElement : GenericConfigurationElement<string> {
        private const string PathAttributeName = "path";
        private const string NameAttributeName = "name";
        private const string AssemblyAttributeName = "assembly";

        public JsonServiceElement() {
        }

        /// <summary>
        /// The application-relative path before the method name, e.g. "/api/sample" for requests
        /// to "~/api/sample/Method".
        /// </summary>
        [ConfigurationProperty(PathAttributeName, IsKey = true, IsRequired = true)]
        public string Path {
            get { return (string)this[PathAttributeName]; }
        }

        [ConfigurationProperty(NameAttributeName, IsRequired = true)]
        public string Name {
            get { return (string)this[NameAttributeName]; }
        }

        [ConfigurationProperty(AssemblyAttributeName, IsRequired = true)]
        public string Assembly {
            get { return (string)this[AssemblyAttributeName]; }
        }
    }

    /// <summary>
    /// The indexer gives null for a path that is not configured.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class JsonServiceElementCollection : GenericConfigurationElementCollection<string, JsonServiceElement> {
        public JsonServiceElementCollection() {
        }

        protected override string GetRawElementKey(JsonServiceElement element) {
            return element.Path;
        }
    }
}
