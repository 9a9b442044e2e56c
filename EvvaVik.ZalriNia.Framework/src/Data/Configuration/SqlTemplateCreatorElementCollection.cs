namespace EvvaVik.ZalriNia.Framework.Data.Configuration {
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// A collection of <see cref="SqlTemplateCreatorElement" />.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class SqlTemplateCreatorElementCollection : TypeElementCollection<SqlTemplateCreatorElement, ISqlTemplateCreator> {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateCreatorElementCollection" /> class.
        /// </summary>
        public SqlTemplateCreatorElementCollection() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Configuration.ConfigurationElementCollection" /> class.
        /// </summary>
        protected override void Init() {
            // These built-in creators are registered in this order before any configured entries.
            // Later code sees them in collection order.
            base.Init();
            Add(new SqlTemplateCreatorElement(typeof(SqlTemplateConstantsCreator)));
            Add(new SqlTemplateCreatorElement(typeof(SqlTemplateResourceCreator)));
            Add(new SqlTemplateCreatorElement(typeof(SqlTemplateFileCreator)));
        }
    }
}
