using System;
using System.Configuration;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    /// <summary>Represents a configuration element containing value.</summary>
    [DebuggerDisplay("{Value}")]
    public class ValueElement : AnonymouseParameterGenericConfigurationElement<String> {
        /// <summary>
        /// The "value" attribute is required, and because it is declared it is never treated as an
        /// additional parameter.
        /// </summary>
        private const String ValueAttributeName = @"value";

        /// <summary>Initializes a new instance of the <see cref="ValueElement" /> class.</summary>
        public ValueElement() { }

        /// <summary>Initializes a new instance of the <see cref="ValueElement" /> class.</summary>
        public ValueElement(String value) {
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the child element's value.
        /// </summary>
        [ConfigurationProperty(ValueAttributeName, IsRequired = true)]
        public String Value {
            get {
                return (String)this[ValueAttributeName];
            }

            set {
                this[ValueAttributeName] = value;
            }
        }
    }
}
