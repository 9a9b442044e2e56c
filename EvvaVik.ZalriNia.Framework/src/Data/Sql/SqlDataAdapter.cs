using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>
    /// SQL Server specific general API for filling a <see cref="System.Data.DataSet"/>
    /// </summary>
    public sealed class SqlDataAdapter : CommonDbDataAdapter<System.Data.SqlClient.SqlDataAdapter, SqlCommand>
    {
        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        public SqlDataAdapter()
            : base(new System.Data.SqlClient.SqlDataAdapter())
        {
        }

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        /// <param name="selectCommand"></param>
        public SqlDataAdapter(SqlCommand selectCommand)
            : this()
        {
            // The parameterless constructor creates the native adapter first, so the select
            // command is attached to an existing adapter rather than replacing it.
            SelectCommand = selectCommand;
        }

        #endregion
    }
}
