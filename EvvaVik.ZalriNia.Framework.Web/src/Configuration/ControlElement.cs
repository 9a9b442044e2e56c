namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// Default property values of one control type, e.g.
    /// <c>&lt;add type="..."&gt;&lt;add name="CssClass" value="box"/&gt;&lt;/add&gt;</c>.
    /// </summary>
    [DebuggerDisplay(@"\{Type = {Type}\}")]
    public class ControlElement : GenericConfigurationElement<Type> {
        private const string TypeAttributeName = "type";
        private const string ControlPropertiesElementName = "";

        public ControlElement() {
        }

        [ConfigurationProperty(TypeAttributeName, IsKey = true, IsRequired = true)]
        [TypeConverter(typeof(WebTypeNameConverter))]
        public Type Type {
            get { return (Type)this[TypeAttributeName]; }
        }

        [ConfigurationProperty(ControlPropertiesElementName, IsDefaultCollection = true)]
        public PropertyElementCollection ControlProperties {
            get { return (PropertyElementCollection)base[ControlPropertiesElementName]; }
        }
    }

    /// <summary>
    /// The indexer gives null for a type that is not configured.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class ControlElementCollection : GenericConfigurationElementCollection<Type, ControlElement> {
        public ControlElementCollection() {
        }

        protected override Type GetRawElementKey(ControlElement element) {
            return element.Type;
        }
    }
}
