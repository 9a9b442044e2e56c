/*
 * Binds the generic common command base to the SQL Server client types, each instance wrapping a
 * newly created native command.
 */
using System.Diagnostics.CodeAnalysis;
using System.Data.SqlClient;

using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql {
    public sealed class SqlCommand : CommonDbCommand<System.Data.SqlClient.SqlCommand, SqlProvider, SqlConnection, SqlTransaction, SqlParameterCollection, SqlParameter, SqlDataReader> {

        /// <summary>
        /// Internal, so only code in this assembly can create one.
        /// </summary>
        internal SqlCommand ( SqlProvider provider )
            : base ( provider, new System.Data.SqlClient.SqlCommand () ) {
        }
    }
}
