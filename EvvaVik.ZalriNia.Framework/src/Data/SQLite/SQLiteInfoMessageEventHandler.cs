/*
 * Handler signature for events carrying SQLiteInfoMessageEventArgs, with the usual sender
 * argument.
 */
namespace EvvaVik.ZalriNia.Framework.Data.SQLite {
	public delegate void SQLiteInfoMessageEventHandler(object sender, SQLiteInfoMessageEventArgs e);
}
