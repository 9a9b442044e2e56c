/*
 * System.Data.OleDb has a type of this name too; files importing both must qualify it.
 */
namespace EvvaVik.ZalriNia.Framework.Data.OleDb {
	public delegate void OleDbInfoMessageEventHandler(object sender, OleDbInfoMessageEventArgs e);
}
