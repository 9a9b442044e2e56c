namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Data;

    /// <summary>
    /// A connection that connection members name: the connection setting it is made from and the
    /// SQL template it uses.
    /// </summary>
    [DebuggerDisplay(@"\{Name = {Name} ConnectionName = {ConnectionName}\}")]
    public class ConnectionElement : GenericConfigurationElement<string> {
        private const string NameAttributeName = "name";
        private const string ConnectionNameAttributeName = "connectionName";
        private const string SqlTemplateAttributeName = "sqlTemplate";

        public ConnectionElement() {
        }

        /// <summary>
        /// The name that connection members give.
        /// </summary>
        [ConfigurationProperty(NameAttributeName, IsKey = true, IsRequired = true)]
        public string Name {
            get { return (string)this[NameAttributeName]; }
        }

        /// <summary>
        /// The connection setting of the data section; empty means the same as Name.
        /// </summary>
        [ConfigurationProperty(ConnectionNameAttributeName)]
        public string ConnectionName {
            get { return (string)this[ConnectionNameAttributeName]; }
        }

        /// <summary>
        /// The path of the SQL template, as SqlTemplateManager takes it; empty means none.
        /// </summary>
        [ConfigurationProperty(SqlTemplateAttributeName)]
        public string SqlTemplate {
            get { return (string)this[SqlTemplateAttributeName]; }
        }

        /// <summary>
        /// Creates a new, unopened connection for the handler that asks for it.
        /// </summary>
        public ICommonDbConnection GetConnection(object handler) {
            string connectionName = ConnectionName;
            string sqlTemplate = SqlTemplate;
            return DataManager.CreateConnection(string.IsNullOrEmpty(connectionName) ? Name : connectionName,
                string.IsNullOrEmpty(sqlTemplate) ? null : SqlTemplateManager.GetSqlTemplate(sqlTemplate));
        }
    }

    /// <summary>
    /// The indexer gives null for a name that is not configured.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class ConnectionElementCollection : GenericConfigurationElementCollection<string, ConnectionElement> {
        public ConnectionElementCollection() {
        }

        protected override string GetRawElementKey(ConnectionElement element) {
            return element.Name;
        }
    }
}
