namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    using System.Data;
    using Common;

    /// <summary>
    /// SQLite 提供者。
    /// </summary>
    public sealed class SQLiteProvider
        : CommonDbProvider<SQLiteUtility, SQLiteConnection, SQLiteTransaction, SQLiteDataAdapter,
          SQLiteCommand, SQLiteParameterCollection, SQLiteParameter, SQLiteDataReader, SQLiteDependency>
    {
        /// <summary>
        /// 工具物件。
        /// </summary>
        private static readonly SQLiteUtility UtilityInstance = new SQLiteUtility();


        /// <summary>
        /// 初始化 SQLiteProvider 類別的新執行個體。
        /// </summary>
        public SQLiteProvider()
        {
        }


        /// <summary>
        /// 取得 DbProvider 的 Utility 共用功能集合。
        /// </summary>
        public override SQLiteUtility Utility
        {
            // One static utility object is shared by every SQLiteProvider instance, so it must
            // keep no per-provider state.
            get { return UtilityInstance; }
        }


        /// <summary>
        /// 建立新的 DbProvider 的連線物件的具體實做。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="sqlTemplate">指定 DbProvider 的 SQL 範本集合。</param>
        /// <returns>傳回新的 DbProvider 的連線物件。</returns>
        protected override SQLiteConnection CreateConnectionImpl(ConnectionSetting setting, SqlTemplate sqlTemplate)
        {
            // The connection is given this provider, which is the object CreateTransaction later
            // compares by reference.
            return new SQLiteConnection(this, setting, sqlTemplate);
        }


        /// <summary>
        /// 給定參數設定與交易隔離性值後建立新的 DbProvider 的交易物件。
        /// </summary>
        /// <param name="connection">指定 DbProvider 的連線物件。</param>
        /// <param name="il">指定 IsolationLevel 列舉中的交易隔離性值。</param>
        /// <returns>傳回新的 DbProvider 的交易物件。</returns>
        protected override SQLiteTransaction CreateTransactionImpl(SQLiteConnection connection, IsolationLevel il)
        {
            // The native transaction is begun on the wrapped connection before the wrapper exists;
            // if BeginTransaction throws, no wrapper is created.
            return new SQLiteTransaction(connection.NativeDbConnection.BeginTransaction(il), connection);
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的資料橋接器物件。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的資料橋接器物件。</returns>
        protected override SQLiteDataAdapter CreateDataAdapterImpl()
        {
            return new SQLiteDataAdapter();
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的命令物件。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的命令物件。</returns>
        protected override SQLiteCommand CreateCommandImpl()
        {
            // The command keeps this provider so that it can build its own parameter collection
            // through it.
            return new SQLiteCommand(this);
        }


        /// <summary>
        /// 給定參數設定與命令物件後建立新的 DbProvider 的參數集合物件。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <returns>傳回新的 DbProvider 的參數集合物件。</returns>
        protected override SQLiteParameterCollection CreateParameterCollectionImpl(SQLiteCommand command)
        {
            // The wrapper sits over the native command's own parameter list, so parameters added
            // through it go onto the native command.
            return new SQLiteParameterCollection(this, command.NativeDbCommand.Parameters);
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的參數物件。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的參數物件。</returns>
        protected override SQLiteParameter CreateParameterImpl()
        {
            return new SQLiteParameter();
        }


        /// <summary>
        /// 給定參數設定、命令物件與行為後建立新的 DbProvider 的資料讀取器物件。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <param name="behavior">指定 CommandBehavior 列舉中的資料讀取器物件的行為。</param>
        /// <returns>傳回新的 DbProvider 的資料讀取器物件。</returns>
        protected override SQLiteDataReader CreateDataReaderImpl(SQLiteCommand command, CommandBehavior behavior)
        {
            // The native reader is opened here, so a failure in executing the SQL comes up from
            // this call.
            return new SQLiteDataReader(command.NativeDbCommand.ExecuteReader(behavior));
        }
    }
}
