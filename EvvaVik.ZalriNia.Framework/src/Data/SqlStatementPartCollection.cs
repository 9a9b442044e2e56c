using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {

    /// <summary>
    /// Read-only list of statement parts that rejects null items unless the check is skipped.
    /// </summary>
    [ Serializable ]
    [ DebuggerDisplay ( "Count = {Count}" ) ]
    public class SqlStatementPartCollection : ReadOnlyCollection<SqlStatementPart> {

        public SqlStatementPartCollection ( IList<SqlStatementPart> list )
            : this ( list, false ) {
        }

        [ SuppressMessage ( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "OK, It needs for lookup of subtype." ) ]
        internal SqlStatementPartCollection ( IList<SqlStatementPart> list, bool skipCheck )
            : base ( list ) {
            // The base only wraps the list, so later changes to the original list still show
            // through.
            if ( !skipCheck ) {
                foreach ( SqlStatementPart listItem in list ) {
                    if ( listItem == null ) {
                        throw new ArgumentException ( Resources.Argument_NullInArray, "list" );
                    }
                }
            }
        }
    }
}
