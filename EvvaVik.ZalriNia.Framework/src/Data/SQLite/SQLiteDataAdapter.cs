using System.Data.SQLite;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    /// <summary>
    /// <br/>SQLite で指定された<see cref="System.Data.IDbDataAdapter"/>を拡張するクラスです。
    /// </summary>
    public sealed class SQLiteDataAdapter : 
        CommonDbDataAdapter<System.Data.SQLite.SQLiteDataAdapter, SQLiteCommand>
    {
        #region Constructors

        /// <summary>
        /// <see cref="SQLiteDataAdapter"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public SQLiteDataAdapter()
            : base(new System.Data.SQLite.SQLiteDataAdapter())
        {
        }

        /// <summary>
        /// <see cref="SQLiteDataAdapter"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="selectCommand">
        /// <see cref="CommonDbDataAdapter{T, TCommand}.SelectCommand"/> プロパティに設定される<see cref="SQLiteCommand"/>。
        /// </param>
        public SQLiteDataAdapter(SQLiteCommand selectCommand)
            : this()
        {
            // Goes through the base setter so the native adapter receives the underlying command
            // too; a null command throws here.
            this.SelectCommand = selectCommand;
        }

        #endregion
    }
}
