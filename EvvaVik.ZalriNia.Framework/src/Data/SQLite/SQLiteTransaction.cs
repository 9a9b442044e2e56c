namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    using Common;
    using NativeTransaction = System.Data.SQLite.SQLiteTransaction;

    /// <summary>
    /// SQLite 交易。
    /// </summary>
    public sealed class SQLiteTransaction
        : CommonDbTransaction<System.Data.SQLite.SQLiteTransaction, SQLiteConnection, SQLiteDataAdapter, SQLiteCommand>
    {
        /// <summary>
        /// 初始化 SQLiteTransaction 類別的新執行個體。
        /// </summary>
        /// <param name="transaction">指定交易物件。</param>
        /// <param name="connection">指定連線物件。</param>
        internal SQLiteTransaction(NativeTransaction transaction, SQLiteConnection connection)
            : base(transaction, connection)
        {
        }
    }
}
