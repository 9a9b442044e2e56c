namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// 共通のデータベース接続を表すインターフェースです。
    /// </summary>
    public interface ICommonDbConnection : IDbConnection, IDisposable
    {
        /// <summary>
        /// データベースからメッセージを受け取ったときに発生します。
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "OK, EventArgs is Interface.")]
        event InfoMessageEventHandler InfoMessage;

        /// <summary>
        /// ネイティブの接続を取得します。
        /// </summary>
        IDbConnection NativeDbConnection { get; }

        /// <summary>
        /// プロバイダを取得します。
        /// </summary>
        ICommonDbProvider Provider { get; }

        /// <summary>
        /// ユーティリティを取得します。
        /// </summary>
        ICommonDbUtility Utility { get; }

        /// <summary>
        /// 接続設定を取得します。
        /// </summary>
        ConnectionSetting ConnectionSetting { get; }

        /// <summary>
        /// 接続文字列を取得します。
        /// </summary>
        new string ConnectionString { get; }

        /// <summary>
        /// サーバのバージョンを取得します。
        /// </summary>
        string ServerVersion { get; }

        /// <summary>
        /// SQL テンプレートを取得します。
        /// </summary>
        SqlTemplate SqlTemplate { get; }

        /// <summary>
        /// データアダプタを生成します。
        /// </summary>
        /// <returns>データアダプタ。</returns>
        ICommonDbDataAdapter CreateAdapter();

        /// <summary>
        /// データアダプタを生成します。
        /// </summary>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <returns>データアダプタ。</returns>
        ICommonDbDataAdapter CreateAdapter(string name);

        /// <summary>
        /// データアダプタを生成します。
        /// </summary>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <param name="statementOption">SQL ステートメントのオプション。</param>
        /// <returns>データアダプタ。</returns>
        ICommonDbDataAdapter CreateAdapter(string name, SqlStatementOption statementOption);

        /// <summary>
        /// データアダプタを生成します。
        /// </summary>
        /// <param name="sqlTemplate">SQL テンプレート。</param>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <returns>データアダプタ。</returns>
        ICommonDbDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name);

        /// <summary>
        /// データアダプタを生成します。
        /// </summary>
        /// <param name="sqlTemplate">SQL テンプレート。</param>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <param name="statementOption">SQL ステートメントのオプション。</param>
        /// <returns>データアダプタ。</returns>
        ICommonDbDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption);

        /// <summary>
        /// データアダプタを生成します。
        /// </summary>
        /// <param name="sqlStatement">SQL ステートメント。</param>
        /// <returns>データアダプタ。</returns>
        ICommonDbDataAdapter CreateAdapter(SqlStatement sqlStatement);

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        /// <returns>コマンド。</returns>
        new ICommonDbCommand CreateCommand();

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <returns>コマンド。</returns>
        ICommonDbCommand CreateCommand(string name);

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <param name="statementOption">SQL ステートメントのオプション。</param>
        /// <returns>コマンド。</returns>
        ICommonDbCommand CreateCommand(string name, SqlStatementOption statementOption);

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        /// <param name="sqlTemplate">SQL テンプレート。</param>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <returns>コマンド。</returns>
        ICommonDbCommand CreateCommand(SqlTemplate sqlTemplate, string name);

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        /// <param name="sqlTemplate">SQL テンプレート。</param>
        /// <param name="name">SQL ステートメントの名前。</param>
        /// <param name="statementOption">SQL ステートメントのオプション。</param>
        /// <returns>コマンド。</returns>
        ICommonDbCommand CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption);

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        /// <param name="sqlStatement">SQL ステートメント。</param>
        /// <returns>コマンド。</returns>
        ICommonDbCommand CreateCommand(SqlStatement sqlStatement);

        /// <summary>
        /// トランザクションを開始します。
        /// </summary>
        /// <returns>トランザクション。</returns>
        new ICommonDbTransaction BeginTransaction();

        /// <summary>
        /// トランザクションを開始します。
        /// </summary>
        /// <param name="il">分離レベル。</param>
        /// <returns>トランザクション。</returns>
        new ICommonDbTransaction BeginTransaction(IsolationLevel il);
    }
}
