using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    #region CommonDbDataAdapter

    /// <summary>
    /// 指定された<see cref="IDbDataAdapter"/>を拡張する抽象クラスです。
    /// </summary>
    /// <typeparam name="T">
    /// 継承先で実装する<see cref="IDbDataAdapter"/>の具象型。
    /// </typeparam>
    /// <typeparam name="TCommand">
    /// <see cref="SelectCommand"/> などのプロパティに設定される<see cref="ICommonDbCommand"/> の具象型。
    /// </typeparam>
    public abstract class CommonDbDataAdapter<T, TCommand> :
        Component, ICommonDbDataAdapter
        where T : class, IDbDataAdapter
        where TCommand : class, ICommonDbCommand
    {
        #region Fields

        /// <summary>
        /// <see cref="IDbDataAdapter"/>。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T dataAdapter;

        /// <summary>
        /// Select 用 Command。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TCommand selectCommand;

        /// <summary>
        /// Insert 用 Command。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TCommand insertCommand;

        /// <summary>
        /// Update 用 Command。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TCommand updateCommand;

        /// <summary>
        /// Delete 用 Command。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TCommand deleteCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// <see cref="CommonDbDataAdapter{T, TCommand}"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="dataAdapter">
        /// <see cref="NativeDbDataAdapter"/> プロパティに割り当てられる<see cref="IDbDataAdapter"/>。
        /// </param>
        protected CommonDbDataAdapter(T dataAdapter)
        {
            this.dataAdapter = dataAdapter;
        }

        #endregion

        #region Implemented by IClean...

        #region Properties

        #region Implemented by ICommonDbDataAdapter

        /// <summary>
        /// 派生型で実装された<see cref="IDbDataAdapter"/>を取得します。
        /// </summary>
        public virtual T NativeDbDataAdapter
        {
            get { return this.dataAdapter; }
        }

        /// <summary>
        /// <see cref="CommonDbDataAdapter{T, TCommand}"/> の Select 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内のレコードを Select したり、
        /// <see cref="ICommonDbDataAdapter.Fill(DataSet)"/> でステートメントを実行したりするために使用されます。
        /// </summary>
        public virtual TCommand SelectCommand
        {
            get { return this.selectCommand; }
            set
            {
                this.selectCommand = value;
                // Passing null clears both the wrapper field and the native command; the same
                // holds for the other three command setters.
                this.dataAdapter.SelectCommand = value == null ? null : value.NativeDbCommand;
            }
        }

        /// <summary>
        /// <see cref="CommonDbDataAdapter{T, TCommand}"/> の Insert 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Insert したり、
        /// <see cref="ICommonDbDataAdapter.Update(DataSet)"/> でステートメントを実行したりするために使用されます。
        /// </summary>
        public virtual TCommand InsertCommand
        {
            get { return this.insertCommand; }
            set
            {
                this.insertCommand = value;
                this.dataAdapter.InsertCommand = value == null ? null : value.NativeDbCommand;
            }
        }

        /// <summary>
        /// <see cref="CommonDbDataAdapter{T, TCommand}"/> の Update 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Update したり、
        /// <see cref="ICommonDbDataAdapter.Update(DataSet)"/> 、や<see cref="ICommonDbDataAdapter.Update(DataTable)"/> などでステートメントを実行したりするために使用されます。
        /// </summary>
        public virtual TCommand UpdateCommand
        {
            get { return this.updateCommand; }
            set
            {
                this.updateCommand = value;
                this.dataAdapter.UpdateCommand = value == null ? null : value.NativeDbCommand;
            }
        }

        /// <summary>
        /// <see cref="CommonDbDataAdapter{T, TCommand}"/> の Delete 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Delete したり、
        /// <see cref="ICommonDbDataAdapter.Update(DataSet)"/> 、や<see cref="ICommonDbDataAdapter.Update(DataTable)"/> などでステートメントを実行したりするために使用されます。
        /// </summary>
        public virtual TCommand DeleteCommand
        {
            get { return this.deleteCommand; }
            set
            {
                this.deleteCommand = value;
                this.dataAdapter.DeleteCommand = value == null ? null : value.NativeDbCommand;
            }
        }

        /// <summary>
        /// 入力データが <see cref="CommonDbDataAdapter{T, TCommand}"/> にあるテーブル マッピングまたはスキーマと一致しないときに取る action を取得または設定します。
        /// </summary>
        /// <value>
        /// 入力データが <see cref="CommonDbDataAdapter{T, TCommand}"/> にあるテーブル マッピングまたはスキーマと一致しないときに取る action に関する MissingMappingAction 値。既定値は Passthrough です。
        /// </value>
        public virtual MissingMappingAction MissingMappingAction
        {
            get { return this.dataAdapter.MissingMappingAction; }
            set { this.dataAdapter.MissingMappingAction = value; }
        }

        /// <summary>
        /// 既存の <see cref="DataSet"/> スキーマが着信データと一致しないときに取る action を取得または設定します。
        /// </summary>
        /// <value>
        /// 既存の <see cref="DataSet"/> スキーマが着信データと一致しないときに取る action に関する MissingSchemaAction 値。既定値は Add です。
        /// </value>
        public virtual MissingSchemaAction MissingSchemaAction
        {
            get { return this.dataAdapter.MissingSchemaAction; }
            set { this.dataAdapter.MissingSchemaAction = value; }
        }

        /// <summary>
        /// テーブル マッピングを提供します。
        /// </summary>
        /// <value>
        /// <see cref="ITableMappingCollection"/>。既定値は空のコレクションです。
        /// </value>
        public virtual ITableMappingCollection TableMappings
        {
            get { return this.dataAdapter.TableMappings; }
        }

        #endregion

        #region Implemented by ICommonDbDataAdapter

        /// <summary>
        /// 派生型で実装された<see cref="IDbDataAdapter"/>を取得します。
        /// </summary>
        IDbDataAdapter ICommonDbDataAdapter.NativeDbDataAdapter
        {
            get { return this.NativeDbDataAdapter; }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Select 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内のレコードを Select したり、
        /// <see cref="ICommonDbDataAdapter.Fill(DataSet)"/> でステートメントを実行したりするために使用されます。
        /// </summary>
        ICommonDbCommand ICommonDbDataAdapter.SelectCommand
        {
            get { return this.SelectCommand; }
            // Commands of another concrete type are rejected here, keeping the wrapper field and
            // the native command of one provider.
            set { this.SelectCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Insert 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Insert したり、
        /// <see cref="ICommonDbDataAdapter.Update(DataSet)"/> でステートメントを実行したりするために使用されます。
        /// </summary>
        ICommonDbCommand ICommonDbDataAdapter.InsertCommand
        {
            get { return this.InsertCommand; }
            set { this.InsertCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Update 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Update したり、
        /// <see cref="ICommonDbDataAdapter.Update(DataSet)"/> 、や<see cref="ICommonDbDataAdapter.Update(DataTable)"/> などでステートメントを実行したりするために使用されます。
        /// </summary>
        ICommonDbCommand ICommonDbDataAdapter.UpdateCommand
        {
            get { return this.UpdateCommand; }
            set { this.UpdateCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Delete 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Delete したり、
        /// <see cref="ICommonDbDataAdapter.Update(DataSet)"/> 、や<see cref="ICommonDbDataAdapter.Update(DataTable)"/> などでステートメントを実行したりするために使用されます。
        /// </summary>
        ICommonDbCommand ICommonDbDataAdapter.DeleteCommand
        {
            get { return this.DeleteCommand; }
            set { this.DeleteCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        #endregion

        #region Implemented by IDbDataAdapter

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Select 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内のレコードを Select したり、
        /// <see cref="IDataAdapter.Fill(DataSet)"/> でステートメントを実行したりするために使用されます。
        /// </summary>
        IDbCommand IDbDataAdapter.SelectCommand
        {
            get { return this.SelectCommand; }
            set { this.SelectCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Insert 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Insert したり、
        /// <see cref="IDataAdapter.Update(DataSet)"/> でステートメントを実行したりするために使用されます。
        /// </summary>
        IDbCommand IDbDataAdapter.InsertCommand
        {
            get { return this.InsertCommand; }
            set { this.InsertCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Update 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Update したり、
        /// <see cref="IDataAdapter.Update(DataSet)"/> などでステートメントを実行したりするために使用されます。
        /// </summary>
        IDbCommand IDbDataAdapter.UpdateCommand
        {
            get { return this.UpdateCommand; }
            set { this.UpdateCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        /// <summary>
        /// <see cref="ICommonDbDataAdapter"/> の Delete 文のセットに使用される<see cref="ICommonDbCommand"/>を取得または設定します。SQL ステートメントに基づいた DataSet 内に挿入された レコードを Delete したり、
        /// <see cref="IDataAdapter.Update(DataSet)"/> などでステートメントを実行したりするために使用されます。
        /// </summary>
        IDbCommand IDbDataAdapter.DeleteCommand
        {
            get { return this.DeleteCommand; }
            set { this.DeleteCommand = Utility.EnsureArgumentType<TCommand>(value, "value"); }
        }

        #endregion

        #endregion

        #region Instance methods

        #region Implemented by ICommonDbDataAdapter

        /// <summary>
        /// <see cref="DataSet"/> で使用する行を追加または最新の情報に更新します。
        /// </summary>
        public virtual int Fill(DataSet dataSet)
        {
            CommandEventArgs cea = new CommandEventArgs("Fill(DataSet)");
            this.OnCommandExecuting(cea);
            // Calls the native adapter through IDbDataAdapter, so this overload works without a
            // DbDataAdapter.
            var result = this.dataAdapter.Fill(dataSet);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定した<see cref="DataTable"/>に行を追加または更新します。
        /// </summary>
        public virtual int Fill(DataTable dataTable)
        {
            // The cast is checked before the executing hook fires, so an adapter without
            // DbDataAdapter support throws before any hook or log entry.
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Fill(DataTable)");
            // The executed hook is not reached if Fill throws, so a hook must not count on being
            // called in pairs.
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Fill(dataTable);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定した<see cref="DataSet"/>の<see cref="DataTable"/>に行を追加または更新します。
        /// </summary>
        public virtual int Fill(DataSet dataSet, string srcTable)
        {
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Fill(DataSet, String)");
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Fill(dataSet, srcTable);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定した<see cref="DataTable"/>に行を追加または更新します。
        /// </summary>
        public virtual int Fill(int startRecord, int maxRecords, params DataTable[] dataTables)
        {
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Fill(int, int DataTable[])");
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Fill(startRecord, maxRecords, dataTables);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// DataSet の DataTable に使用して指定数の行を追加または最新の情報に更新させます。<br/>
        /// <paramref name="startRecord"/> は取得を開始する行の 0 から始まるインデックスです。<br/>
        /// <paramref name="maxRecords"/> の場合は
        /// 0 が設定されていると最後のレコードまで取得します。
        /// </summary>
        public virtual int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
        {
            // With DbDataAdapter, maxRecords 0 means all rows from startRecord onward; for example
            // 10 and 0 skips 10 rows and reads the rest.
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Fill(DataSet, int, int String)");
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Fill(dataSet, startRecord, maxRecords, srcTable);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定された<see cref="DataTable"/>を現在のスキーマに追加し、
        /// 必要に応じて、主キーを含む現在のデータ ソースのスキーマと一致するように指定された <see cref="DataSet"/> を追加します。
        /// </summary>
        public virtual DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType)
        {
            CommandEventArgs cea = new CommandEventArgs("FillSchema(DataSet, SchemaType)");
            this.OnCommandExecuting(cea);
            var result = this.dataAdapter.FillSchema(dataSet, schemaType);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// Select ステートメントの実行時に設定されたパラメータを返します。
        /// </summary>
        public virtual IDataParameter[] GetFillParameters()
        {
            return this.dataAdapter.GetFillParameters();
        }

        /// <summary>
        /// 指定した <see cref="DataRow"/> の配列の変更をデータソースへ反映し、更新された行の数を返します。
        /// </summary>
        public virtual int Update(DataRow[] dataRows)
        {
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Update(DataRow[])");
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Update(dataRows);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定した <see cref="DataSet"/> の変更をデータソースへ反映し、更新された行の数を返します。
        /// </summary>
        public virtual int Update(DataSet dataSet)
        {
            CommandEventArgs cea = new CommandEventArgs("Update(DataSet)");
            this.OnCommandExecuting(cea);
            var result = this.dataAdapter.Update(dataSet);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定した <see cref="DataTable"/> の変更をデータソースへ反映し、更新された行の数を返します。
        /// </summary>
        public virtual int Update(DataTable dataTable)
        {
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Update(DataTable)");
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Update(dataTable);
            this.OnCommandExecuted(cea);

            return result;
        }

        /// <summary>
        /// 指定した <see cref="DataSet"/> の <paramref name="srcTable"/> という名前のテーブルの変更をデータソースへ反映し、更新された行の数を返します。
        /// </summary>
        public virtual int Update(DataSet dataSet, string srcTable)
        {
            DbDataAdapter dbDataAdapter = this.GetDbDataAdapter();

            CommandEventArgs cea = new CommandEventArgs("Update(DataSet, String)");
            this.OnCommandExecuting(cea);
            var result = dbDataAdapter.Update(dataSet, srcTable);
            this.OnCommandExecuted(cea);

            return result;
        }

        #endregion

        #endregion

        #endregion

        #region Instance on ...

        /// <summary>
        /// メソッド <see cref="OnCommandExecuting"/> は<see cref="SelectCommand"/>を実行する前に<see cref="ICommonDbDataAdapter"/> から呼び出されます。
        /// </summary>
        /// <param name="e"><see cref="ICommonDbDataAdapter.SelectCommand"/>を実行するためのイベント引数。</param>
        protected virtual void OnCommandExecuting(CommandEventArgs e)
        {
            TCommand command = this.SelectCommand;
            // Hooks and logging look only at the select command, even when an Update runs the
            // insert, update or delete commands.
            if (command == null || command.Connection == null)
                return;

            // The lookup is by name and signature through reflection, so renaming or changing the
            // parameter of the command's hook silently falls back to the plain log below.
            MethodInfo method = command.GetType().GetMethod(
               "OnCommandExecuting",
               BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
               null,
               new[] { typeof(CommandEventArgs) },
               null);

            if (method != null)
            {
                // If the command has its own hook, that hook replaces the default log entirely.
                method.Invoke(command, new object[] { e });
                return;
            }

            CommonDbDebugging.Log(command.Connection.Utility, command, e);
        }

        /// <summary>
        /// メソッド <see cref="OnCommandExecuted"/> は<see cref="SelectCommand"/>を実行した後に<see cref="ICommonDbDataAdapter"/> から呼び出されます。
        /// </summary>
        /// <param name="e"><see cref="ICommonDbDataAdapter.SelectCommand"/>を実行するためのイベント引数。</param>
        protected virtual void OnCommandExecuted(CommandEventArgs e)
        {
            TCommand command = this.SelectCommand;
            if (command == null || command.Connection == null)
                return;

            MethodInfo method = command.GetType().GetMethod(
                   "OnCommandExecuted",
                   BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                   null,
                   new[] { typeof(CommandEventArgs) },
                   null);

            if (method != null)
            {
                method.Invoke(command, new object[] { e });
                return;
            }

            // No elapsed time is measured here, so the fallback log records a zero duration.
            CommonDbDebugging.Log(command.Connection.Utility, command, e, TimeSpan.Zero);
        }

        #endregion

        #region Private instance methods

        /// <summary>
        /// <see cref="DbDataAdapter"/>として返します。
        /// </summary>
        /// <returns>派生型で実装された<see cref="DbDataAdapter"/></returns>
        private DbDataAdapter GetDbDataAdapter()
        {
            // Overloads with table names, ranges or row arrays exist only on DbDataAdapter, not on
            // IDbDataAdapter.
            DbDataAdapter dbDataAdapter = this.dataAdapter as DbDataAdapter;
            if (dbDataAdapter == null)
                throw new NotImplementedException();

            return dbDataAdapter;
        }

        #endregion
    }

    #endregion
}
