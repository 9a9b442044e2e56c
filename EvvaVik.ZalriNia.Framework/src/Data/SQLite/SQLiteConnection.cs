/*
 * Adapts the generic connection base to System.Data.SQLite types and opens no connection itself.
 * The native connection is built from the ConnectionSetting's connection string, or with no
 * arguments when the setting is null. Entries from SQLite's static log event are turned into
 * InfoMessage events. The proxy stays attached to SQLiteLog.Log only while at least one
 * InfoMessage handler is registered.
 */
using System;
using System.Data.SQLite;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    /// <summary>
    /// SQLite で<see cref="System.Data.IDbConnection"/>の透過的な拡張を行うクラスです。
    /// </summary>
    public sealed class SQLiteConnection : CommonDbConnection<
                                               System.Data.SQLite.SQLiteConnection,
                                               SQLiteProvider,
                                               SQLiteUtility,
                                               SQLiteTransaction,
                                               SQLiteDataAdapter,
                                               SQLiteCommand,
                                               SQLiteInfoMessageEventArgs>
    {
        #region Constructors

        /// <summary>
        /// <see cref="SQLiteConnection"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="provider">provider。<see cref="SQLiteProvider.CreateConnection()"/> などで使用されます。</param>
        /// <param name="configuration">
        /// この <see cref="SQLiteConnection"/> を初期化するサービスを取得するために使用される値。null の場合、対応する Configuration は対応付けられません。
        /// </param>
        /// <param name="template">
        /// この <see cref="SQLiteConnection"/> の <see cref="SQLiteConnection.CreateAdapter()"/> などで使用される既定の <see cref="SqlTemplate"/>。
        /// </param>
        public SQLiteConnection(SQLiteProvider provider, ConnectionSetting configuration, SqlTemplate template)
            : base(provider, configuration != null ? new System.Data.SQLite.SQLiteConnection(configuration.ConnectionString) : new System.Data.SQLite.SQLiteConnection(), configuration, template)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// provider からの警告または情報メッセージ イベントを処理します。
        /// </summary>
        public override event EventHandler<SQLiteInfoMessageEventArgs> InfoMessage
        {
            add
            {
                // This check runs before base.InfoMessage += so it sees the list as it was before
                // this handler; only the first subscriber attaches the proxy to the static
                // SQLiteLog.Log.
                if (!this.ExistsInfoMessageHandler)
                {
                    System.Data.SQLite.SQLiteLog.Log += this.InfoMessageEventProxyHandler;
                }

                base.InfoMessage += value;

            }
            remove
            {
                // The handler is removed first so the check below finds none only after the last
                // one goes, and only then detaches the proxy.
                base.InfoMessage -= value;
                
                if (!this.ExistsInfoMessageHandler)
                {
                    System.Data.SQLite.SQLiteLog.Log -= this.InfoMessageEventProxyHandler;
                }
            }
        }

        #endregion

        #region Private instance event / method handlers

        /// <summary>
        /// provider からの警告または情報メッセージ イベントを処理します。
        /// </summary>
        private void InfoMessageEventProxyHandler(object sender, System.Data.SQLite.LogEventArgs e)
        {
            // Each log entry is wrapped and raised through OnInfoMessage, which also reaches
            // handlers added via ICommonDbConnection.InfoMessage through the base proxy.
            this.OnInfoMessage(new SQLiteInfoMessageEventArgs(e));
        }

        #endregion
    }
}
