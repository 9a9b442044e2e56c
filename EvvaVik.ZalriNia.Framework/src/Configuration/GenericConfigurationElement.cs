/*
 * Abstract ConfigurationElement base that the generic element collection requires of its elements.
 */
using System.Configuration;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    // Generic Configuration Element, Non-Exposed.
    public abstract class GenericConfigurationElement<T> : ConfigurationElement {
        protected GenericConfigurationElement() { }
    }
}
