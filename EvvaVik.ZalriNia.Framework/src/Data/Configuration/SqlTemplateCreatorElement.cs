namespace EvvaVik.ZalriNia.Framework.Data.Configuration {
    using System;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// Represents the configuration information about the SQL template creator.
    /// </summary>
    [DebuggerDisplay("{Type.Name}")]
    public class SqlTemplateCreatorElement : TypeElement<ISqlTemplateCreator> {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateCreatorElement" /> class.
        /// </summary>
        public SqlTemplateCreatorElement() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateCreatorElement" /> class.
        /// </summary>
        /// <param name="type">
        /// The type of the SQL template creator.
        /// </param>
        public SqlTemplateCreatorElement(Type type) : base(type) {
        }
    }
}
