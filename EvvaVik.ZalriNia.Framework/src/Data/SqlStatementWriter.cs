/*
 * Accumulates SQL text for one builder while expanding blocks, and reports for each block whether
 * anything was printed inside it. A stack of flags holds one entry per block being expanded. Parts
 * print back into this writer, and nested blocks push their own flag. Each appended literal marks
 * the innermost block, and every enclosing block that is still unmarked, as printed.
 */
using System;
using System.Collections.Generic;

using System.Text;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {

    public sealed class SqlStatementWriter {

        internal SqlStatementWriter ( SqlStatementBuilder builder, bool ignoreParameterPart ) {
            this.builder = builder;
            this.ignoreParameterPart = ignoreParameterPart;
        }

        private readonly SqlStatementBuilder builder;
        private readonly bool ignoreParameterPart;
        private readonly StringBuilder buffer = new StringBuilder ();
        private readonly Stack<bool> printCheckStack = new Stack<bool> ();

        private bool Mark {
            get {
                return printCheckStack.Peek ();
            }
        }

        public override string ToString () {
            return buffer.ToString ();
        }

        public SqlStatementAppendResult AppendVariable ( string name, bool oneTimeExpansion, bool saveExpansionState ) {
            SqlStatementBlock statementBlock;
            if ( !builder.TryGetBlock ( name, builder.SqlStatementBuildOption.Zone, out statementBlock ) ) {
                return SqlStatementAppendResult.NotFound;
            }
            // Under one-time expansion, a block already present in the builder's counters is
            // skipped but still reported as Success.
            if ( oneTimeExpansion && builder.ExpansionCounters.ContainsKey ( statementBlock.Identity ) ) {
                return SqlStatementAppendResult.Success;
            }
            int count;
            // The counter is raised before printing, so a nested reference to the same block
            // during this expansion already sees it.
            if ( saveExpansionState ) {
                if ( builder.ExpansionCounters.TryGetValue ( statementBlock.Identity, out count ) ) {
                    builder.ExpansionCounters[ statementBlock.Identity ] = ++count;
                } else {
                    builder.ExpansionCounters.Add ( statementBlock.Identity, 1 );
                }
            }
            BeginMark ();
            try {
                foreach ( SqlStatementPart part in statementBlock.SqlStatementParts ) {
                    if ( ignoreParameterPart && part.NeedParameter ( builder, false ) ) {
                        continue;
                    }
                    part.Print ( builder, this );
                }
                // Empty means the block was found but none of its parts appended any literal.
                return Mark ? SqlStatementAppendResult.Success : SqlStatementAppendResult.Empty;
            } finally {
                EndMark ();
            }
        }

        public void AppendLiteral ( string value ) {
            // A null literal is ignored and does not mark the block, whereas an empty string still
            // marks it.
            if ( value == null ) {
                return;
            }
            Append ( value );
        }

        private void Append ( string value ) {
            buffer.Append ( value );
            CheckMark ();
        }

        private void BeginMark () {
            printCheckStack.Push ( false );
        }

        private void EndMark () {
            printCheckStack.Pop ();
        }

        /// <summary>
        /// Must run inside AppendVariable, because Peek on an empty stack throws. For example, a
        /// stack of true,false,false (bottom to top) pops two entries (i=2), stops at true and
        /// pushes two true entries, giving true,true,true.
        /// </summary>
        private void CheckMark () {
            if ( printCheckStack.Peek () ) {
                return;
            }
            int i = 0;
            do {
                printCheckStack.Pop ();
                i++;
                if ( printCheckStack.Count <= 0 ) {
                    break;
                }
            } while ( !printCheckStack.Peek () );
            while ( i-- > 0 ) {
                printCheckStack.Push ( true );
            }
        }
    }
}
