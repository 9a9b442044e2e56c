using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Data {

    /// <summary>
    /// What one resolution of a statement depends on besides its template: the zone, the
    /// statement blocks that override the template, and the parameter values.
    /// </summary>
    public sealed class SqlStatementBuildOption {

        public SqlStatementBuildOption ( string zone, SqlStatementOption sqlStatementOption, SqlStatementParameterValueDictionary sqlStatementParameterValues ) {
            this.zone = zone;
            // Missing options and values resolve like empty ones.
            this.sqlStatementOption = sqlStatementOption ?? SqlStatementOption.Empty;
            this.sqlStatementParameterValues = sqlStatementParameterValues ?? SqlStatementParameterValueDictionary.Empty;
        }

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly string zone;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly SqlStatementOption sqlStatementOption;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly SqlStatementParameterValueDictionary sqlStatementParameterValues;

        public string Zone {
            get {
                return zone;
            }
        }

        public SqlStatementOption SqlStatementOption {
            get {
                return sqlStatementOption;
            }
        }

        public SqlStatementParameterValueDictionary SqlStatementParameterValues {
            get {
                return sqlStatementParameterValues;
            }
        }
    }
}
