/*
 * Two-state switch with Off as the zero default, plus a handler signature sharing its name with
 * System.Data.SqlClient's.
 */
namespace EvvaVik.ZalriNia.Framework.Data.Sql {
	public enum SqlDataTypeMode {
		Off,
		On
	}

	public delegate void SqlInfoMessageEventHandler(object sender, SqlInfoMessageEventArgs e);
}
