/*
 * Adapts the SQL Server client's info-message event data to the framework's common info-message
 * shape. The internal constructor passes the native arguments to the generic base, so only this
 * assembly can create a wrapper. Message and Source read straight through to the native arguments.
 */
using System.Data.SqlClient;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql {
    /// <summary>Provides data for the <see cref="IDbConnection.InfoMessage"/> event.</summary>
    public class SqlInfoMessageEventArgs : CommonInfoMessageEventArgs<System.Data.SqlClient.SqlInfoMessageEventArgs> {
        internal SqlInfoMessageEventArgs(System.Data.SqlClient.SqlInfoMessageEventArgs eventArgs) : base(eventArgs) {}

        /// <inheritdoc cref="IDbInfoMessageEventArgs.Number"/>
        /// <remarks><inheritdoc cref="IDbInfoMessageEventArgs.Number"/></remarks>
        public override int Number {
            // The native event carries an Errors collection that can hold several entries, and
            // only the first entry's Number is reported here.
            get { return NativeInfoMessageEventArgs.Errors[0].Number; }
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
