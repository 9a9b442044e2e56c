/*
 * Collection of ValueElement keyed by each element's Value, using the add/remove/clear map form.
 * Two entries with equal values count as the same entry, and repeats do not raise an error because
 * ThrowOnDuplicate is false.
 */
using System.Configuration;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    /// <summary>
    /// Represents a collection of <see cref="ValueElement" />.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class ValueElementCollection : GenericConfigurationElementCollection<string, ValueElement> {
        public ValueElementCollection() {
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

        protected override string GetRawElementKey(ValueElement element) {
            return element.Value;
        }
    }
}
