using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>SQL Server 交易事务</summary>
    public sealed class SqlTransaction : CommonDbTransaction<System.Data.SqlClient.SqlTransaction, SqlConnection, SqlDataAdapter, SqlCommand>
    {
        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="connection"></param>
        internal SqlTransaction(System.Data.SqlClient.SqlTransaction transaction, SqlConnection connection)
            : base(transaction, connection)
        {
        }

        #endregion
    }
}
