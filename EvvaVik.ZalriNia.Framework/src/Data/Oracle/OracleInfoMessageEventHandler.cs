/*
 * System.Data.OracleClient has a type of this name too; files importing both must qualify it.
 */
namespace EvvaVik.ZalriNia.Framework.Data.Oracle {
	public delegate void OracleInfoMessageEventHandler(object sender, OracleInfoMessageEventArgs e);
}
