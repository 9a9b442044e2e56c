/*
 * Wraps a provider's native IDbTransaction together with the framework connection it belongs to,
 * and hands out commands and data adapters already bound to this transaction. Each CreateCommand
 * and CreateAdapter overload ends in one that asks the connection for the object, casts it to the
 * generic type and sets its Transaction to this wrapper; the SqlTemplate overloads first build a
 * SqlStatement. Commit, Rollback and Dispose(true) pass through to the native transaction and then
 * clear isAvailable. Explicit ICommonDbTransaction and IDbTransaction members forward to the
 * public virtual ones, so a subclass override serves every caller.
 */
namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using Properties;

    /// <summary>
    /// 實做 ICommonDbTransaction 的共用 DbTransaction 。
    /// </summary>
    /// <typeparam name="T">指定 IDbTransaction 實做的類型。</typeparam>
    /// <typeparam name="TConnection">指定 ICommonDbConnection 實做的類型。</typeparam>
    /// <typeparam name="TDataAdapter">指定 ICommonDbDataAdapter 實做的類型。</typeparam>
    /// <typeparam name="TCommand">指定 ICommonDbCommand 實做的類型。</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes",
        Justification = "OK, Needs.")]
    public abstract class CommonDbTransaction<T, TConnection, TDataAdapter, TCommand>
        : MarshalByRefObject, ICommonDbTransaction
        where T : class, IDbTransaction
        where TConnection : class, ICommonDbConnection
        where TDataAdapter : class, ICommonDbDataAdapter
        where TCommand : class, ICommonDbCommand
    {
        /// <summary>
        /// The provider's own transaction; every commit, rollback, dispose and isolation level read
        /// goes to it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T transaction;

        /// <summary>
        /// The connection this transaction belongs to; it is the factory for commands and adapters
        /// and is set on adapters' select commands.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TConnection connection;

        /// <summary>
        /// True from construction until the first Commit, Rollback or Dispose(true), whether or not
        /// that native call succeeded.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isAvailable;

        /// <summary>
        /// Null until Tags is first read.
        /// </summary>
        private TagCollection tags;


        /// <summary>
        /// 初始化 CommonDbTransaction&lt;T, TConnection, TDataAdapter, TCommand&gt; 類別的新執行個體。
        /// </summary>
        /// <param name="transaction">指定交易物件。</param>
        /// <param name="connection">指定連線物件。</param>
        protected CommonDbTransaction(T transaction, TConnection connection)
        {
            // Neither argument is checked here: a null transaction fails only when a member later
            // reads it, and a null connection only when a command or adapter is created.
            this.transaction = transaction;
            this.connection = connection;
            // A new wrapper starts usable; nothing here checks the native transaction's own state.
            this.isAvailable = true;
        }


        /// <summary>
        /// 取得關聯的資料庫交易物件。
        /// </summary>
        public virtual T NativeDbTransaction
        {
            get { return this.transaction; }
        }

        /// <summary>
        /// 取得關聯的連線物件。
        /// </summary>
        public virtual TConnection Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// 取得關聯的交易狀態是否可被使用。
        /// </summary>
        public virtual bool IsAvailable
        {
            get { return this.isAvailable; }
        }

        /// <summary>
        /// 取得關聯的交易隔離層級值。
        /// </summary>
        public virtual IsolationLevel IsolationLevel
        {
            // Read from the native transaction on each call rather than stored, so it reports
            // whatever the native object reports at that moment.
            get { return this.transaction.IsolationLevel; }
        }

        /// <summary>
        /// 取得關聯的標籤集合。
        /// </summary>
        public virtual TagCollection Tags
        {
            // Created on first read; every later read returns that same collection.
            get { return this.tags ?? (this.tags = new TagCollection()); }
        }


        #region ICommonDbTransaction 成員

        /// <summary>
        /// 取得關聯的資料庫交易物件。
        /// </summary>
        IDbTransaction ICommonDbTransaction.NativeDbTransaction
        {
            // Explicit members forward to the virtual public ones so that overrides in a subclass
            // are also used through the interface.
            get { return this.NativeDbTransaction; }
        }
        /// <summary>
        /// 取得關聯的連線物件。
        /// </summary>
        ICommonDbConnection ICommonDbTransaction.Connection
        {
            get { return this.Connection; }
        }
        /// <summary>
        /// 取得關聯的交易狀態是否可被使用。
        /// </summary>
        bool ICommonDbTransaction.IsAvailable
        {
            get { return this.IsAvailable; }
        }
        /// <summary>
        /// 取得關聯的標籤集合。
        /// </summary>
        TagCollection ICommonDbTransaction.Tags
        {
            get { return this.Tags; }
        }

        #endregion /ICommonDbTransaction 成員


        #region IDbTransaction 成員

        /// <summary>
        /// 取得關聯的連線物件。
        /// </summary>
        IDbConnection IDbTransaction.Connection
        {
            // The typed connection is returned as IDbConnection, so ADO.NET code asking this
            // transaction for its connection gets the framework wrapper rather than the native
            // connection.
            get { return this.Connection; }
        }
        /// <summary>
        /// 取得關聯的交易隔離層級值。
        /// </summary>
        IsolationLevel IDbTransaction.IsolationLevel
        {
            get { return this.IsolationLevel; }
        }

        #endregion /IDbTransaction 成員


        /// <summary>
        /// 釋放 CommonDbTransaction&lt;T, TConnection, TDataAdapter, TCommand&gt; 所使用的任何資源。
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the native transaction and clears isAvailable;
            // SuppressFinalize then keeps a finalizer from running for an object already cleaned
            // up.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        public virtual TDataAdapter CreateAdapter(string name)
        {
            // Null means no statement option; the two-argument overload does the work.
            return this.CreateAdapter(name, null);
        }
        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        public virtual TDataAdapter CreateAdapter(string name, SqlStatementOption statementOption)
        {
            // The as cast yields null both when the connection returns null and when it returns an
            // adapter of another type, and both cases end in the exception below.
            TDataAdapter dataAdapter = this.connection.CreateAdapter(name, statementOption) as TDataAdapter;

            if (dataAdapter == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbTransaction_CreateAdapter);
            
            // Requires the adapter to come with a SelectCommand; tying it to this transaction's
            // connection and to this wrapper makes queries through the adapter run inside the
            // transaction.
            dataAdapter.SelectCommand.Connection = this.connection;
            dataAdapter.SelectCommand.Transaction = this;

            return dataAdapter;
        }
        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        public virtual TDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name)
        {
            // Builds the statement from the template and name, then takes the SqlStatement path,
            // so the cast check and binding live in one overload.
            return this.CreateAdapter(new SqlStatement(sqlTemplate, name));
        }
        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        public virtual TDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateAdapter(new SqlStatement(sqlTemplate, name, statementOption));
        }
        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        public virtual TDataAdapter CreateAdapter(SqlStatement sqlStatement)
        {
            // The connection builds the adapter from the statement; the cast check and binding
            // below match the name overload.
            TDataAdapter dataAdapter = this.connection.CreateAdapter(sqlStatement) as TDataAdapter;

            if (dataAdapter == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbTransaction_CreateAdapter);
            
            dataAdapter.SelectCommand.Connection = this.connection;
            dataAdapter.SelectCommand.Transaction = this;

            return dataAdapter;
        }


        /// <summary>
        /// 給定參數設定與 SQL 陳述式建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        public virtual TCommand CreateCommand(string name)
        {
            // Null option, as for CreateAdapter(name).
            return this.CreateCommand(name, null);
        }
        /// <summary>
        /// 給定參數設定與 SQL 陳述式與命令文字與命令類型後建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        public virtual TCommand CreateCommand(string name, SqlStatementOption statementOption)
        {
            // As with adapters, a null or wrongly typed command from the connection raises
            // InvalidImplementException.
            TCommand command = this.connection.CreateCommand(name, statementOption) as TCommand;

            if (command == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbTransaction_CreateCommand);

            // Only Transaction is set here; the command keeps whatever connection the connection's
            // factory gave it, unlike adapters, whose SelectCommand connection is set explicitly.
            command.Transaction = this;

            return command;
        }
        /// <summary>
        /// 給定參數設定與 SQL 陳述式建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        public virtual TCommand CreateCommand(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateCommand(new SqlStatement(sqlTemplate, name));
        }
        /// <summary>
        /// 給定參數設定與 SQL 陳述式與命令文字與命令類型後建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        public virtual TCommand CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateCommand(new SqlStatement(sqlTemplate, name, statementOption));
        }
        /// <summary>
        /// 給定參數設定與 SQL 陳述式與命令文字與命令類型後建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        public virtual TCommand CreateCommand(SqlStatement sqlStatement)
        {
            TCommand command = this.connection.CreateCommand(sqlStatement) as TCommand;

            if (command == null)
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbTransaction_CreateCommand);

            command.Transaction = this;

            return command;
        }


        /// <summary>
        /// 遞交資料列對資料庫作更新。
        /// </summary>
        public virtual void Commit()
        {
            // The finally block clears isAvailable even when the native commit throws, so a failed
            // commit still leaves the wrapper marked unusable while the exception propagates.
            try
            {
                this.transaction.Commit();
            }
            finally
            {
                this.isAvailable = false;
            }
        }


        /// <summary>
        /// 復原在這個交易中進行的變更到最近的儲存位置。
        /// </summary>
        public virtual void Rollback()
        {
            try
            {
                // Same rule as Commit: a failed rollback also ends availability.
                this.transaction.Rollback();
            }
            finally
            {
                this.isAvailable = false;
            }
        }


        #region ICommonDbTransaction 成員

        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(string name)
        {
            return this.CreateAdapter(name);
        }

        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(string name, SqlStatementOption statementOption)
        {
            return this.CreateAdapter(name, statementOption);
        }

        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateAdapter(sqlTemplate, name);
        }

        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateAdapter(sqlTemplate, name, statementOption);
        }

        /// <summary>
        /// 建立與交易關聯的資料橋接物件。
        /// </summary>
        /// <returns>傳回與交易關連的資料橋接物件。</returns>
        ICommonDbDataAdapter ICommonDbTransaction.CreateAdapter(SqlStatement sqlStatement)
        {
            return this.CreateAdapter(sqlStatement);
        }


        /// <summary>
        /// 給定參數設定與 SQL 陳述式建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        ICommonDbCommand ICommonDbTransaction.CreateCommand(string name)
        {
            return this.CreateCommand(name);
        }

        /// <summary>
        /// 給定參數設定與 SQL 陳述式與命令文字與命令類型後建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        ICommonDbCommand ICommonDbTransaction.CreateCommand(string name, SqlStatementOption statementOption)
        {
            return this.CreateCommand(name, statementOption);
        }

        /// <summary>
        /// 給定參數設定與 SQL 陳述式建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        ICommonDbCommand ICommonDbTransaction.CreateCommand(SqlTemplate sqlTemplate, string name)
        {
            return this.CreateCommand(sqlTemplate, name);
        }

        /// <summary>
        /// 給定參數設定與 SQL 陳述式與命令文字與命令類型後建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        ICommonDbCommand ICommonDbTransaction.CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption)
        {
            return this.CreateCommand(sqlTemplate, name, statementOption);
        }

        /// <summary>
        /// 給定參數設定與 SQL 陳述式與命令文字與命令類型後建立新的命令物件。
        /// </summary>
        /// <returns>傳回新的命令物件。</returns>
        ICommonDbCommand ICommonDbTransaction.CreateCommand(SqlStatement sqlStatement)
        {
            return this.CreateCommand(sqlStatement);
        }

        #endregion /ICommonDbTransaction 成員


        #region IDbTransaction 成員

        /// <summary>
        /// 遞交資料列對資料庫作更新。
        /// </summary>
        void IDbTransaction.Commit()
        {
            // Routes ADO.NET callers through the virtual Commit so the availability flag stays in
            // step.
            this.Commit();
        }

        /// <summary>
        /// 復原在這個交易中進行的變更到最近的儲存位置。
        /// </summary>
        void IDbTransaction.Rollback()
        {
            this.Rollback();
        }

        #endregion /IDbTransaction 成員


        /// <summary>
        /// 釋放 CommonDbTransaction&lt;T, TConnection, TDataAdapter, TCommand&gt; 所使用資料庫資源。
        /// </summary>
        /// <param name="disposing">指定是否強制釋交易相關組態之資源。</param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released and isAvailable stays as it was; in this
            // class only the Dispose() path passes true.
            if (!disposing)
                return;

            try
            {
                // The native transaction is disposed even if Commit or Rollback already ran, and
                // availability is cleared in finally even if disposal throws.
                this.transaction.Dispose();
            }
            finally
            {
                this.isAvailable = false;
            }
        }
    }
}
