/*
 * Collection of NameElement keyed by each element's Name, using the add/remove/clear map form of
 * configuration collections. Because ThrowOnDuplicate is false, a repeated name does not raise an
 * error.
 */
using System.Configuration;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    /// <summary>
    /// Represents a collection of <see cref="NameElement" />.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class NameElementCollection : GenericConfigurationElementCollection<string, NameElement> {
        public NameElementCollection() {
        }

        public override ConfigurationElementCollectionType CollectionType {
            get {
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        protected override bool ThrowOnDuplicate {
            get {
                return false;
            }
        }

        protected override string GetRawElementKey(NameElement element) {
            return element.Name;
        }
    }
}
