/*
 * Names one statement within a SQL template by pairing the template with an identity built from
 * the template's path, the statement name and an optional option. The identity is fixed at
 * construction, and Name, the option and ToString all read from it. An implicit conversion lets a
 * statement be passed wherever an identity is expected.
 */
using System;
using System.Diagnostics;

using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {

    public class SqlStatement {

        /// <summary>
        /// Delegates with a null option.
        /// </summary>
        public SqlStatement ( SqlTemplate template, string name )
            : this ( template, name, null ) {
        }

        public SqlStatement ( SqlTemplate template, string name, SqlStatementOption option ) {
            if ( template == null ) {
                throw new ArgumentNullException ( "template" );
            }
            if ( name == null ) {
                throw new ArgumentNullException ( "name" );
            }
            if ( name.Length == 0 ) {
                throw new ArgumentException ( Resources.Argument_EmptyName, "name" );
            }
            this.template = template;
            // The template's path is read once here and kept inside the identity.
            statementIdentity = new SqlStatementIdentity ( template.Path, name, option );
        }

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly SqlTemplate template;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly SqlStatementIdentity statementIdentity;

        public virtual SqlTemplate SqlTemplate {
            get {
                return template;
            }
        }

        public virtual string Name {
            get {
                return statementIdentity.Name;
            }
        }

        public virtual SqlStatementOption SqlStatementOption {
            get {
                return statementIdentity.SqlStatementOption;
            }
        }

        /// <summary>
        /// There is no null check, so converting a null statement throws NullReferenceException.
        /// </summary>
        public static implicit operator SqlStatementIdentity ( SqlStatement sqlStatement ) {
            return sqlStatement.statementIdentity;
        }

        public override string ToString () {
            return statementIdentity.ToString ();
        }
    }
}
