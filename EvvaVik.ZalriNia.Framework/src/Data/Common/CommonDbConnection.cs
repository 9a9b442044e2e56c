using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    #region CommonDbConnection class

    /// <summary>
    /// <see cref="System.Data.IDbConnection"/> の透過的な拡張を行う抽象クラスです。
    /// </summary>
    /// <typeparam name="T">継承先で実装する<see cref="System.Data.IDbConnection"/>の具象型。</typeparam>
    /// <typeparam name="TProvider">継承先で実装する<see cref="ICommonDbProvider"/>の具象型。</typeparam>
    /// <typeparam name="TUtility">継承先で実装する<see cref="ICommonDbUtility"/>の具象型。</typeparam>
    /// <typeparam name="TTransaction">継承先で実装する<see cref="ICommonDbTransaction"/>の具象型。</typeparam>
    /// <typeparam name="TDataAdapter">継承先で実装する<see cref="ICommonDbDataAdapter"/>の具象型。</typeparam>
    /// <typeparam name="TCommand">継承先で実装する<see cref="ICommonDbCommand"/>の具象型。</typeparam>
    /// <typeparam name="TInfoMessageEventArgs">継承先で実装する<see cref="ICommonInfoMessageEventArgs"/>の具象型。</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes",
        Justification = "OK, Needs.")]
    public abstract class CommonDbConnection<T, TProvider, TUtility, TTransaction, TDataAdapter, TCommand, TInfoMessageEventArgs>
        : Component, ICommonDbConnection
        where T : class, IDbConnection
        where TProvider : class, ICommonDbProvider
        where TUtility : class, ICommonDbUtility
        where TTransaction : class, ICommonDbTransaction
        where TDataAdapter : class, ICommonDbDataAdapter
        where TCommand : class, ICommonDbCommand
        where TInfoMessageEventArgs : EventArgs, ICommonInfoMessageEventArgs
    {
        #region Fields

        /// <summary>
        /// 情報メッセージイベントのイベントキー。
        /// </summary>
        private static readonly object InfoMessageEventKey = new object();

        /// <summary>
        /// (<see cref="ICommonDbConnection.InfoMessage"/> 用) 情報メッセージイベントのイベントキー。
        /// </summary>
        private static readonly object CommonInfoMessageEventKey = new object();

        /// <summary>
        /// <see cref="ICommonDbProvider"/>。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TProvider provider;

        /// <summary>
        /// 派生型で実装された<see cref="T:System.Data.IDbConnection"/>。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T connection;

        /// <summary>
        /// 接続設定。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConnectionSetting connectionSetting;

        /// <summary>
        /// <see cref="ICommonDbConnection"/> で使用するデフォルトの SQL テンプレート。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SqlTemplate defaultTemplate;

        /// <summary>
        /// イベント ハンドラの一覧。
        /// </summary>
        private readonly EventHandlerList eventHandlers = new EventHandlerList();

        #endregion

        #region Constructors

        /// <summary>
        /// <see cref="CommonDbConnection{T, TProvider, TUtility, TTransaction, TDataAdapter, TCommand, TInfoMessageEventArgs}"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="provider">
        /// 継承先で実装する<see cref="ICommonDbProvider"/>の具象型。<see cref="Provider"/> プロパティで公開されます。
        /// </param>
        /// <param name="connection">このインスタンスのベースとなる<see cref="System.Data.IDbConnection"/>。</param>
        /// <param name="connectionSetting">この <see cref="ICommonDbConnection"/> を初期化するサービスを取得するために使用される値。</param>
        /// <param name="defaultTemplate">
        /// <see cref="ICommonDbConnection.CreateAdapter(String)"/> などで使用するデフォルトの SQL テンプレート。
        /// </param>
        protected CommonDbConnection(TProvider provider, T connection, ConnectionSetting connectionSetting, SqlTemplate defaultTemplate)
        {
            // Stored as given with no null check; a null provider only fails later when Utility,
            // CreateAdapter, CreateCommand or BeginTransaction dereference it.
            this.provider = provider;
            this.connection = connection;
            this.connectionSetting = connectionSetting;
            // A null template is allowed here; the name-only CreateAdapter and CreateCommand
            // overloads then throw InvalidOperationException instead of building a statement.
            this.defaultTemplate = defaultTemplate;
        }

        #endregion

        #region Events

        /// <summary>
        /// 継承先でラップした情報メッセージイベント (provider からの警告または情報メッセージ) を処理します。
        /// </summary>
        public virtual event EventHandler<TInfoMessageEventArgs> InfoMessage
        {
            // Both keys share one EventHandlerList, so the typed event and the interface event
            // keep separate handler chains that are combined per key.
            add { this.eventHandlers.AddHandler(InfoMessageEventKey, value); }
            remove { this.eventHandlers.RemoveHandler(InfoMessageEventKey, value); }
        }

        /// <summary>
        /// Provider からの警告または情報メッセージ イベントを処理します。
        /// </summary>
        event InfoMessageEventHandler ICommonDbConnection.InfoMessage
        {
            add
            {
                // The proxy is subscribed only when the first interface handler arrives, so the
                // typed event carries at most one proxy entry however many interface handlers are
                // added.
                if (this.eventHandlers[CommonInfoMessageEventKey] == null)
                {
                    // Going through the virtual InfoMessage event lets a derived override attach
                    // its provider source when the first handler of either kind appears.
                    InfoMessage += InfoMessageEventProxyHandler;
                }

                this.eventHandlers.AddHandler(CommonInfoMessageEventKey, value);
            }

            remove
            {
                // Removal runs before the empty check so that removing the last interface handler
                // also drops the proxy from the typed event.
                this.eventHandlers.RemoveHandler(CommonInfoMessageEventKey, value);

                // An empty delegate chain reads back as null from EventHandlerList, which is what
                // marks the last interface handler as gone.
                if (this.eventHandlers[CommonInfoMessageEventKey] == null)
                {
                    InfoMessage -= InfoMessageEventProxyHandler;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// <see cref="ICommonDbConnection"/> の <see cref="ICommonDbProvider"/> を取得します。
        /// </summary>
        public virtual TProvider Provider
        {
            get { return this.provider; }
        }

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> で使用される派生型で実装された<see cref="T:System.Data.IDbConnection"/>を取得します。
        /// </summary>
        /// <remarks>
        /// 派生型で実装された<see cref="T:System.Data.IDbConnection"/>を直接操作するため、十分ご注意ください。
        /// </remarks>
        public virtual T NativeDbConnection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// <see cref="ICommonDbConnection"/> で使用される派生型で実装された<see cref="ICommonDbUtility"/>を取得します。
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "OK.")]
        public virtual TUtility Utility
        {
            get
            {
                // The provider exposes its utility through the interface type, so a provider whose
                // utility is not TUtility is reported as an implementation error, not a cast
                // failure.
                TUtility utility = this.provider.Utility as TUtility;
                if (utility == null)
                    throw new InvalidImplementException(Resources.InvalidImplement_CommonDbConnection_Utility);

                return utility;
            }
        }

        /// <summary>
        /// <see cref="ICommonDbConnection"/> を初期化する接続設定を取得します。
        /// </summary>
        public virtual ConnectionSetting ConnectionSetting
        {
            get { return this.connectionSetting; }
        }

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> で使用される接続文字列を取得します。
        /// </summary>
        /// <seealso cref="NativeDbConnection"/>
        public virtual string ConnectionString
        {
            get { return this.connection.ConnectionString; }
        }

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> に関連付けられたサーバーのバージョンを表す文字列を取得します。
        /// </summary>
        public virtual string ServerVersion
        {
            get
            {
                // ServerVersion exists only on DbConnection and not on IDbConnection, so a native
                // connection that is not a DbConnection cannot answer it.
                DbConnection nativeDbConnection = this.connection as DbConnection;
                if (nativeDbConnection == null)
                    throw new NotSupportedException();

                return nativeDbConnection.ServerVersion;
            }
        }

        /// <summary>
        /// 接続を確立しようとしているときに <see cref="ICommonDbConnection"/> が終了し、エラーを生成するまでに待機する時間を取得します。
        /// </summary>
        public virtual int ConnectionTimeout
        {
            get { return this.connection.ConnectionTimeout; }
        }

        /// <summary>
        /// 現在開いているデータベースの名前、または接続が開く前に使用されるデータベースの名前を取得します。
        /// </summary>
        public virtual string Database
        {
            get { return this.connection.Database; }
        }

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> の状態を指定する <see cref="ConnectionState"/> 列挙値を取得します。
        /// </summary>
        public virtual ConnectionState State
        {
            get { return this.connection.State; }
        }

        /// <summary>
        /// <see cref="ICommonDbConnection"/> で使用するデフォルトの SQL テンプレートを取得します。
        /// このテンプレートは <see cref="ICommonDbConnection.CreateAdapter(String)"/> メソッドなどの実装で使用されます。
        /// </summary>
        public virtual SqlTemplate SqlTemplate
        {
            get { return this.defaultTemplate; }
        }

        #endregion

        #region Implemented by ICommonDbConnection

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> で使用される派生型で実装された<see cref="T:System.Data.IDbConnection"/>を取得します。
        /// </summary>
        /// <remarks>
        /// 派生型で実装された<see cref="T:System.Data.IDbConnection"/>を直接操作するため、
        /// 十分ご注意ください。
        /// </remarks>
        IDbConnection ICommonDbConnection.NativeDbConnection
        {
            get { return this.NativeDbConnection; }
        }

        /// <summary>
        /// <see cref="ICommonDbConnection"/> の <see cref="ICommonDbProvider"/> を取得します。
        /// </summary>
        ICommonDbProvider ICommonDbConnection.Provider
        {
            get { return this.Provider; }
        }

        /// <summary>
        /// <see cref="ICommonDbConnection"/> で使用される派生型で実装された<see cref="ICommonDbUtility"/>を取得します。
        /// </summary>
        ICommonDbUtility ICommonDbConnection.Utility
        {
            get { return this.Utility; }
        }

        #endregion

        #region Implemented by IDbConnection

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> で使用される接続文字列を取得または設定します。
        /// </summary>
        /// <seealso cref="IDbConnection.ConnectionString"/>
        /// <seealso cref="NativeDbConnection"/>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Exists same member.")]
        string IDbConnection.ConnectionString
        {
            get { return this.ConnectionString; }
            // The connection string is fixed by the native connection given at construction;
            // writing it through IDbConnection is refused rather than passed on.
            set { throw new NotSupportedException(Resources.NotSupported_PropertyIsReadOnly); }
        }

        #endregion

        #region Instance properties

        /// <summary>
        /// 情報メッセージイベントのイベント ハンドラが存在するかどうかを示す値を取得します。
        /// </summary>
        protected virtual bool ExistsInfoMessageHandler
        {
            // Derived event accessors read this before and after changing handlers to know when to
            // attach or detach their native message source.
            get { return this.eventHandlers[InfoMessageEventKey] != null; }
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// 継承先で実装する<see cref="ICommonDbDataAdapter"/>の具象型を新規に作成します。
        /// </summary>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        public virtual TDataAdapter CreateAdapter()
        {
            // The provider returns the interface type; a null or mismatched result becomes
            // InvalidImplementException so callers never receive a null adapter.
            TDataAdapter adapter = this.Provider.CreateDataAdapter() as TDataAdapter;
            if (adapter == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbConnection_CreateDataAdapter);

            return adapter;
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        public virtual TDataAdapter CreateAdapter(string name)
        {
            return this.CreateAdapter(name, null);
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        public virtual TDataAdapter CreateAdapter(string name, SqlStatementOption statementOption)
        {
            // Checked here so the caller gets a clear error rather than a failure from inside
            // SqlStatement when no default template was supplied.
            if (this.defaultTemplate == null)
                throw new InvalidOperationException(Resources.InvalidOperation_CommonDbConnection_NoDefaultTemplate);

            return this.CreateAdapter(new SqlStatement(this.defaultTemplate, name, statementOption));
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルの SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        public virtual TDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateAdapter(new SqlStatement(sqlTemplate, name));
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルの SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        public virtual TDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateAdapter(new SqlStatement(sqlTemplate, name, statementOption));
        }

        /// <summary>
        /// 指定した SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="sqlStatement">
        /// Select コマンドの実行に使用された<see cref="SqlStatement"/> 。
        /// </param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        public virtual TDataAdapter CreateAdapter(SqlStatement sqlStatement)
        {
            TDataAdapter adapter = this.CreateAdapter();
            // The adapter gets a command bound to this connection, so filling through it uses this
            // connection and its open state.
            adapter.SelectCommand = this.CreateCommand(sqlStatement);

            return adapter;
        }

        /// <summary>
        /// 継承先で実装する<see cref="ICommonDbCommand"/>の具象型を新規に作成します。
        /// </summary>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        public virtual TCommand CreateCommand()
        {
            // A provider that yields null or another command type is treated as an implementation
            // error.
            TCommand command = this.provider.CreateCommand() as TCommand;
            if (command == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbConnection_CreateCommand);

            // Every command built here is tied to this wrapper, not to the native connection, so
            // command-side hooks can reach Utility through Connection.
            command.Connection = this;
            return command;
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        public virtual TCommand CreateCommand(string name)
        {
            return this.CreateCommand(name, null);
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        public virtual TCommand CreateCommand(string name, SqlStatementOption statementOption)
        {
            if (this.defaultTemplate == null)
                throw new InvalidOperationException(Resources.InvalidOperation_CommonDbConnection_NoDefaultTemplate);

            return this.CreateCommand(new SqlStatement(this.defaultTemplate, name, statementOption));
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルの SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        public virtual TCommand CreateCommand(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateCommand(new SqlStatement(sqlTemplate, name));
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルと SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        public virtual TCommand CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateCommand(new SqlStatement(sqlTemplate, name, statementOption));
        }

        /// <summary>
        /// 指定した SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="sqlStatement">実行する<see cref="SqlStatement"/>。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        public virtual TCommand CreateCommand(SqlStatement sqlStatement)
        {
            TCommand command = this.CreateCommand();
            command.SqlStatement = sqlStatement;

            return command;
        }

        /// <summary>
        /// 継承先で実装する<see cref="ICommonDbTransaction"/>の具象型を新規に作成します。 
        /// </summary>
        /// <returns>新しく作成された<see cref="ICommonDbTransaction"/>。</returns>
        public virtual TTransaction BeginTransaction()
        {
            // Unspecified leaves the isolation level to the provider's default.
            return this.BeginTransaction(IsolationLevel.Unspecified);
        }

        /// <summary>
        /// 指定した分離レベルでトランザクションを開始します。
        /// </summary>
        /// <param name="il">この接続で使用する分離レベル。</param>
        /// <returns>新しく作成された<see cref="ICommonDbTransaction"/>。</returns>
        public virtual TTransaction BeginTransaction(IsolationLevel il)
        {
            // The connection is opened on demand only when it is Closed; any other state is passed
            // to the provider as is, and a failed open throws before a transaction is created.
            this.EnsureOpen();

            // The provider receives this wrapper, not the native connection, so the transaction it
            // builds is bound to the wrapper.
            TTransaction transaction = this.provider.CreateTransaction(this, il) as TTransaction;
            if (transaction == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbConnection_CreateTransaction);

            return transaction;
        }

        /// <summary>
        /// データベースに接続します。
        /// </summary>
        public virtual void Open()
        {
            try
            {
                this.connection.Open();
            }
            catch (DbException err)
            {
                // In diagnostic mode the log also carries the configured connection string, with
                // password keys removed first; otherwise only the setting name and message are
                // written.
                if (DataManager.DiagnosticMode)
                {
                    Logging.Data.Warning(LoggingTargets.Trace,
                        Logging.DataCommonCommonDbConnectionCannotOpenWithDetail,
                        Resources.Log_Data_CommonDbConnection_CannotOpenWithDetail,
                        this.ConnectionSetting.Name, err.Message, RemovePassword(this.ConnectionSetting.ConnectionString));
                }
                else
                {
                    Logging.Data.Warning(LoggingTargets.Trace,
                        Logging.DataCommonCommonDbConnectionCannotOpen,
                        Resources.Log_Data_CommonDbConnection_CannotOpen,
                        this.ConnectionSetting.Name, err.Message);
                }

                // The original exception is rethrown with its stack trace kept; logging never
                // swallows the failure.
                throw;
            }
        }

        /// <summary>
        /// データベースへの接続を閉じます。
        /// </summary>
        public virtual void Close()
        {
            this.connection.Close();
        }

        #endregion

        #region Implemented by ICommonDbConnection instance methods

        /// <summary>
        /// 継承先で実装する<see cref="ICommonDbDataAdapter"/>の具象型を新規に作成します。
        /// </summary>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        ICommonDbDataAdapter ICommonDbConnection.CreateAdapter()
        {
            return this.CreateAdapter();
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        ICommonDbDataAdapter ICommonDbConnection.CreateAdapter(string name)
        {
            return this.CreateAdapter(name);
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        ICommonDbDataAdapter ICommonDbConnection.CreateAdapter(string name, SqlStatementOption statementOption)
        {
            return this.CreateAdapter(name, statementOption);
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルの SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        ICommonDbDataAdapter ICommonDbConnection.CreateAdapter(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateAdapter(sqlTemplate, name);
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルの SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        ICommonDbDataAdapter ICommonDbConnection.CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateAdapter(sqlTemplate, name, statementOption);
        }

        /// <summary>
        /// 指定した SQL ステートメントを実行する <see cref="ICommonDbDataAdapter"/> を作成します。
        /// </summary>
        /// <param name="sqlStatement">
        /// Select コマンドの実行に使用された<see cref="SqlStatement"/> 。
        /// </param>
        /// <returns>新しく作成された<see cref="ICommonDbDataAdapter"/>。</returns>
        ICommonDbDataAdapter ICommonDbConnection.CreateAdapter(SqlStatement sqlStatement)
        {
            return this.CreateAdapter(sqlStatement);
        }

        /// <summary>
        /// 継承先で実装する<see cref="ICommonDbCommand"/>の具象型を新規に作成します。
        /// </summary>
        ICommonDbCommand ICommonDbConnection.CreateCommand()
        {
            return this.CreateCommand();
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        ICommonDbCommand ICommonDbConnection.CreateCommand(string name)
        {
            return this.CreateCommand(name);
        }

        /// <summary>
        /// 指定した名前の SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        ICommonDbCommand ICommonDbConnection.CreateCommand(string name, SqlStatementOption statementOption)
        {
            return this.CreateCommand(name, statementOption);
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルの SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        ICommonDbCommand ICommonDbConnection.CreateCommand(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateCommand(sqlTemplate, name);
        }

        /// <summary>
        /// 指定した SQL テンプレートファイルと SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="sqlTemplate">実行するステートメントを含むテンプレート。</param>
        /// <param name="name">実行する SQL ステートメントの名前。</param>
        /// <param name="statementOption"><see cref="SqlStatement"/> のインスタンスを初期化するための情報。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        ICommonDbCommand ICommonDbConnection.CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateCommand(sqlTemplate, name, statementOption);
        }

        /// <summary>
        /// 指定した SQL ステートメントを実行する <see cref="ICommonDbCommand"/> を作成します。
        /// </summary>
        /// <param name="sqlStatement">実行する<see cref="SqlStatement"/>。</param>
        /// <returns>新しく作成された<see cref="ICommonDbCommand"/>。</returns>
        ICommonDbCommand ICommonDbConnection.CreateCommand(SqlStatement sqlStatement)
        {
            return this.CreateCommand(sqlStatement);
        }

        /// <summary>
        /// 継承先で実装する<see cref="ICommonDbTransaction"/>の具象型を新規に作成します。 
        /// </summary>
        /// <returns>新しく作成された<see cref="ICommonDbTransaction"/>。</returns>
        ICommonDbTransaction ICommonDbConnection.BeginTransaction()
        {
            return this.BeginTransaction();
        }

        /// <summary>
        /// 指定した分離レベルでトランザクションを開始します。
        /// </summary>
        /// <param name="il">この接続で使用する分離レベル。</param>
        /// <returns>新しく作成された<see cref="ICommonDbTransaction"/>。</returns>
        ICommonDbTransaction ICommonDbConnection.BeginTransaction(IsolationLevel il)
        {
            return this.BeginTransaction(il);
        }

        #endregion

        #region Implemented by IDbConnection instance methods

        /// <summary>
        /// 指定した分離レベルでトランザクションを開始します。
        /// </summary>
        /// <param name="il">この接続で使用する分離レベル。</param>
        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il)
        {
            return this.BeginTransaction(il);
        }

        /// <summary>
        /// トランザクションを開始します。
        /// </summary>
        /// <seealso cref="BeginTransaction()"/>
        IDbTransaction IDbConnection.BeginTransaction()
        {
            return this.BeginTransaction();
        }

        /// <summary>
        /// Connection の現在のデータベースを、開いている Connection に使用する新しいデータベースに変更します。
        /// </summary>
        /// <param name="databaseName">使用する Connection に対する新しいデータベース 名。</param>
        /// <seealso cref="IDbConnection.ChangeDatabase"/>
        /// <exception cref="NotSupportedException">
        /// 現在のシステムがこのメソッドをサポートしていません。
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Not supported.")]
        void IDbConnection.ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException(Resources.NotSupported_CommonDbConnection_ChangeDatabase);
        }

        /// <summary>
        /// 派生型で実装された<see cref="System.Data.IDbCommand"/>を返します。
        /// </summary>
        /// <returns>派生型で実装された<see cref="System.Data.IDbCommand"/>。</returns>
        IDbCommand IDbConnection.CreateCommand()
        {
            return this.CreateCommand();
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// マネージ リソースの後始末を行います。
        /// </summary>
        /// <param name="disposing">マネージおよびアンマネージ リソースを解放するには <c>true</c>。アンマネージ リソースだけを解放するには <c>false</c>。</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The native connection is disposed only on an explicit Dispose; the finalizer
                // path does not touch managed objects.
                if (disposing)
                {
                    this.connection.Dispose();
                }
            }
            finally
            {
                // Component's own disposal runs in finally so it still happens if disposing the
                // native connection throws.
                base.Dispose(disposing);
            }
        }


        #endregion

        #region Instance methods

        /// <summary>
        /// 現在の <see cref="ICommonDbConnection"/> が開いていることを保証します。
        /// </summary>
        protected virtual void EnsureOpen()
        {
            // Only Closed triggers Open; Broken, Connecting or Open are left unchanged.
            if (this.State == ConnectionState.Closed)
            {
                this.Open();
            }
        }

        #endregion

        #region Instance on...

        /// <summary>
        /// メソッド <see cref="OnInfoMessage"/> は、Provider からの警告または情報メッセージ イベントが発生したときに呼び出されます。
        /// </summary>
        /// <param name="e"><see cref="ICommonInfoMessageEventArgs"/>。</param>
        protected virtual void OnInfoMessage(TInfoMessageEventArgs e)
        {
            // A handler stored under this key with a different delegate type casts to null and is
            // skipped silently.
            EventHandler<TInfoMessageEventArgs> handler = this.eventHandlers[InfoMessageEventKey] as EventHandler<TInfoMessageEventArgs>;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Private instance event / method handlers

        /// <summary>
        /// Provider からの警告または情報メッセージ イベントを処理します。
        /// </summary>
        private void InfoMessageEventProxyHandler(object sender, TInfoMessageEventArgs e)
        {
            // Relays a typed message to the interface-level handlers, with this wrapper as sender
            // in place of the original sender.
            InfoMessageEventHandler handler = this.eventHandlers[CommonInfoMessageEventKey] as InfoMessageEventHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// 接続文字列からパスワードを取り除きます。
        /// </summary>
        /// <param name="connectionString">接続文字列。</param>
        /// <returns>パスワードを含まない接続文字列。</returns>
        private static string RemovePassword(string connectionString)
        {
            // Parsing through DbConnectionStringBuilder removes the keys regardless of case and of
            // where they sit in the string.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            try
            {
                builder.ConnectionString = connectionString;
            }
            catch (ArgumentException)
            {
                // A string that cannot be parsed is logged as empty, so the raw text, which might
                // hold a password, is never written.
                return string.Empty;
            }

            // Both common spellings of the password key are removed; Remove does nothing if the
            // key is absent.
            builder.Remove("Password");
            builder.Remove("Pwd");
            return builder.ConnectionString;
        }

        #endregion
    }

    #endregion
}
