using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using EvvaVik.ZalriNia.Framework.Collection;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// Read-only map from parameter name to value, taken as a snapshot when constructed.
    /// </summary>
    [ DebuggerDisplay ( "Count = {Count}" ) ]
    public class SqlStatementParameterValueDictionary : ReadOnlyDictionary<string,object> {

        public SqlStatementParameterValueDictionary ( IEnumerable<ICommonDbParameter> parameters )
            : base ( CreateDictionary ( parameters ) ) {
        }

        /// <summary>
        /// Dictionary uses the default ordinal comparer, so names differing only in case are
        /// separate keys.
        /// </summary>
        private static IDictionary<string,object> CreateDictionary ( IEnumerable<ICommonDbParameter> parameters ) {
            IDictionary<string, object> asDictionary = new Dictionary<string, object> ();
            foreach ( ICommonDbParameter parameter in parameters ) {
                // Add throws ArgumentException on a duplicate parameter name and on a null name;
                // the whole construction then fails.
                asDictionary.Add ( parameter.ParameterName, parameter.Value );
            }
            return asDictionary;
        }

        /// <summary>
        /// Shared empty instance; it is read-only, so every caller can reuse it.
        /// </summary>
        [ SuppressMessage ( "Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly." ) ]
        public static readonly SqlStatementParameterValueDictionary Empty = new SqlStatementParameterValueDictionary ( new ICommonDbParameter[ 0 ] );
    }
}
