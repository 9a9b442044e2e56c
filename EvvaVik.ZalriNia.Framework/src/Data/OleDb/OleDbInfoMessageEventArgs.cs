/*
 * Adapts the OLE DB provider's info-message event data to the framework's common info-message
 * shape. The internal constructor passes the native arguments to the generic base, so only this
 * assembly can create a wrapper. Each property reads straight through to the native arguments.
 */
using System.Data.OleDb;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.OleDb {
    /// <summary>Provides data for the <see cref="IDbConnection.InfoMessage"/> event.</summary>
    public class OleDbInfoMessageEventArgs : CommonInfoMessageEventArgs<System.Data.OleDb.OleDbInfoMessageEventArgs> {
        internal OleDbInfoMessageEventArgs(System.Data.OleDb.OleDbInfoMessageEventArgs eventArgs) : base(eventArgs) {}

        /// <inheritdoc cref="IDbInfoMessageEventArgs.Number"/>
        /// <remarks><inheritdoc cref="IDbInfoMessageEventArgs.Number"/></remarks>
        public override int Number {
            // The common Number maps to the native ErrorCode property for this provider.
            get { return NativeInfoMessageEventArgs.ErrorCode; }
        }
        /// <inheritdoc cref="IDbInfoMessageEventArgs.Message"/>
        /// <remarks><inheritdoc cref="IDbInfoMessageEventArgs.Message"/></remarks>
        public override string Message {
            get { return NativeInfoMessageEventArgs.Message; }
        }
        /// <inheritdoc cref="IDbInfoMessageEventArgs.Source"/>
        /// <remarks><inheritdoc cref="IDbInfoMessageEventArgs.Source"/></remarks>
        public override string Source {
            get { return NativeInfoMessageEventArgs.Source; }
        }
    }
}
