namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Web;
    using Configuration;
    using Properties;

    /// <summary>
    /// 實做 ICommonDbProvider 的共用 DbProvider 。
    /// </summary>
    /// <typeparam name="TUtility">指定 ICommonDbUtility 實做的類型。</typeparam>
    /// <typeparam name="TConnection">指定 ICommonDbConnection 實做的類型。</typeparam>
    /// <typeparam name="TTransaction">指定 ICommonDbTransaction 實做的類型。</typeparam>
    /// <typeparam name="TDataAdapter">指定 ICommonDbDataAdapter 實做的類型。</typeparam>
    /// <typeparam name="TCommand">指定 ICommonDbCommand 實做的類型。</typeparam>
    /// <typeparam name="TParameterCollection">指定 ICommonDbParameterCollection 實做的類型。</typeparam>
    /// <typeparam name="TParameter">指定 ICommonDbParameter 實做的類型。</typeparam>
    /// <typeparam name="TDataReader">指定 ICommonDbDataReader 實做的類型。</typeparam>
    /// <typeparam name="TDependency">指定 ICommonDbDependency 實做的類型。</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes",
        Justification = "OK, Needs.")]
    public abstract class CommonDbProvider<TUtility, TConnection, TTransaction, TDataAdapter, TCommand, TParameterCollection, TParameter, TDataReader, TDependency>
        : MarshalByRefObject, ICommonDbProvider
        where TUtility : class, ICommonDbUtility
        where TConnection : class, ICommonDbConnection
        where TTransaction : class, ICommonDbTransaction
        where TDataAdapter : class, ICommonDbDataAdapter
        where TCommand : class, ICommonDbCommand
        where TParameterCollection : class, ICommonDbParameterCollection
        where TParameter : class, ICommonDbParameter
        where TDataReader : class, ICommonDbDataReader
        where TDependency : class, ICommonDbDependency
    {
        /// <summary>
        /// Stays null until ICommonDbProvider.Initialize runs; nothing in this class sets it any
        /// other way.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CommonDbProviderElement configuration;


        /// <summary>
        /// 取得 DbProvider 的 Utility 共用功能集合。
        /// </summary>
        public abstract TUtility Utility { get; }


        /// <summary>
        /// 建立新的 DbProvider 的連線物件的具體實做。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="sqlTemplate">指定 DbProvider 的 SQL 範本集合。</param>
        /// <returns>傳回新的 DbProvider 的連線物件。</returns>
        protected abstract TConnection CreateConnectionImpl(ConnectionSetting setting, SqlTemplate sqlTemplate);


        /// <summary>
        /// 建立新的 DbProvider 的交易物件的具體實做。
        /// </summary>
        /// <param name="connection">指定 DbProvider 的連線物件。</param>
        /// <param name="il">指定 IsolationLevel 列舉中的交易隔離性值。</param>
        /// <returns>傳回新的 DbProvider 的交易物件。</returns>
        protected abstract TTransaction CreateTransactionImpl(TConnection connection, IsolationLevel il);


        /// <summary>
        /// 建立新的 DbProvider 的資料橋接器物件的具體實做。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的資料橋接器物件。</returns>
        protected abstract TDataAdapter CreateDataAdapterImpl();


        /// <summary>
        /// 建立新的 DbProvider 的命令物件的具體實做。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的命令物件。</returns>
        protected abstract TCommand CreateCommandImpl();


        /// <summary>
        /// 建立新的 DbProvider 的參數物件的具體實做。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的參數物件。</returns>
        protected abstract TParameter CreateParameterImpl();


        /// <summary>
        /// 建立新的 DbProvider 的資料讀取器物件的具體實做。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <param name="behavior">指定 CommandBehavior 列舉中的資料讀取器物件的行為。</param>
        /// <returns>傳回新的 DbProvider 的資料讀取器物件。</returns>
        protected abstract TDataReader CreateDataReaderImpl(TCommand command, CommandBehavior behavior);


        /// <summary>
        /// 建立新的 DbProvider 的參數集合物件的具體實做。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <returns>傳回新的 DbProvider 的參數集合物件。</returns>
        protected abstract TParameterCollection CreateParameterCollectionImpl(TCommand command);


        /// <summary>
        /// 初始化 DbProvider 類別的新執行個體。
        /// </summary>
        protected CommonDbProvider()
        {
        }


        #region ICommonDbProvider 成員

        /// <summary>
        /// 取得 DbProvider 的 Utility 共用功能集合。
        /// </summary>
        ICommonDbUtility ICommonDbProvider.Utility
        {
            // The explicit interface member hands back the strongly typed Utility, so callers
            // through ICommonDbProvider and through this class share the same object.
            get { return this.Utility; }
        }

        #endregion /ICommonDbProvider 成員

        /// <summary>
        /// 取得 DbProvider 的組態元素。
        /// </summary>
        protected virtual CommonDbProviderElement Configuration
        {
            // Null until Initialize has run, so an override of InitializeImpl is the earliest
            // point where this is filled.
            get { return this.configuration; }
        }

        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的連線設定物件。
        /// </summary>
        /// <param name="settings">指定 DbProvider 的參數設定。</param>
        /// <returns>傳回新的 DbProvider 的連線設定物件。</returns>
        public ConnectionSetting CreateConnectionSetting(ConnectionStringSettings settings)
        {
            // Only the null check lives here; building the setting object is left to
            // CreateConnectionSettingImpl so subclasses need not repeat the check.
            if (settings == null)
                throw new ArgumentNullException("settings");
            return this.CreateConnectionSettingImpl(settings);
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的連線物件。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="sqlTemplate">指定 DbProvider 的 SQL 範本集合。</param>
        /// <returns>傳回新的 DbProvider 的連線物件。</returns>
        public TConnection CreateConnection(ConnectionSetting setting, SqlTemplate sqlTemplate)
        {
            if (setting == null)
                throw new ArgumentNullException("setting");
            // sqlTemplate is passed through without a check, so implementations must accept a null
            // template.
            return this.CreateConnectionImpl(setting, sqlTemplate);
        }


        /// <summary>
        /// 給定參數設定與交易隔離性值後建立新的 DbProvider 的交易物件。
        /// </summary>
        /// <param name="connection">指定 DbProvider 的連線物件。</param>
        /// <param name="il">指定 IsolationLevel 列舉中的交易隔離性值。</param>
        /// <returns>傳回新的 DbProvider 的交易物件。</returns>
        public TTransaction CreateTransaction(TConnection connection, IsolationLevel il)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            // A transaction may only be opened on a connection made by this same provider
            // instance. Reference equality is used, so another instance of the same provider type
            // is refused too.
            if (!object.ReferenceEquals(this, connection.Provider))
                throw new ArgumentException(Resources.Argument_CommonDbProvider_DbProviderIsNoMatch, "connection");
            // Reached only after both checks pass, so CreateTransactionImpl can assume a non-null
            // connection that belongs to this provider.
            return this.CreateTransactionImpl(connection, il);
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的資料橋接器物件。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的資料橋接器物件。</returns>
        public TDataAdapter CreateDataAdapter()
        {
            // There is no argument to check, so the call goes straight to the implementation.
            return this.CreateDataAdapterImpl();
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的命令物件。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的命令物件。</returns>
        public TCommand CreateCommand()
        {
            return this.CreateCommandImpl();
        }


        /// <summary>
        /// 給定參數設定與命令物件後建立新的 DbProvider 的參數集合物件。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <returns>傳回新的 DbProvider 的參數集合物件。</returns>
        public TParameterCollection CreateParameterCollection(TCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // Implementations receive a non-null command and may read its native command at once.
            return this.CreateParameterCollectionImpl(command);
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的參數物件。
        /// </summary>
        /// <returns>傳回新的 DbProvider 的參數物件。</returns>
        public TParameter CreateParameter()
        {
            return this.CreateParameterImpl();
        }


        /// <summary>
        /// 給定參數設定、命令物件與行為後建立新的 DbProvider 的資料讀取器物件。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <param name="behavior">指定 CommandBehavior 列舉中的資料讀取器物件的行為。</param>
        /// <returns>傳回新的 DbProvider 的資料讀取器物件。</returns>
        public TDataReader CreateDataReader(TCommand command,
            CommandBehavior behavior)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // Implementations receive a non-null command; the behavior value is passed through
            // unchanged.
            return this.CreateDataReaderImpl(command, behavior);
        }


        /// <summary>
        /// 給定參數設定與佇列後啟始 DbProvider 的事件監控。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="queue">指定 DbProvider 的佇列名稱。</param>
        /// <returns>傳回 true 為啟始成功，傳回 false 則為失敗。</returns>
        public bool StartDependency(ConnectionSetting setting, string queue)
        {
            if (setting == null)
                throw new ArgumentNullException("setting");
            // A null queue is passed on as is. The base implementation throws
            // NotSupportedException whatever the arguments.
            return this.StartDependencyImpl(setting, queue);
        }


        /// <summary>
        /// 給定參數設定與佇列後停止 DbProvider 的事件監控。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="queue">指定 DbProvider 的佇列名稱。</param>
        /// <returns>傳回 true 為停止成功，傳回 false 則為失敗。</returns>
        public bool StopDependency(ConnectionSetting setting, string queue)
        {
            if (setting == null)
                throw new ArgumentNullException("setting");
            return this.StopDependencyImpl(setting, queue);
        }


        /// <summary>
        /// 給定參數設定後建立新的 DbProvider 的關聯性物件。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <param name="options">指定 DbProvider 的選項內容。</param>
        /// <param name="timeout">指定 DbProvider 的逾時時間。</param>
        /// <returns>傳回 DbProvider 的關聯性物件。</returns>
        public TDependency CreateDependency(TCommand command, string options, int timeout)
        {
            // Unlike the other factory methods, there is no null check on command here, so
            // CreateDependencyImpl receives whatever was passed.
            return this.CreateDependencyImpl(command, options, timeout);
        }


        #region ICommonDbProvider 成員

        /// Explicit interface definitions.
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Exists same member.")]
        void ICommonDbProvider.Initialize(CommonDbProviderElement commonDbProviderElement)
        {
            // This is the only route into the private Initialize, so configuration is set only
            // through the interface.
            this.Initialize(commonDbProviderElement);
        }
        ICommonDbConnection ICommonDbProvider.CreateConnection(ConnectionSetting setting,
            SqlTemplate sqlTemplate)
        {
            return this.CreateConnection(setting, sqlTemplate);
        }
        ICommonDbTransaction ICommonDbProvider.CreateTransaction(ICommonDbConnection connection,
            IsolationLevel il)
        {
            // The interface accepts any ICommonDbConnection, so it is narrowed to TConnection
            // first; then the typed overload runs its null and same-provider checks.
            return this.CreateTransaction(Framework.Utility.EnsureArgumentType<TConnection>(connection, "connection"), il);
        }
        ICommonDbDataAdapter ICommonDbProvider.CreateDataAdapter()
        {
            return this.CreateDataAdapter();
        }
        ICommonDbCommand ICommonDbProvider.CreateCommand()
        {
            return this.CreateCommand();
        }
        ICommonDbParameterCollection ICommonDbProvider.CreateParameterCollection(ICommonDbCommand command)
        {
            // The ICommonDbCommand is narrowed to TCommand before the typed overload runs its null
            // check.
            return this.CreateParameterCollection(Framework.Utility.EnsureArgumentType<TCommand>(command, "command"));
        }
        ICommonDbParameter ICommonDbProvider.CreateParameter()
        {
            return this.CreateParameter();
        }
        ICommonDbDataReader ICommonDbProvider.CreateDataReader(ICommonDbCommand command,
            CommandBehavior behavior)
        {
            // The command is narrowed to TCommand the same way before the reader is built.
            return this.CreateDataReader(Framework.Utility.EnsureArgumentType<TCommand>(command, "command"), behavior);
        }
        bool ICommonDbProvider.StartDependency(ConnectionSetting setting, string queue)
        {
            return this.StartDependency(setting, queue);
        }
        bool ICommonDbProvider.StopDependency(ConnectionSetting setting, string queue)
        {
            return this.StopDependency(setting, queue);
        }
        ICommonDbDependency ICommonDbProvider.CreateDependency(ICommonDbCommand command, string options, int timeout)
        {
            // The command is narrowed to TCommand before the dependency is built.
            return this.CreateDependency(Framework.Utility.EnsureArgumentType<TCommand>(command, "command"), options, timeout);
        }

        #endregion /ICommonDbProvider 成員

        /// <summary>
        /// 初始化 DbProvider 的具體實做。
        /// </summary>
        protected virtual void InitializeImpl()
        {
        }


        /// <summary>
        /// 給定參數設定建立新的 DbProvider 的連線設定物件的具體實做。
        /// </summary>
        /// <param name="settings">指定 DbProvider 的參數設定。</param>
        /// <returns>傳回新的 DbProvider 的連線設定物件。</returns>
        protected virtual ConnectionSetting CreateConnectionSettingImpl(ConnectionStringSettings settings)
        {
            // This is the default when a provider needs no setting type of its own.
            return new CommonConnectionSetting(settings);
        }


        /// <summary>
        /// 給定參數設定與佇列後啟始 DbProvider 的事件監控的具體實做。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="queue">指定 DbProvider 的佇列名稱。</param>
        /// <returns>傳回 true 為啟始成功，傳回 false 則為失敗。</returns>
        protected virtual bool StartDependencyImpl(ConnectionSetting setting, string queue)
        {
            // Providers without change monitoring keep this default, so StartDependency throws for
            // them.
            throw new NotSupportedException();
        }


        /// <summary>
        /// 給定參數設定與佇列後停止 DbProvider 的事件監控的具體實做。
        /// </summary>
        /// <param name="setting">指定 DbProvider 的連線設定。</param>
        /// <param name="queue">指定 DbProvider 的佇列名稱。</param>
        /// <returns>傳回 true 為停止成功，傳回 false 則為失敗。</returns>
        protected virtual bool StopDependencyImpl(ConnectionSetting setting, string queue)
        {
            // This default matches StartDependencyImpl: providers without monitoring throw here
            // too.
            throw new NotSupportedException();
        }


        /// <summary>
        /// 給定參數設定後建立新的 DbProvider 的觀察物件的具體實做。
        /// </summary>
        /// <param name="command">指定 DbProvider 的命令物件。</param>
        /// <param name="options">指定 DbProvider 的選項內容。</param>
        /// <param name="timeout">指定 DbProvider 的逾時時間。</param>
        /// <returns>傳回 DbProvider 的關聯性物件。</returns>
        protected virtual TDependency CreateDependencyImpl(TCommand command, string options, int timeout)
        {
            // By default CreateDependency is not supported and throws.
            throw new NotSupportedException();
        }


        /// <summary>
        /// 將 DbProvider 初始化為指定的組態元素。
        /// </summary>
        /// <param name="commonDbProviderElement">指定 DbProvider 的組態元素。</param>
        private void Initialize(CommonDbProviderElement commonDbProviderElement)
        {
            // The element is stored before InitializeImpl runs, so an override can read
            // Configuration during initialization.
            this.configuration = commonDbProviderElement;
            this.InitializeImpl();
        }
    }
}
