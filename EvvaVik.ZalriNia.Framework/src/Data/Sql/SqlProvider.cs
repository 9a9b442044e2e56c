/*
 * Binds the SQL Server wrapper types into the common provider base, and each *Impl factory builds
 * one of them. Transactions start on the native connection behind a wrapper connection. Parameter
 * collections take the command's connection setting, and readers run the native command at once.
 * Notification start and stop go to SqlClient's static SqlDependency, keyed by connection string
 * and queue.
 */
using System.Configuration;
using System.Data;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>
    /// SQL Server ADO.NET 提供器（System.Data.SqlClient）
    /// </summary>
    public sealed class SqlProvider : CommonDbProvider<
        SqlUtility,
        SqlConnection,
        SqlTransaction,
        SqlDataAdapter,
        SqlCommand,
        SqlParameterCollection,
        SqlParameter,
        SqlDataReader,
        SqlDependency>
    {
        #region Private Static Readonly Fields

        /// <summary>
        /// All SqlProvider instances share this one SqlUtility, which carries only constants and no
        /// instance state.
        /// </summary>
        private static readonly SqlUtility UtilityInstance = new SqlUtility();

        #endregion

        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        public SqlProvider()
        {
        }

        #endregion

        #region Native-Encapsulated Funtions

        public override SqlUtility Utility
        {
            // Every call returns the same shared instance.
            get { return UtilityInstance; }
        }

        /// <summary>
        /// 创建 SQL Server 连接设置
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        protected override ConnectionSetting CreateConnectionSettingImpl(ConnectionStringSettings settings)
        {
            // CreateParameterCollectionImpl later casts the command's ConnectionSetting back to
            // this type, so settings used with this provider need to come from here.
            return new SqlConnectionSetting(settings);
        }

        protected override SqlConnection CreateConnectionImpl(ConnectionSetting setting, SqlTemplate sqlTemplate)
        {
            return new SqlConnection(this, setting, sqlTemplate);
        }

        protected override SqlTransaction CreateTransactionImpl(SqlConnection connection, IsolationLevel il)
        {
            // The server transaction starts here and is tied to the native connection. The wrapper
            // keeps both the native transaction and our connection.
            return new SqlTransaction(connection.NativeDbConnection.BeginTransaction(il), connection);
        }

        protected override SqlDataAdapter CreateDataAdapterImpl()
        {
            return new SqlDataAdapter();
        }

        protected override SqlCommand CreateCommandImpl()
        {
            return new SqlCommand(this);
        }

        protected override SqlParameterCollection CreateParameterCollectionImpl(SqlCommand command)
        {
            // The cast needs command.Connection to be set, with a SqlConnectionSetting. Parameters
            // added through the collection go straight into the native command's list.
            return new SqlParameterCollection(this, command.NativeDbCommand.Parameters, (SqlConnectionSetting)command.Connection.ConnectionSetting);
        }

        protected override SqlParameter CreateParameterImpl()
        {
            return new SqlParameter();
        }

        protected override SqlDataReader CreateDataReaderImpl(SqlCommand command, CommandBehavior behavior)
        {
            // The native command runs immediately. The behavior is passed through unchanged; for
            // example, CloseConnection closes the connection when the reader closes.
            return new SqlDataReader(command.NativeDbCommand.ExecuteReader(behavior));
        }

        /// <summary>
        /// 开始通知活动持续时间
        /// </summary>
        /// <returns>如果成功启动了 SqlDependency，则为 true；如果现有的 SqlDependency 与为 connectionString 指定的连接匹配，则为 false。</returns>
        protected override bool StartDependencyImpl(ConnectionSetting setting, string queue)
        {
            // This is a static SqlClient call, so the listener is shared per connection string and
            // queue, not per provider.
            return System.Data.SqlClient.SqlDependency.Start(setting.ConnectionString, queue);
        }

        /// <summary>
        /// 停止在后续 SqlDependency 对象中使用的通知
        /// </summary>
        /// <param name="setting"></param>
        protected override bool StopDependencyImpl(ConnectionSetting setting, string queue)
        {
            // It must be given the same connection string and queue that were used in
            // StartDependencyImpl.
            return System.Data.SqlClient.SqlDependency.Stop(setting.ConnectionString, queue);
        }

        /// <summary>
        /// 创建通知持续时间
        /// </summary>
        /// <param name="command"></param>
        /// <param name="options"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        protected override SqlDependency CreateDependencyImpl(SqlCommand command, string options, int timeout)
        {
            // Options and timeout are passed to the wrapper unchanged.
            return new SqlDependency(command, options, timeout);
        }

        #endregion
    }
}
