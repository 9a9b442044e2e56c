namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// The indexer gives null for a name that is not configured.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class PropertyElementCollection : GenericConfigurationElementCollection<string, PropertyElement> {
        public PropertyElementCollection() {
        }

        protected override string GetRawElementKey(PropertyElement element) {
            return element.Name;
        }
    }
}
