/*
 * Configures which file state monitor implementation to use through a required "type" attribute.
 * The attribute is read from configuration as a type name and converted to a Type. It is validated
 * to be a type that derives from IFileStateMonitor. The value is kept in the base element's
 * property store, so the Type property only reads and writes through the indexer.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

using EvvaVik.ZalriNia.Framework.Configuration;

#endregion

namespace EvvaVik.ZalriNia.Framework.IO.Configuration
{
    /// <summary>
    /// The debugger shows the short name of the configured type.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Type.Name}")]
    public class FileStateMonitorElement : AnonymouseParameterGenericConfigurationElement<Type>
    {
        // constants

        private const String TypeAttributeName = "type";

        ///////////////////////////////////////////////////////////////////////////////
        // constructors and finalizer
        ///////////////////////////////////////////////////////////////////////////////

        public FileStateMonitorElement(Type type)
        {
            // The value is stored through the Type setter, so the same indexer and property rules
            // apply as when configuration supplies it.
            this.Type = type;
        }

        /// <summary>
        /// Leaves Type unassigned until a value is set or loaded.
        /// </summary>
        internal FileStateMonitorElement()
        {

        }

        ///////////////////////////////////////////////////////////////////////////////
        // properties
        ///////////////////////////////////////////////////////////////////////////////

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        [ConfigurationProperty(FileStateMonitorElement.TypeAttributeName, IsRequired = true)]
        [TypeConverter(typeof(TypeNameConverter))]
        [SubclassTypeValidator(typeof(IFileStateMonitor))]
        public Type Type
        {
            get
            {
                // The stored object is cast back to Type, which matches what TypeNameConverter
                // produces.
                return (Type)this[FileStateMonitorElement.TypeAttributeName];
            }

            set
            {
                this[FileStateMonitorElement.TypeAttributeName] = value;
            }
        }
    }
}
