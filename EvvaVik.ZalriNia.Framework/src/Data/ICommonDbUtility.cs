/*
 * Provider-specific SQL text helpers: LIKE wildcard strings and LIKE escaping, and escaping of
 * table, field and parameter names. It also builds parameter markers and sequence strings for
 * insert and reset, and flags support for multiple statements and insert of default values. Two
 * methods read a command back as SQL text or as a string-to-string map of parameter literals.
 */
using System.Collections.Generic;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ICommonDbUtility {
		string LikeMultiSign {
			get;
		}

		string LikeSingleSign {
			get;
		}

		bool SupportsMultiStatement {
			get;
		}

		bool SupportsInsertDefaultValues {
			get;
		}

		object EscapeLike(object value);
		string EscapeTableName(string tableName, string schemaName);
		string EscapeFieldName(string fieldName);
		string EscapeParameterName(string parameterName);
		string CreateParameterMarker(string parameterName);
		string GetNextSequenceValueForInsert(string sequenceName, string schemaName);
		string GetCurrentSequenceValueAfterInsert(string sequenceName, string schemaName);
		string GetResetSequenceValue(string sequenceName, string schemaName);
		string GetResetSequenceValue(string sequenceName, object nextValue, string schemaName);
		string GetSqlStatement(ICommonDbCommand command);

		IDictionary<string, string> GetParameterLiterals(ICommonDbCommand command);
	}
}
