/*
 * Forwards every IDataReader operation to a single native reader of type T. It adds overloads that
 * look columns up by name and overloads that return a caller-supplied default when the column is
 * DBNull. Name-based members resolve the ordinal through the virtual GetOrdinal, check for DBNull
 * through the virtual IsDBNull, and then read the value straight from the native reader. Nested
 * readers from GetData come back wrapped in the same wrapper type. Closing or disposing the
 * wrapper closes the native reader through the virtual Dispose(bool).
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// The class derives from MarshalByRefObject, so a caller in another application domain works
    /// through a proxy to this instance rather than through a serialized copy.
    /// </summary>
    public class DataReaderWrapper<T> : MarshalByRefObject, ICommonDbDataReader where T : class, System.Data.IDataReader
    {
        #region Private Fields

        /// <summary>
        /// The native reader is set once in the constructor. All reads, navigation and closing go
        /// to this instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T dataReader;

        #endregion Private Fields


        #region Constructors and Destructors

        /// <summary>
        /// The reader is stored as given. The wrapper does not advance or open it, so its position
        /// is whatever the caller left it at.
        /// </summary>
        public DataReaderWrapper(T dataReader)
        {
            this.dataReader = dataReader;
        }

        #endregion Constructors and Destructors


        #region Public Properties

        /// <summary>
        /// Subclasses read provider-specific members through this property, such as HasRows on the
        /// SQLite reader.
        /// </summary>
        public virtual T NativeDataReader
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader);
            }
        }

        public virtual bool IsClosed
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader.IsClosed);
            }
        }

        public virtual int Depth
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader.Depth);
            }
        }

        public virtual int FieldCount
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader.FieldCount);
            }
        }

        public virtual int RecordsAffected
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader.RecordsAffected);
            }
        }

        #endregion Public Properties


        #region ICommonDbDataReader Members

        /// <summary>
        /// Interface callers receive the same native instance typed as IDataReader. Because this
        /// goes through the virtual property, overriding that property also changes what they get.
        /// </summary>
        System.Data.IDataReader ICommonDbDataReader.NativeDataReader
        {
            [DebuggerStepThrough]
            get
            {
                return (NativeDataReader);
            }
        }

        /// <summary>
        /// Both indexers return the native value unchanged. A null column comes back as whatever
        /// the provider returns, with no default substitution.
        /// </summary>
        public virtual object this[int i]
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader[i]);
            }
        }

        public virtual object this[string name]
        {
            [DebuggerStepThrough]
            get
            {
                return (dataReader[name]);
            }
        }

        /// <summary>
        /// Close is not virtual. Subclasses extend shutdown by overriding Dispose(bool), which this
        /// always calls with true.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "OK, Call 'Dispose(true)'.")]
        public void Close()
        {
            Dispose(true);
            // The class shows no finalizer. Suppressing finalization here still stops a subclass
            // finalizer from running again after an explicit close.
            GC.SuppressFinalize(this);
        }

        public virtual System.Data.DataTable GetSchemaTable()
        {
            return (dataReader.GetSchemaTable());
        }

        public virtual bool NextResult()
        {
            return (dataReader.NextResult());
        }

        public virtual bool Read()
        {
            return (dataReader.Read());
        }

        public virtual string GetName(int i)
        {
            return (dataReader.GetName(i));
        }

        public virtual int GetOrdinal(string name)
        {
            return (dataReader.GetOrdinal(name));
        }

        public virtual bool IsDBNull(int i)
        {
            return (dataReader.IsDBNull(i));
        }

        /// <summary>
        /// The ordinal comes from the virtual GetOrdinal, so a subclass that remaps names also
        /// affects this check.
        /// </summary>
        public virtual bool IsDBNull(string name)
        {
            return (dataReader.IsDBNull(GetOrdinal(name)));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual bool GetBoolean(int index)
        {
            return (dataReader.GetBoolean(index));
        }

        public virtual bool GetBoolean(int index, bool defaultValue)
        {
            // The native getter runs only when the column is not null. For example, if column 2 is
            // DBNull, GetBoolean(2, false) returns false without calling dataReader.GetBoolean(2).
            return (IsDBNull(index) ? defaultValue : dataReader.GetBoolean(index));
        }

        public virtual bool? GetBoolean(int index, bool? defaultValue)
        {
            // This nullable overload lets the caller pass null as the default. The result is then
            // null for a DBNull column and the lifted native value otherwise. A literal null binds
            // here, while a plain bool binds to the previous overload.
            return (IsDBNull(index) ? defaultValue : dataReader.GetBoolean(index));
        }

        public virtual bool GetBoolean(string name)
        {
            // Name-based getters call the native typed getter directly, not the wrapper's index
            // overload. Overriding GetBoolean(int) therefore does not change this path, but
            // overriding GetOrdinal does.
            return (dataReader.GetBoolean(GetOrdinal(name)));
        }

        public virtual bool GetBoolean(string name, bool defaultValue)
        {
            int index = GetOrdinal(name);
            // The ordinal is resolved once and reused for both the null check and the read, which
            // saves a second name lookup.
            return (IsDBNull(index) ? defaultValue : dataReader.GetBoolean(index));
        }

        public virtual bool? GetBoolean(string name, bool? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetBoolean(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual byte GetByte(int index)
        {
            return (dataReader.GetByte(index));
        }

        public virtual byte GetByte(int index, byte defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetByte(index));
        }

        public virtual byte? GetByte(int index, byte? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetByte(index));
        }

        public virtual byte GetByte(string name)
        {
            return (dataReader.GetByte(GetOrdinal(name)));
        }

        public virtual byte GetByte(string name, byte defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetByte(index));
        }

        public virtual byte? GetByte(string name, byte? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetByte(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual long GetBytes(int index, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            return (dataReader.GetBytes(index, fieldOffset, buffer, bufferOffset, length));
        }

        /// <summary>
        /// When the column is DBNull, the method copies from defaultValue as if it were the
        /// column's bytes, using the same fieldOffset and length semantics. Otherwise it makes the
        /// native chunked read.
        /// </summary>
        public virtual long GetBytes(int index, long fieldOffset, byte[] buffer, int bufferOffset, int length, byte[] defaultValue)
        {
            long dataLength;

            if (IsDBNull(index))
            {
                // A null or empty default, or an offset at or past its end, yields 0 bytes read.
                // The buffer is left untouched.
                if (defaultValue == null || defaultValue.Length == 0 || fieldOffset >= defaultValue.Length)
                {
                    return (0);
                }

                // This copies at most length bytes and never past the default's end. For example,
                // with a 10-byte default, fieldOffset 4 and length 8, Math.Min(8, 6) is 6, so
                // bytes 4 to 9 are copied.
                dataLength = Math.Min(length, defaultValue.Length - fieldOffset);
                // This uses the long-index overload of Array.Copy. It writes into buffer starting
                // at bufferOffset, and the caller's buffer must have room for dataLength elements
                // from there.
                Array.Copy(defaultValue, fieldOffset, buffer, bufferOffset, dataLength);

                return (dataLength);
            }

            // A non-null column goes to the native reader unchanged, and its return value is the
            // count of bytes it reports.
            return (dataReader.GetBytes(index, fieldOffset, buffer, bufferOffset, length));
        }

        public virtual long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            return (dataReader.GetBytes(GetOrdinal(name), fieldOffset, buffer, bufferOffset, length));
        }

        /// <summary>
        /// This is the same logic as the index overload after a single GetOrdinal lookup. A null
        /// default or an out-of-range offset returns 0.
        /// </summary>
        public virtual long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferOffset, int length, byte[] defaultValue)
        {
            int index = GetOrdinal(name);

            if (IsDBNull(index))
            {
                if (defaultValue == null || defaultValue.Length == 0 || fieldOffset >= defaultValue.Length)
                {
                    return (0);
                }

                long dataLength = Math.Min(length, defaultValue.Length - fieldOffset);
                Array.Copy(defaultValue, fieldOffset, buffer, bufferOffset, dataLength);

                return (dataLength);
            }

            return (dataReader.GetBytes(index, fieldOffset, buffer, bufferOffset, length));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual char GetChar(int index)
        {
            return (dataReader.GetChar(index));
        }

        public virtual char GetChar(int index, char defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetChar(index));
        }

        public virtual char? GetChar(int index, char? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetChar(index));
        }

        public virtual char GetChar(string name)
        {
            return (dataReader.GetChar(GetOrdinal(name)));
        }

        public virtual char GetChar(string name, char defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetChar(index));
        }

        public virtual char? GetChar(string name, char? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetChar(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual long GetChars(int index, long fieldOffset, char[] buffer, int bufferOffset, int length)
        {
            return (dataReader.GetChars(index, fieldOffset, buffer, bufferOffset, length));
        }

        /// <summary>
        /// This mirrors the byte version for characters. A DBNull column is served from
        /// defaultValue with the same offset clamping and the same 0 result on an empty or
        /// exhausted default.
        /// </summary>
        public virtual long GetChars(int index, long fieldOffset, char[] buffer, int bufferOffset, int length, char[] defaultValue)
        {
            long dataLength;

            if (IsDBNull(index))
            {
                if (defaultValue == null || defaultValue.Length == 0 || fieldOffset >= defaultValue.Length)
                {
                    return (0);
                }

                // For example, a 5-char default with fieldOffset 2 and length 10 copies 3 chars
                // and returns 3.
                dataLength = Math.Min(length, defaultValue.Length - fieldOffset);
                Array.Copy(defaultValue, fieldOffset, buffer, bufferOffset, dataLength);

                return (dataLength);
            }

            return (dataReader.GetChars(index, fieldOffset, buffer, bufferOffset, length));
        }

        public virtual long GetChars(string name, long fieldOffset, char[] buffer, int bufferOffset, int length)
        {
            return (dataReader.GetChars(GetOrdinal(name), fieldOffset, buffer, bufferOffset, length));
        }

        public virtual long GetChars(string name, long fieldOffset, char[] buffer, int bufferOffset, int length, char[] defaultValue)
        {
            int index = GetOrdinal(name);

            if (IsDBNull(index))
            {
                if (defaultValue == null || defaultValue.Length == 0 || fieldOffset >= defaultValue.Length)
                {
                    return (0);
                }

                long dataLength = Math.Min(length, defaultValue.Length - fieldOffset);
                Array.Copy(defaultValue, fieldOffset, buffer, bufferOffset, dataLength);

                return (dataLength);
            }

            return (dataReader.GetChars(index, fieldOffset, buffer, bufferOffset, length));
        }

        /// <summary>
        /// The method returns null, the same wrapper, or a new wrapper. A nested reader that is
        /// neither a DataReaderWrapper&lt;T&gt; nor a T causes an exception.
        /// </summary>
        public virtual DataReaderWrapper<T> GetData(int index)
        {
            // This local shadows the field, so the native call has to qualify the field with this.
            System.Data.IDataReader dataReader = this.dataReader.GetData(index);

            if (dataReader == null)
            {
                return (null);
            }

            // A nested reader that is already this wrapper type is returned as is, so it is not
            // wrapped twice.
            var wrapper = dataReader as DataReaderWrapper<T>;

            if (wrapper != null)
            {
                return (wrapper);
            }

            var nativeReader = dataReader as T;

            if (nativeReader == null)
            {
                // The message text comes from the resources. The exception is thrown when the
                // provider's nested reader is not of the native type T.
                throw new System.Data.DataException(Resources.Data_DataReaderWrapper_InvalidReaderType);
            }

            // The new wrapper is always the base DataReaderWrapper<T>, not the caller's subclass,
            // so members added by a subclass are not available on nested readers.
            return (new DataReaderWrapper<T>(nativeReader));
        }

        public virtual DataReaderWrapper<T> GetData(int index, DataReaderWrapper<T> defaultValue)
        {
            // The DBNull check comes before GetData, so a null column returns defaultValue without
            // asking the native reader for a nested reader.
            return (IsDBNull(index) ? defaultValue : GetData(index));
        }

        public virtual DataReaderWrapper<T> GetData(string name)
        {
            return (GetData(GetOrdinal(name)));
        }

        public virtual DataReaderWrapper<T> GetData(string name, DataReaderWrapper<T> defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : GetData(index));
        }

        public virtual string GetDataTypeName(int i)
        {
            return (dataReader.GetDataTypeName(i));
        }

        public virtual string GetDataTypeName(string name)
        {
            return (dataReader.GetDataTypeName(GetOrdinal(name)));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual DateTime GetDateTime(int index)
        {
            return (dataReader.GetDateTime(index));
        }

        public virtual DateTime GetDateTime(int index, DateTime defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetDateTime(index));
        }

        public virtual DateTime? GetDateTime(int index, DateTime? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetDateTime(index));
        }

        public virtual DateTime GetDateTime(string name)
        {
            return (dataReader.GetDateTime(GetOrdinal(name)));
        }

        public virtual DateTime GetDateTime(string name, DateTime defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetDateTime(index));
        }

        public virtual DateTime? GetDateTime(string name, DateTime? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetDateTime(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual decimal GetDecimal(int index)
        {
            return (dataReader.GetDecimal(index));
        }

        public virtual decimal GetDecimal(int index, decimal defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetDecimal(index));
        }

        public virtual decimal? GetDecimal(int index, decimal? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetDecimal(index));
        }

        public virtual decimal GetDecimal(string name)
        {
            return (dataReader.GetDecimal(GetOrdinal(name)));
        }

        public virtual decimal GetDecimal(string name, decimal defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetDecimal(index));
        }

        public virtual decimal? GetDecimal(string name, decimal? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetDecimal(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual double GetDouble(int index)
        {
            return (dataReader.GetDouble(index));
        }

        public virtual double GetDouble(int index, double defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetDouble(index));
        }

        public virtual double? GetDouble(int index, double? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetDouble(index));
        }

        public virtual double GetDouble(string name)
        {
            return (dataReader.GetDouble(GetOrdinal(name)));
        }

        public virtual double GetDouble(string name, double defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetDouble(index));
        }

        public virtual double? GetDouble(string name, double? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetDouble(index));
        }

        public virtual Type GetFieldType(int i)
        {
            return (dataReader.GetFieldType(i));
        }

        public virtual Type GetFieldType(string name)
        {
            return (dataReader.GetFieldType(GetOrdinal(name)));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual float GetFloat(int index)
        {
            return (dataReader.GetFloat(index));
        }

        public virtual float GetFloat(int index, float defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetFloat(index));
        }

        public virtual float? GetFloat(int index, float? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetFloat(index));
        }

        public virtual float GetFloat(string name)
        {
            return (dataReader.GetFloat(GetOrdinal(name)));
        }

        public virtual float GetFloat(string name, float defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetFloat(index));
        }

        public virtual float? GetFloat(string name, float? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetFloat(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual Guid GetGuid(int index)
        {
            return (dataReader.GetGuid(index));
        }

        public virtual Guid GetGuid(int index, Guid defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetGuid(index));
        }

        public virtual Guid? GetGuid(int index, Guid? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetGuid(index));
        }

        public virtual Guid GetGuid(string name)
        {
            return (dataReader.GetGuid(GetOrdinal(name)));
        }

        public virtual Guid GetGuid(string name, Guid defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetGuid(index));
        }

        public virtual Guid? GetGuid(string name, Guid? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetGuid(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual short GetInt16(int index)
        {
            return (dataReader.GetInt16(index));
        }

        public virtual short GetInt16(int index, short defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt16(index));
        }

        public virtual short? GetInt16(int index, short? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt16(index));
        }

        public virtual short GetInt16(string name)
        {
            return (dataReader.GetInt16(GetOrdinal(name)));
        }

        public virtual short GetInt16(string name, short defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt16(index));
        }

        public virtual short? GetInt16(string name, short? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt16(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual int GetInt32(int index)
        {
            return (dataReader.GetInt32(index));
        }

        public virtual int GetInt32(int index, int defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt32(index));
        }

        public virtual int? GetInt32(int index, int? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt32(index));
        }

        public virtual int GetInt32(string name)
        {
            return (dataReader.GetInt32(GetOrdinal(name)));
        }

        public virtual int GetInt32(string name, int defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt32(index));
        }

        public virtual int? GetInt32(string name, int? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt32(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual long GetInt64(int index)
        {
            return (dataReader.GetInt64(index));
        }

        public virtual long GetInt64(int index, long defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt64(index));
        }

        public virtual long? GetInt64(int index, long? defaultValue)
        {
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt64(index));
        }

        public virtual long GetInt64(string name)
        {
            return (dataReader.GetInt64(GetOrdinal(name)));
        }

        public virtual long GetInt64(string name, long defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt64(index));
        }

        public virtual long? GetInt64(string name, long? defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetInt64(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual string GetString(int index)
        {
            return (dataReader.GetString(index));
        }

        public virtual string GetString(int index, string defaultValue)
        {
            // A DBNull column returns defaultValue, which may itself be null. Without a default,
            // GetString(index) goes straight to the native reader.
            return (IsDBNull(index) ? defaultValue : dataReader.GetString(index));
        }

        public virtual string GetString(string name)
        {
            return (dataReader.GetString(GetOrdinal(name)));
        }

        public virtual string GetString(string name, string defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetString(index));
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual object GetValue(int index)
        {
            return (dataReader.GetValue(index));
        }

        public virtual object GetValue(int index, object defaultValue)
        {
            // The native GetValue reports a null column as DBNull.Value. This overload returns
            // defaultValue in that case instead.
            return (IsDBNull(index) ? defaultValue : dataReader.GetValue(index));
        }

        public virtual object GetValue(string name)
        {
            return (dataReader.GetValue(GetOrdinal(name)));
        }

        public virtual object GetValue(string name, object defaultValue)
        {
            int index = GetOrdinal(name);
            return (IsDBNull(index) ? defaultValue : dataReader.GetValue(index));
        }

        public virtual int GetValues(object[] values)
        {
            // This fills the caller's array from the current row through the native reader. The
            // result is the number of values copied, and no DBNull substitution happens.
            return (dataReader.GetValues(values));
        }

        #endregion ICommonDbDataReader Members


        #region System.Data.IDataRecord Members

        System.Data.IDataReader System.Data.IDataRecord.GetData(int index)
        {
            // This satisfies IDataRecord with the wrapping GetData above, so even plain
            // IDataRecord callers receive a wrapper rather than the raw nested reader.
            return (GetData(index));
        }

        #endregion System.Data.IDataRecord Members


        #region ICommonDbDataReader Explicit Members

        System.Data.IDataReader ICommonDbDataReader.GetData(int index, System.Data.IDataReader defaultValue)
        {
            // The interface's default is typed as IDataReader. It goes through
            // Utility.EnsureArgumentType for DataReaderWrapper<T>, under parameter name "default",
            // before it reaches the typed overload.
            return (GetData(index, Utility.EnsureArgumentType<DataReaderWrapper<T>>(defaultValue, "default")));
        }

        System.Data.IDataReader ICommonDbDataReader.GetData(string name)
        {
            // Interface callers also get the wrapped nested reader. Its static return type is just
            // IDataReader.
            return (GetData(name));
        }

        System.Data.IDataReader ICommonDbDataReader.GetData(string name, System.Data.IDataReader defaultValue)
        {
            return (GetData(name, Utility.EnsureArgumentType<DataReaderWrapper<T>>(defaultValue, "default")));
        }

        #endregion ICommonDbDataReader Explicit Members


        #region IDisposable Members

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "OK, Use 'Close'.")]
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "OK, Call 'Close'.")]
        void IDisposable.Dispose()
        {
            // Disposing through the interface and calling Close follow the same path, so a using
            // block closes the native reader.
            Close();
        }

        #endregion IDisposable Members


        #region Protected Methods

        /// <summary>
        /// Subclasses that hold more resources override this and should call the base so the native
        /// reader still gets closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A false argument does nothing. Only the explicit close path, which passes true,
            // releases anything.
            if (!disposing)
            {
                // NOTE: We don't need to support the usual 'finalize' and 'unmanaged clean-up' here.
                return;
            }

            // Closing the native reader is the only cleanup this performs. The wrapper keeps its
            // reference, so IsClosed keeps working after close.
            dataReader.Close();
        }

        #endregion Protected Methods
    }
}
