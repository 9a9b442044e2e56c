/*
 * Read-only view over a list of template creators. ReadOnlyCollection wraps the list instead of
 * copying it, so later changes to that list show through.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace EvvaVik.ZalriNia.Framework.Data {
    [ DebuggerDisplay ( "Count = {Count}" ) ]
    public class SqlTemplateCreatorCollection : ReadOnlyCollection<ISqlTemplateCreator> {

        public SqlTemplateCreatorCollection ( IList<ISqlTemplateCreator> list )
            : base ( list ) {
        }
    }
}
