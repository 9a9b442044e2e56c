/*
 * Resolves named statement blocks of one SQL template into SQL text under a build option. Each
 * lookup goes first to blocks supplied by the option and then to the template's own block map, and
 * for every name a zone-qualified identity is tried before the zone-less one. Resolve hands the
 * writing to a new SqlStatementWriter each time, but the expansion counters live here. They are
 * therefore shared by every Resolve on the same builder, which lets one-time expansion skip blocks
 * already written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {

    public sealed class SqlStatementBuilder {

        /// <summary>
        /// Event id for the warning that Resolve logs when no block matches a name.
        /// </summary>
        private const int NormalVariablePartWarningId = 1151;

        public SqlStatementBuilder ( SqlTemplate template, SqlStatementBuildOption buildOption ) {
            if ( template == null ) {
                throw new ArgumentNullException ( "template" );
            }
            if ( buildOption == null ) {
                throw new ArgumentNullException ( "buildOption" );
            }
            path = template.Path;
            // The block map is fetched once here and reused by every later lookup.
            statementBlockMap = template.GetSqlStatementBlockMap ();
            this.buildOption = buildOption;
            // Counter keys use the statement option's comparer, so identities that the option
            // treats as equal share one counter.
            expansionCounters = new Dictionary<SqlStatementBlockIdentity, int> ( buildOption.SqlStatementOption.Comparer );
        }

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly string path;
        private readonly IDictionary<SqlStatementBlockIdentity, SqlStatementBlock> statementBlockMap;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly SqlStatementBuildOption buildOption;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly IDictionary<SqlStatementBlockIdentity, int> expansionCounters;

        public string Path {
            get {
                return path;
            }
        }

        public SqlStatementBuildOption SqlStatementBuildOption {
            get {
                return buildOption;
            }
        }

        internal IDictionary<SqlStatementBlockIdentity, int> ExpansionCounters {
            get {
                return expansionCounters;
            }
        }

        /// <summary>
        /// Returns true only when the named block is found and at least one of its parts reports
        /// needing a parameter. A missing block gives false instead of an error.
        /// </summary>
        public bool NeedParameter ( string name ) {
            if ( name == null ) {
                throw new ArgumentNullException ( "name" );
            }
            if ( name.Length == 0 ) {
                throw new ArgumentException ( Resources.Argument_EmptyName, "name" );
            }
            SqlStatementBlock statementBlock;
            if ( !TryGetBlock ( name, buildOption.Zone, out statementBlock ) ) {
                return false;
            }
            foreach ( SqlStatementPart part in statementBlock.SqlStatementParts ) {
                if ( part.NeedParameter ( this, true ) ) {
                    return true;
                }
            }
            return false;
        }

        public bool Exists ( string name ) {
            if ( name == null ) {
                throw new ArgumentNullException ( "name" );
            }
            if ( name.Length == 0 ) {
                throw new ArgumentException ( Resources.Argument_EmptyName, "name" );
            }
            SqlStatementBlock statementBlock;
            return TryGetBlock ( name, buildOption.Zone, out statementBlock );
        }

        /// <summary>
        /// Public form: always expands fully, records the expansion in the counters and keeps
        /// parameter parts.
        /// </summary>
        public string Resolve ( string name ) {
            return Resolve ( name, false, true, false );
        }

        internal string Resolve ( string name, bool oneTimeExpansion, bool saveExpansionState, bool ignoreParameterPart ) {
            if ( name == null ) {
                throw new ArgumentNullException ( "name" );
            }
            if ( name.Length == 0 ) {
                throw new ArgumentException ( Resources.Argument_EmptyName, "name" );
            }
            SqlStatementWriter writer = new SqlStatementWriter ( this, ignoreParameterPart );
            // A missing block only logs a warning, and the result is then an empty string.
            if ( writer.AppendVariable ( name, oneTimeExpansion, saveExpansionState ) == SqlStatementAppendResult.NotFound ) {
                Logging.Data.Warning ( LoggingTargets.Trace, NormalVariablePartWarningId,
                    Resources.Log_Data_SqlStatementNormalVariablePart_Warning, name );
            }
            return writer.ToString ();
        }

        internal bool TryGetBlock ( string searchName, string searchZone, out SqlStatementBlock block ) {
            // For example, with Zone "X", the name "A" tries (A, X) and then (A, null), while a
            // null zone tries only (A, null).
            return ((searchZone != null && TryGetBlock ( new SqlStatementBlockIdentity ( searchName, searchZone ), out block )) ||
                TryGetBlock ( new SqlStatementBlockIdentity ( searchName, null ), out block ));
        }

        internal bool TryGetBlock ( SqlStatementBlockIdentity identity, out SqlStatementBlock block ) {
            // A block supplied by the option takes precedence over a template block with the same
            // identity.
            return buildOption.SqlStatementOption.TryGetValue ( identity, out block ) || statementBlockMap.TryGetValue ( identity, out block );
        }
    }
}
