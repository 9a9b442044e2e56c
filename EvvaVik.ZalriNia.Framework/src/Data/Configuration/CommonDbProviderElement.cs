/*
 * Describes one database provider entry in configuration, pairing a key name with a provider type;
 * both values live in the base element's attribute store, read and written through the string
 * indexer.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Configuration;

namespace EvvaVik.ZalriNia.Framework.Data.Configuration
{
    [DebuggerDisplay("\\{Name = {Name} Type = {Type.Name}\\}")]
    public class CommonDbProviderElement : AnonymouseParameterGenericConfigurationElement<string>
    {
        private const string NameAttributeName = "name";
        private const string TypeAttributeName = "type";

        public CommonDbProviderElement() { }

        public CommonDbProviderElement(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Type is left null here, so it must be assigned before this required attribute can pass
        /// validation.
        /// </summary>
        internal CommonDbProviderElement(string elementName) : this(elementName, null) { }

        [ConfigurationProperty(NameAttributeName, IsKey = true, IsRequired = true)]
        public string Name
        {
            // Name is marked as the key attribute, so it identifies this element among its
            // siblings in a collection.
            get { return (string)this[NameAttributeName]; }
            set { this[NameAttributeName] = value; }
        }

        /// <summary>
        /// The type-name converter turns the attribute text into a Type, and the validator rejects
        /// any type that is not an ICommonDbProvider subclass.
        /// </summary>
        [SubclassTypeValidator(typeof(ICommonDbProvider))]
        [ConfigurationProperty(TypeAttributeName, IsRequired = true)]
        [TypeConverter(typeof(TypeNameConverter))]
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        public Type Type
        {
            get { return (Type)this[TypeAttributeName]; }
            set { this[TypeAttributeName] = value; }
        }
    }
}
