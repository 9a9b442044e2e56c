/*
 * Identifies a SQL statement by template path, a non-empty name and a read-only option set, all
 * checked once in the constructor and never changed afterwards. ToString builds a text form from
 * these three values on first call and caches it in thisString. The properties are virtual, so
 * subclasses can change what they report, but ToString always reads the private fields.
 */
namespace EvvaVik.ZalriNia.Framework.Data {
    [System.Serializable()]
    public class SqlStatementIdentity {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly string templatePath;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly string name;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly SqlStatementOption option;

        private string thisString;

        /// <summary>
        /// Passing null here makes the stored option SqlStatementOption.Empty.
        /// </summary>
        public SqlStatementIdentity(string templatePath, string name) : this(templatePath, name, null) {
        }

        public SqlStatementIdentity(string templatePath, string name, SqlStatementOption option) {
            // templatePath may be empty; only name must also be non-empty.
            if(templatePath == null) {
                throw new System.ArgumentNullException("templatePath");
            }
            if(name == null) {
                throw new System.ArgumentNullException("name");
            }
            if(name.Length == 0) {
                throw new System.ArgumentException(EvvaVik.ZalriNia.Framework.Properties.Resources.Argument_EmptyName, "name");
            }
            this.templatePath = templatePath;
            this.name = name;
            // A writable option is replaced by its AsReadOnly form, and null becomes Empty, so
            // ToString can enumerate the option without a null check.
            this.option = option != null ?
                (option.IsReadOnly ? option : option.AsReadOnly()) :
                SqlStatementOption.Empty;
        }

        public virtual string TemplatePath {
            get { return templatePath; }
        }

        public virtual string Name {
            get { return name; }
        }

        public virtual SqlStatementOption SqlStatementOption {
            get { return option; }
        }

        public override string ToString() {
            // Built once and cached. For example, path "a.sql", name "Get" and one block with key
            // "K" and value "v" give "a.sql, Get, K = v".
            if(thisString == null) {
                System.Text.StringBuilder builder = new System.Text.StringBuilder(this.templatePath);
                builder.Append(", ");
                builder.Append(this.name);
                foreach(SqlStatementBlock block in this.option) {
                    builder.Append(", ");
                    builder.Append(block.Identity.Key);
                    builder.Append(" = ");
                    builder.Append(block.Statement.Value);
                }
                this.thisString = builder.ToString();
            }
            return this.thisString;
        }
    }
}
