/*
 * Adds a settable IsNullable over IDataParameter's read-only one, plus a native parameter.
 */
using System.Data;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ICommonDbParameter : IDbDataParameter {
		IDbDataParameter NativeDbDataParameter {
			get;
		}

		bool IsNullable {
			get;
			set;
		}
	}
}
