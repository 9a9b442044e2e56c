namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;
    using System.Data;

    /// <summary>
    /// 共通のデータベースコマンドを表すインターフェースです。
    /// </summary>
    public interface ICommonDbCommand : IDbCommand, IDisposable
    {
        /// <summary>
        /// パラメータが変更されたときに発生します。
        /// </summary>
        event EventHandler<CommandParameterEventArgs> ParameterChanged;

        /// <summary>
        /// コマンドを実行する前に発生します。
        /// </summary>
        event EventHandler<CommandEventArgs> CommandExecuting;

        /// <summary>
        /// コマンドを実行した後に発生します。
        /// </summary>
        event EventHandler<CommandEventArgs> CommandExecuted;

        /// <summary>
        /// ネイティブのコマンドを取得します。
        /// </summary>
        IDbCommand NativeDbCommand { get; }

        /// <summary>
        /// 接続を取得または設定します。
        /// </summary>
        new ICommonDbConnection Connection { get; set; }

        /// <summary>
        /// トランザクションを取得または設定します。
        /// </summary>
        new ICommonDbTransaction Transaction { get; set; }

        /// <summary>
        /// パラメータのコレクションを取得します。
        /// </summary>
        new ICommonDbParameterCollection Parameters { get; }

        /// <summary>
        /// SQL ステートメントを取得または設定します。
        /// </summary>
        SqlStatement SqlStatement { get; set; }

        /// <summary>
        /// コマンドテキストを取得します。
        /// </summary>
        new string CommandText { get; }

        /// <summary>
        /// パラメータを生成します。
        /// </summary>
        /// <returns>生成したパラメータ。</returns>
        new ICommonDbParameter CreateParameter();

        /// <summary>
        /// コマンドを実行して、データリーダーを返します。
        /// </summary>
        /// <returns>データリーダー。</returns>
        new ICommonDbDataReader ExecuteReader();

        /// <summary>
        /// コマンドを実行して、データリーダーを返します。
        /// </summary>
        /// <param name="behavior">コマンドの動作。</param>
        /// <returns>データリーダー。</returns>
        new ICommonDbDataReader ExecuteReader(CommandBehavior behavior);
    }
}
