/*
 * Combines IDataParameterCollection with IList<ICommonDbParameter>. It redeclares the indexers,
 * Add, Insert, Remove, IndexOf and Contains so calls through this interface take and return
 * ICommonDbParameter instead of object. Every Add overload returns an ICommonDbParameter, so a
 * caller can keep working with the result.
 */
using System.Data;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ICommonDbParameterCollection : IDataParameterCollection, IList<ICommonDbParameter> {
		IDataParameterCollection NativeDataParameterCollection {
			get;
		}

		/// <summary>
		/// Both IList and IList&lt;ICommonDbParameter&gt; declare an int indexer; this new one
		/// hides them, so collection[0] is not ambiguous and is typed ICommonDbParameter.
		/// </summary>
		new ICommonDbParameter this[int index] {
			get;
			set;
		}

		/// <summary>
		/// IDataParameterCollection's string indexer returns object; this one hides it with a typed
		/// result.
		/// </summary>
		new ICommonDbParameter this[string parameterName] {
			get;
			set;
		}

		[SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK.")]
		ICommonDbParameter Add(ICommonDbParameter parameter);

		ICommonDbParameter Add(string parameterName, object value);
		ICommonDbParameter Add(string parameterName, DbType dbType);
		ICommonDbParameter Add(string parameterName, DbType dbType, int size);
		ICommonDbParameter Add(string parameterName, DbType dbType, int size, string sourceColumn);

		/// <summary>
		/// The arguments line up one for one with the properties of IDbDataParameter plus the
		/// settable IsNullable of ICommonDbParameter.
		/// </summary>
		ICommonDbParameter Add(
			string parameterName,
			DbType dbType,
			int size,
			ParameterDirection direction,
			bool isNullable,
			byte precision,
			byte scale,
			string sourceColumn,
			DataRowVersion sourceVersion,
			object value
		);

		[SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK.")]
		void Insert(int index, ICommonDbParameter value);

		void Remove(ICommonDbParameter item);

		[SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK.")]
		int IndexOf(ICommonDbParameter value);

		bool Contains(ICommonDbParameter item);
	}
}
