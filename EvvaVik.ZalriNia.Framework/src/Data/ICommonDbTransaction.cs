/*
 * Extends IDbTransaction with a Connection hidden by new to return ICommonDbConnection, an
 * availability flag and a tag collection. Adapters and commands come from matching overload sets:
 * by name, name plus SqlStatementOption, SqlTemplate plus name with or without an option, or a
 * prebuilt SqlStatement.
 */
using System.Data;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ICommonDbTransaction : IDbTransaction {
		IDbTransaction NativeDbTransaction {
			get;
		}

		new ICommonDbConnection Connection {
			get;
		}

		bool IsAvailable {
			get;
		}

		TagCollection Tags {
			get;
		}

		ICommonDbDataAdapter CreateAdapter(string name);
		ICommonDbDataAdapter CreateAdapter(string name, SqlStatementOption statementOption);
		ICommonDbDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name);
		ICommonDbDataAdapter CreateAdapter(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption);
		ICommonDbDataAdapter CreateAdapter(SqlStatement sqlStatement);

		ICommonDbCommand CreateCommand(string name);
		ICommonDbCommand CreateCommand(string name, SqlStatementOption statementOption);
		ICommonDbCommand CreateCommand(SqlTemplate sqlTemplate, string name);
		ICommonDbCommand CreateCommand(SqlTemplate sqlTemplate, string name, SqlStatementOption statementOption);
		ICommonDbCommand CreateCommand(SqlStatement sqlStatement);
	}
}
