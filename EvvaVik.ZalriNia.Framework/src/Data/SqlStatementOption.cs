using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Data {

    /// <summary>
    /// Statement blocks that override or add to the blocks of a template while one statement is
    /// built; blocks keep the order in which they were added.
    /// </summary>
    [ Serializable ]
    [ DebuggerDisplay ( "Count = {Count}" ) ]
    public class SqlStatementOption : IEnumerable<SqlStatementBlock> {

        /// <summary>
        /// Shared empty instance; it is read-only, so every caller can reuse it.
        /// </summary>
        [ SuppressMessage ( "Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly." ) ]
        public static readonly SqlStatementOption Empty = new SqlStatementOption ().AsReadOnly ();

        public SqlStatementOption () {
            blocks = new List<SqlStatementBlock> ();
            // Blocks are matched with the same comparer as the blocks of a template.
            blockMap = new Dictionary<SqlStatementBlockIdentity, SqlStatementBlock> ( Comparer );
        }

        private SqlStatementOption ( SqlStatementOption option ) {
            blocks = new List<SqlStatementBlock> ( option.blocks );
            blockMap = new Dictionary<SqlStatementBlockIdentity, SqlStatementBlock> ( option.blockMap, Comparer );
            isReadOnly = true;
        }

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly List<SqlStatementBlock> blocks;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly Dictionary<SqlStatementBlockIdentity, SqlStatementBlock> blockMap;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly bool isReadOnly;

        public int Count {
            get {
                return blocks.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return isReadOnly;
            }
        }

        public SqlStatementBlockIdentityComparer Comparer {
            get {
                return SqlStatementBlockIdentityComparer.Default;
            }
        }

        /// <summary>
        /// Adds a block parsed from template text; "Key:Zone" names a zoned block.
        /// </summary>
        public void Add ( string key, string statement ) {
            Add ( new SqlStatementBlock ( key, statement ) );
        }

        public void Add ( string key, SqlStatementPart part ) {
            Add ( new SqlStatementBlock ( new SqlStatementBlockIdentity ( key ), part ) );
        }

        /// <summary>
        /// A block with the identity of an earlier one replaces it, as a later block does in a
        /// template.
        /// </summary>
        public void Add ( SqlStatementBlock block ) {
            if ( block == null ) {
                throw new ArgumentNullException ( "block" );
            }
            if ( isReadOnly ) {
                throw new NotSupportedException ();
            }
            SqlStatementBlock oldBlock;
            if ( blockMap.TryGetValue ( block.Identity, out oldBlock ) ) {
                blocks.Remove ( oldBlock );
            }
            blockMap[ block.Identity ] = block;
            blocks.Add ( block );
        }

        public bool TryGetValue ( SqlStatementBlockIdentity identity, out SqlStatementBlock block ) {
            return blockMap.TryGetValue ( identity, out block );
        }

        public SqlStatementOption AsReadOnly () {
            return isReadOnly ? this : new SqlStatementOption ( this );
        }

        /// <summary>
        /// Joins the options of a statement and of its connection; a block of the statement wins
        /// over a block of the connection with the same identity.
        /// </summary>
        public static SqlStatementOption Combine ( SqlStatementOption statementOption, SqlStatementOption connectionOption ) {
            if ( connectionOption == null || connectionOption.Count == 0 ) {
                return statementOption ?? Empty;
            }
            if ( statementOption == null || statementOption.Count == 0 ) {
                return connectionOption;
            }
            SqlStatementOption result = new SqlStatementOption ();
            foreach ( SqlStatementBlock block in connectionOption ) {
                result.Add ( block );
            }
            foreach ( SqlStatementBlock block in statementOption ) {
                result.Add ( block );
            }
            return result.AsReadOnly ();
        }

        public IEnumerator<SqlStatementBlock> GetEnumerator () {
            return blocks.GetEnumerator ();
        }

        IEnumerator IEnumerable.GetEnumerator () {
            return GetEnumerator ();
        }
    }
}
