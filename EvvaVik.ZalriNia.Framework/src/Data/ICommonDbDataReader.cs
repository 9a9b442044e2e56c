/*
 * Extends IDataReader with three accessors per column type: ordinal plus default, name alone, and
 * name plus default. Value types get two more default overloads typed Nullable<T>. Name-keyed
 * counterparts are also given for IsDBNull, GetDataTypeName and GetFieldType, so a reader can be
 * driven by ordinal or by column name. Scalar accessors return the type of their default argument,
 * so a Nullable default yields a Nullable result; GetBytes and GetChars keep IDataRecord's long
 * return.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface ICommonDbDataReader : IDataReader {
		/// <summary>
		/// Typed as the plain IDataReader, so the name-keyed and default overloads below are not
		/// reachable through it.
		/// </summary>
		IDataReader NativeDataReader {
			get;
		}

		/// <summary>
		/// Name-keyed counterpart of IDataRecord.IsDBNull(int).
		/// </summary>
		bool IsDBNull(string name);

		bool GetBoolean(int index, bool defaultValue);
		/// <summary>
		/// With reader.GetBoolean(0, null) only this overload applies, since null converts to
		/// Nullable&lt;bool&gt; but not to bool; GetBoolean(0, false) binds to the bool overload
		/// above as the exact match. With null as the default, the same holds for every Nullable
		/// pair in this interface.
		/// </summary>
		Nullable<bool> GetBoolean(int index, Nullable<bool> defaultValue);
		/// <summary>
		/// Takes no default, like the single-argument IDataRecord accessors that take an ordinal.
		/// </summary>
		bool GetBoolean(string name);
		bool GetBoolean(string name, bool defaultValue);
		Nullable<bool> GetBoolean(string name, Nullable<bool> defaultValue);

		byte GetByte(int index, byte defaultValue);
		Nullable<byte> GetByte(int index, Nullable<byte> defaultValue);
		byte GetByte(string name);
		byte GetByte(string name, byte defaultValue);
		Nullable<byte> GetByte(string name, Nullable<byte> defaultValue);

		/// <summary>
		/// For an ordinal only the default form is declared, since IDataRecord.GetBytes(int, long,
		/// byte[], int, int) already covers the plain call; the result stays a long while the
		/// default is a whole array.
		/// </summary>
		long GetBytes(int index, long fieldOffset, byte[] buffer, int bufferOffset, int length, byte[] defaultValue);
		long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferOffset, int length);
		long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferOffset, int length, byte[] defaultValue);

		char GetChar(int index, char defaultValue);
		Nullable<char> GetChar(int index, Nullable<char> defaultValue);
		char GetChar(string name);
		char GetChar(string name, char defaultValue);
		Nullable<char> GetChar(string name, Nullable<char> defaultValue);

		long GetChars(int index, long fieldOffset, char[] buffer, int bufferOffset, int length, char[] defaultValue);
		long GetChars(string name, long fieldOffset, char[] buffer, int bufferOffset, int length);
		long GetChars(string name, long fieldOffset, char[] buffer, int bufferOffset, int length, char[] defaultValue);

		/// <summary>
		/// Keeps IDataRecord's IDataReader return type, so a nested reader obtained here does not
		/// expose this interface's overloads without a cast.
		/// </summary>
		IDataReader GetData(int index, IDataReader defaultValue);
		IDataReader GetData(string name);
		IDataReader GetData(string name, IDataReader defaultValue);
		string GetDataTypeName(string name);

		DateTime GetDateTime(int index, DateTime defaultValue);
		Nullable<DateTime> GetDateTime(int index, Nullable<DateTime> defaultValue);
		DateTime GetDateTime(string name);
		DateTime GetDateTime(string name, DateTime defaultValue);
		Nullable<DateTime> GetDateTime(string name, Nullable<DateTime> defaultValue);

		decimal GetDecimal(int index, decimal defaultValue);
		Nullable<decimal> GetDecimal(int index, Nullable<decimal> defaultValue);
		decimal GetDecimal(string name);
		decimal GetDecimal(string name, decimal defaultValue);
		Nullable<decimal> GetDecimal(string name, Nullable<decimal> defaultValue);

		double GetDouble(int index, double defaultValue);
		Nullable<double> GetDouble(int index, Nullable<double> defaultValue);
		double GetDouble(string name);
		double GetDouble(string name, double defaultValue);
		Nullable<double> GetDouble(string name, Nullable<double> defaultValue);

		Type GetFieldType(string name);

		/// <summary>
		/// IDataRecord already names its single-precision accessor GetFloat; the suppression keeps
		/// that name.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
		float GetFloat(int index, float defaultValue);

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
		Nullable<float> GetFloat(int index, Nullable<float> defaultValue);

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
		float GetFloat(string name);

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
		float GetFloat(string name, float defaultValue);

		Nullable<float> GetFloat(string name, Nullable<float> defaultValue);

		Guid GetGuid(int index, Guid defaultValue);
		Nullable<Guid> GetGuid(int index, Nullable<Guid> defaultValue);
		Guid GetGuid(string name);
		Guid GetGuid(string name, Guid defaultValue);
		Nullable<Guid> GetGuid(string name, Nullable<Guid> defaultValue);

		short GetInt16(int index, short defaultValue);
		Nullable<short> GetInt16(int index, Nullable<short> defaultValue);
		short GetInt16(string name);
		short GetInt16(string name, short defaultValue);
		Nullable<short> GetInt16(string name, Nullable<short> defaultValue);

		int GetInt32(int index, int defaultValue);
		Nullable<int> GetInt32(int index, Nullable<int> defaultValue);
		int GetInt32(string name);
		int GetInt32(string name, int defaultValue);
		Nullable<int> GetInt32(string name, Nullable<int> defaultValue);

		long GetInt64(int index, long defaultValue);
		Nullable<long> GetInt64(int index, Nullable<long> defaultValue);
		long GetInt64(string name);
		long GetInt64(string name, long defaultValue);
		Nullable<long> GetInt64(string name, Nullable<long> defaultValue);

		/// <summary>
		/// String is a reference type, so null already fits this default and no Nullable overload
		/// is needed.
		/// </summary>
		string GetString(int index, string defaultValue);
		string GetString(string name);
		string GetString(string name, string defaultValue);

		object GetValue(int index, object defaultValue);
		object GetValue(string name);
		object GetValue(string name, object defaultValue);
	}
}
