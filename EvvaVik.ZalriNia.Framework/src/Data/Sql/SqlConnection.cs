/*
 * Wraps a SQL Server client connection in the common connection base and adds two things:
 * forwarding of the native info-message event and debug tracing of client statistics. Native info
 * messages are rewrapped in the framework's event args and raised through OnInfoMessage.
 * Statistics collection is switched on at construction when data debug logging is enabled, and the
 * figures are traced once more on Dispose.
 */
using System.Diagnostics;
using System;
using System.Collections;

using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Data.Common;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Data.SqlClient;

namespace EvvaVik.ZalriNia.Framework.Data.Sql {
    public sealed class SqlConnection : CommonDbConnection<System.Data.SqlClient.SqlConnection, SqlProvider, SqlUtility, SqlTransaction, SqlDataAdapter, SqlCommand, SqlInfoMessageEventArgs> {

        private const int StatisticsTraceId = 1181;
        private const int TraceStatisticsErrorOccurredId = 1182;

        /// <summary>
        /// A null configuration gives a native connection with no connection string, but the null
        /// is still passed on to the base.
        /// </summary>
        public SqlConnection ( SqlProvider provider, ConnectionSetting configuration, SqlTemplate template )
            : base ( provider, configuration != null ? new System.Data.SqlClient.SqlConnection ( configuration.ConnectionString ) : new System.Data.SqlClient.SqlConnection (),
                      configuration, template ) {
            if ( Logging.Data.DebugEnabled () ) {
                NativeDbConnection.StatisticsEnabled = true;
            }
        }

        public override event EventHandler<SqlInfoMessageEventArgs> InfoMessage {
            add {
                // The proxy is attached only if ExistsInfoMessageHandler is false before this
                // handler is added, and detached after a removal once it is false again, so the
                // native event is hooked once however many handlers subscribe.
                if ( !ExistsInfoMessageHandler ) {
                    NativeDbConnection.InfoMessage += InfoMessageEventProxyHandler;
                }
                base.InfoMessage += value;
            }
            remove {
                base.InfoMessage -= value;
                if ( !ExistsInfoMessageHandler ) {
                    NativeDbConnection.InfoMessage -= InfoMessageEventProxyHandler;
                }
            }
        }

        [ SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging." ) ]
        internal void TraceStatistics ( bool resetAfterOutput ) {
            // Produces nothing unless both the framework diagnostic mode and data debug logging
            // are on.
            if ( !DataManager.DiagnosticMode || !Logging.Data.DebugEnabled () ) {
                return;
            }
            try {
                MultilineTraceStringBuilder builder = new MultilineTraceStringBuilder (
                    Resources.Log_Data_SqlConnection_StatisticsTraceTag,
                    0,
                    Resources.Log_Data_SqlConnection_StatisticsTraceHeader,
                    false );
                // RetrieveStatistics returns name/value pairs, and each pair becomes one line of
                // the multi-line trace.
                foreach ( DictionaryEntry item in NativeDbConnection.RetrieveStatistics () ) {
                    builder.Append ( item.Key.ToString (), item.Value );
                }
                Logging.Data.Debug ( StatisticsTraceId, builder.ToString () );
                if ( resetAfterOutput ) {
                    NativeDbConnection.ResetStatistics ();
                }
            } catch ( Exception e ) {
                // Any failure while reading or logging statistics is logged as a warning and
                // swallowed, so a caller such as Dispose carries on.
                Logging.Data.Warning ( LoggingTargets.Trace, TraceStatisticsErrorOccurredId,
                    Resources.Log_Data_SqlConnection_TraceStatisticsErrorOccurred, e );
            }
        }

        protected override void Dispose ( bool disposing ) {
            try {
                if ( disposing ) {
                    // Traces without a reset because the connection is being disposed. The finally
                    // block makes sure base disposal still runs.
                    TraceStatistics ( false );
                }
            } finally {
                base.Dispose ( disposing );
            }
        }

        private void InfoMessageEventProxyHandler ( object sender, System.Data.SqlClient.SqlInfoMessageEventArgs e ) {
            OnInfoMessage ( new SqlInfoMessageEventArgs ( e ) );
        }
    }
}
