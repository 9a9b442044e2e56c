/*
 * Specializes the common command for System.Data.SQLite, creating a new native SQLite command for
 * each wrapper.
 */
namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
	public sealed class SQLiteCommand : Common.CommonDbCommand<System.Data.SQLite.SQLiteCommand, SQLiteProvider, SQLiteConnection, SQLiteTransaction, SQLiteParameterCollection, SQLiteParameter, SQLiteDataReader>
	{
		internal SQLiteCommand( SQLiteProvider provider )
			: base( provider, new System.Data.SQLite.SQLiteCommand() )
		{
		}
	}
}
