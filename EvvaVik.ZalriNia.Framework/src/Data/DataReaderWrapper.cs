using System;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// Implements `System.Data.IDataReader'.
    /// </summary>
    public class DataReaderWrapper<T, TCommand> : MarshalByRefObject,
        ICommonDbDataReader
        where T : class, IDataReader
        where TCommand : class, ICommonDbCommand
    {
        #region Fields

        /// <summary>
        /// The command is shared with every nested reader made by GetData, so cancelling it affects
        /// the whole hierarchy.
        /// </summary>
        private readonly TCommand command;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T dataReader;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool autoCancel = true;
        /// <summary>
        /// Zero marks the outermost reader; each GetData wrap adds one, and only depth zero may
        /// cancel the command.
        /// </summary>
        private readonly int depth;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataReaderWrapper{T, TCommand}"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="dataReader">The data reader.</param>
        public DataReaderWrapper(
            TCommand command,
            T dataReader)
            : this(command, dataReader, 0)
        {
        }

        /// <summary>
        /// The depth is set only here, so public callers always get a top-level reader and only
        /// GetData makes nested ones.
        /// </summary>
        private DataReaderWrapper(
            TCommand command,
            T dataReader,
            int depth)
        {
            this.command = command;
            this.dataReader = dataReader;
            this.depth = depth;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the current `DataRecord' can retrieve data corresponding
        /// to <see cref="IDataRecord.GetData"/> and the <c>Multiple Active result Sets</c> (<c>MARS</c>)
        /// is <c>not</c> enabled, by cancel the current command.
        /// </summary>
        /// <returns>
        /// <c>true</c>, if the current `DataRecord' can retrieve data (MARS), otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// <c>AutoCancel</c> is <c>true</c> in data reader hierarchy.
        /// </exception>
        public bool AutoCancel
        {
            // A nested reader always reports false, even if the field was left true, so closing it
            // never cancels the shared command.
            get => this.autoCancel && (this.depth == 0);
            set
            {
                // Turning cancellation on for a nested reader is refused rather than ignored;
                // turning it off is always allowed.
                if (value && (this.depth != 0))
                {
                    throw new InvalidOperationException(
                        Resources.InvalidOperation_DataReaderWrapper_DepthIsNotZero);
                }
                this.autoCancel = value;
            }
        }

        /// <summary>
        /// Gets whether the data reader is closed.
        /// </summary>
        public virtual bool IsClosed => this.dataReader.IsClosed;

        /// <summary>
        /// Gets the native `IDataReader'.
        /// </summary>
        /// <value>
        /// The native `IDataReader'.
        /// </value>
        public virtual T NativeDataReader => this.dataReader;
        /// <summary>
        /// The explicit interface member forwards to the virtual property, so an override of
        /// NativeDataReader also applies through ICommonDbDataReader.
        /// </summary>
        System.Data.IDataReader ICommonDbDataReader.NativeDataReader => this.NativeDataReader;

        /// <summary>
        /// Gets the <see cref="IDataRecord.Depth"/>.
        /// </summary>
        public virtual int Depth => this.dataReader.Depth;

        /// <summary>
        /// Gets the count of fields in the data reader.
        /// </summary>
        public virtual int FieldCount => this.dataReader.FieldCount;

        /// <summary>
        /// Gets the count of records affected.
        /// </summary>
        public virtual int RecordsAffected => this.dataReader.RecordsAffected;

        /// <summary>
        /// Gets the value of the specified column in its native format
        /// given the column index.
        /// </summary>
        /// <value>
        /// The value of the specified column in its native format
        /// given the column index.
        /// </value>
        public virtual object this[int i] => this.dataReader[i];

        /// <summary>
        /// Gets the value of the specified column in its native format
        /// given the column name.
        /// </summary>
        /// <value>
        /// The value of the specified column in its native format
        /// given the column name.
        /// </value>
        public virtual object this[string name] => this.dataReader[name];

        #endregion

        #region Methods

        /// <summary>
        /// Closes the data reader.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
            Justification = "OK, Call 'Dispose(true)'.")]
        public void Close()
        {
            // Close is the single dispose path; IDisposable.Dispose calls it, so both routes
            // cancel the command and close the reader the same way.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a `DataTable' that describes the column metadata of the `IDataReader'.
        /// </summary>
        /// <returns>A `DataTable' that describes the column metadata.</returns>
        public virtual DataTable GetSchemaTable()
        {
            return this.dataReader.GetSchemaTable();
        }

        /// <summary>
        /// Advances the data reader to the next result, when reading the results of batch SQL statements.
        /// </summary>
        /// <returns>true if there are more rows; otherwise, false.</returns>
        public virtual bool NextResult()
        {
            return this.dataReader.NextResult();
        }

        /// <summary>
        /// Advances the <see cref="DataReaderWrapper{T, TCommand}"/> to the next record.
        /// </summary>
        /// <returns>true if there are more rows; otherwise, false.</returns>
        public virtual bool Read()
        {
            return this.dataReader.Read();
        }

        /// <summary>
        /// Gets the name for the specified field index.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>The name of the field or the empty string ("") if there is no value to return.</returns>
        public virtual string GetName(int i)
        {
            return this.dataReader.GetName(i);
        }

        /// <summary>
        /// Gets the data reader column ordinal, given the name.
        /// </summary>
        /// <param name="name">The name of the data reader column.</param>
        /// <returns>The ordinal of the data reader column.</returns>
        public virtual int GetOrdinal(string name)
        {
            return this.dataReader.GetOrdinal(name);
        }

        /// <summary>
        /// Return whether the specified field is `DBNull'.
        /// </summary>
        /// <param name="i">
        /// The index of the field to find.
        /// </param>
        /// <returns>
        /// `true' if the specified field is `DBNull', otherwise `false'.
        /// </returns>
        public virtual bool IsDBNull(int i)
        {
            return this.dataReader.IsDBNull(i);
        }

        /// <summary>
        /// Return whether the specified field is `DBNull'.
        /// </summary>
        /// <param name="name">
        /// The name of the field to find.
        /// </param>
        /// <returns>
        /// `true' if the specified field is `DBNull', otherwise `false'.
        /// </returns>
        public virtual bool IsDBNull(string name)
        {
            // The name is resolved through the virtual GetOrdinal, so a subclass that remaps names
            // also changes every name-based getter.
            return this.dataReader.IsDBNull(this.GetOrdinal(name));
        }

        /// <summary>
        /// Gets the Boolean value of the specified field.
        /// </summary>
        /// <param name="index"> The index of the field to find.</param>
        /// <returns>A Boolean value.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual bool GetBoolean(int index)
        {
            return this.dataReader.GetBoolean(index);
        }

        /// <summary>
        /// The DBNull check comes first because the native typed getters usually throw on DBNull
        /// instead of returning a value.
        /// </summary>
        public virtual bool GetBoolean(int index, bool defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetBoolean(index);
        }

        /// <summary>
        /// The nullable overload lets a caller pass null as the default, so DBNull can come back as
        /// null instead of a placeholder value.
        /// </summary>
        public virtual bool? GetBoolean(int index, bool? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetBoolean(index);
        }

        /// <summary>
        /// Gets the Boolean value of the specified field.
        /// </summary>
        /// <param name="name"> The name of the field to find.</param>
        /// <returns>A Boolean value.</returns>
        public virtual bool GetBoolean(string name)
        {
            return this.dataReader.GetBoolean(this.GetOrdinal(name));
        }

        public virtual bool GetBoolean(string name, bool defaultValue)
        {
            // The ordinal is resolved once and reused for both the DBNull check and the read,
            // which avoids a second name lookup.
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetBoolean(ordinal);
        }

        public virtual bool? GetBoolean(string name, bool? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetBoolean(ordinal);
        }

        /// <summary>
        /// Gets the 8-bit unsigned integer value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The 8-bit unsigned integer value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual byte GetByte(int index)
        {
            return this.dataReader.GetByte(index);
        }

        public virtual byte GetByte(int index, byte defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetByte(index);
        }

        public virtual byte? GetByte(int index, byte? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetByte(index);
        }

        /// <summary>
        /// Gets the 8-bit unsigned integer value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The 8-bit unsigned integer value of the specified field.</returns>
        public virtual byte GetByte(string name)
        {
            return this.dataReader.GetByte(this.GetOrdinal(name));
        }

        public virtual byte GetByte(string name, byte defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetByte(ordinal);
        }

        public virtual byte? GetByte(string name, byte? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetByte(ordinal);
        }

        /// <summary>
        /// Reads a stream of bytes from the specified column offset into the buffer an array
        /// starting at the given buffer offset.
        /// </summary>
        /// <param name="index">
        /// The zero-based column ordinal.
        /// </param>
        /// <param name="fieldOffset">
        /// The index within the field from which to being the read operation.
        /// </param>
        /// <param name="buffer">
        /// The buffer into which to copy the data.
        /// </param>
        /// <param name="bufferOffset">
        /// The index with the buffer to which the data will be copied.
        /// </param>
        /// <param name="length">
        /// The maximum length to copy into the buffer.
        /// </param>
        /// <returns>
        /// The actual number of bytes read.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual long GetBytes(
            int index,
            long fieldOffset,
            byte[] buffer,
            int bufferOffset,
            int length)
        {
            return this.dataReader.GetBytes(
                index, fieldOffset, buffer, bufferOffset, length);
        }

        public virtual long GetBytes(
            int index,
            long fieldOffset,
            byte[] buffer,
            int bufferOffset,
            int length,
            byte[] defaultValue)
        {
            // For DBNull the field offset is ignored and the default bytes are copied from their
            // start.
            if (this.IsDBNull(index))
            {
                // A null or empty default reports zero bytes read and leaves the buffer untouched.
                if ((defaultValue == null) || (defaultValue.Length == 0))
                {
                    return 0;
                }
                else
                {
                    // The copy is capped at the requested length; for example, a length of 4 with
                    // a 10-byte default copies 4 bytes and returns 4.
                    int copyLength = Math.Min(length, defaultValue.Length);
                    Array.Copy(
                        defaultValue, 0,
                        buffer, bufferOffset, copyLength);
                    return copyLength;
                }
            }
            // A non-null field goes straight to the native reader, so the default has no effect
            // there.
            return this.dataReader.GetBytes(
                index, fieldOffset, buffer, bufferOffset, length);
        }

        public virtual long GetBytes(
            string name,
            long fieldOffset,
            byte[] buffer,
            int bufferOffset,
            int length)
        {
            return this.dataReader.GetBytes(
                this.GetOrdinal(name), fieldOffset, buffer, bufferOffset, length);
        }

        public virtual long GetBytes(
            string name,
            long fieldOffset,
            byte[] buffer,
            int bufferOffset,
            int length,
            byte[] defaultValue)
        {
            // The same fallback as the index overload, but the name is resolved once before the
            // DBNull check.
            int index = this.GetOrdinal(name);
            if (this.IsDBNull(index))
            {
                if ((defaultValue == null) || (defaultValue.Length == 0))
                {
                    return 0;
                }
                else
                {
                    int copyLength = Math.Min(length, defaultValue.Length);
                    Array.Copy(
                        defaultValue, 0,
                        buffer, bufferOffset, copyLength);
                    return copyLength;
                }
            }
            return this.dataReader.GetBytes(
                index, fieldOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// Gets the character value of the specified field.
        /// </summary>
        /// <param name="index"> The index of the field to find.</param>
        /// <returns>The character value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual char GetChar(int index)
        {
            return this.dataReader.GetChar(index);
        }

        public virtual char GetChar(int index, char defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetChar(index);
        }

        public virtual char? GetChar(int index, char? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetChar(index);
        }

        /// <summary>
        /// Gets the character value of the specified field.
        /// </summary>
        /// <param name="name"> The name of the field to find.</param>
        /// <returns>The character value of the specified field.</returns>
        public virtual char GetChar(string name)
        {
            return this.dataReader.GetChar(this.GetOrdinal(name));
        }

        public virtual char GetChar(string name, char defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetChar(ordinal);
        }

        public virtual char? GetChar(string name, char? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetChar(ordinal);
        }

        /// <summary>
        /// This method similar to `GetBytes'.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual long GetChars(
            int index,
            long fieldOffset,
            char[] buffer,
            int bufferOffset,
            int length)
        {
            return this.dataReader.GetChars(
                index, fieldOffset, buffer, bufferOffset, length);
        }

        public virtual long GetChars(
            int index,
            long fieldOffset,
            char[] buffer,
            int bufferOffset,
            int length,
            char[] defaultValue)
        {
            // Char counterpart of the byte fallback: a null or empty default returns 0, otherwise
            // at most length chars are copied from the default's start.
            if (this.IsDBNull(index))
            {
                if ((defaultValue == null) || (defaultValue.Length == 0))
                {
                    return 0;
                }
                else
                {
                    int copyLength = Math.Min(length, defaultValue.Length);
                    Array.Copy(
                        defaultValue, 0,
                        buffer, bufferOffset, copyLength);
                    return copyLength;
                }
            }
            return this.dataReader.GetChars(
                index, fieldOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// This method similar to `GetBytes'.
        /// </summary>
        public virtual long GetChars(
            string name,
            long fieldOffset,
            char[] buffer,
            int bufferOffset,
            int length)
        {
            return this.dataReader.GetChars(
                this.GetOrdinal(name), fieldOffset, buffer, bufferOffset, length);
        }

        public virtual long GetChars(
            string name,
            long fieldOffset,
            char[] buffer,
            int bufferOffset,
            int length,
            char[] defaultValue)
        {
            // The name is resolved once, then the same char fallback as the index overload
            // applies.
            int index = this.GetOrdinal(name);
            if (this.IsDBNull(index))
            {
                if ((defaultValue == null) || (defaultValue.Length == 0))
                {
                    return 0;
                }
                else
                {
                    int copyLength = Math.Min(length, defaultValue.Length);
                    Array.Copy(
                        defaultValue, 0,
                        buffer, bufferOffset, copyLength);
                    return copyLength;
                }
            }
            return this.dataReader.GetChars(
                index, fieldOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// Returns an <see cref="DataReaderWrapper{T, TCommand}"/> for the specified column ordinal.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>An <see cref="DataReaderWrapper{T, TCommand}"/>.</returns>
        public virtual DataReaderWrapper<T, TCommand> GetData(int index)
        {
            // A null native result is passed on as null, not wrapped.
            var data = this.dataReader.GetData(index);
            if (data == null)
            {
                return null;
            }
            // The nested reader is already wrapped, just return it.
            DataReaderWrapper<T, TCommand> readerEx
                = data as DataReaderWrapper<T, TCommand>;
            // A result that is already a wrapper is returned as it is, so its own depth and
            // command are kept.
            if (readerEx != null)
            {
                return readerEx;
            }
            // Throw exception if that's neither T.
            T nativeReader = data as T;
            // Anything that is neither this wrapper type nor T is refused, because it cannot be
            // wrapped with the same type arguments.
            if (nativeReader == null)
            {
                throw new DataException(
                    Resources.Data_DataReaderWrapper_InvalidReaderType);
            }
            // Wrap the native reader one level deeper.
            return new DataReaderWrapper<T, TCommand>(
                this.command, nativeReader, this.depth + 1);
        }

        /// <summary>
        /// Returns an <see cref="DataReaderWrapper{T, TCommand}"/> for the specified column ordinal.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>An <see cref="DataReaderWrapper{T, TCommand}"/>.</returns>
        /// <param name="defaultValue">
        /// The value to retrieve if reader for the specified field is `DBNull'.
        /// </param>
        public virtual DataReaderWrapper<T, TCommand> GetData(
            int index,
            DataReaderWrapper<T, TCommand> defaultValue)
        {
            // On DBNull the caller's default wrapper is returned as it is, and no nested reader is
            // fetched.
            return this.IsDBNull(index)
                ? defaultValue
                : this.GetData(index);
        }

        /// <summary>
        /// Returns an <see cref="DataReaderWrapper{T, TCommand}"/> for the specified column name.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>An <see cref="DataReaderWrapper{T, TCommand}"/>.</returns>
        public virtual DataReaderWrapper<T, TCommand> GetData(string name)
        {
            return this.GetData(this.GetOrdinal(name));
        }

        /// <summary>
        /// Returns an <see cref="DataReaderWrapper{T, TCommand}"/> for the specified column name.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>An <see cref="DataReaderWrapper{T, TCommand}"/>.</returns>
        /// <param name="defaultValue">
        /// The value to retrieve if reader for the specified field is `DBNull'.
        /// </param>
        public virtual DataReaderWrapper<T, TCommand> GetData(
            string name,
            DataReaderWrapper<T, TCommand> defaultValue)
        {
            int index = this.GetOrdinal(name);
            return this.IsDBNull(index)
                ? defaultValue
                : this.GetData(index);
        }

        /// <summary>
        /// Gets the data type information for the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>The data type of the specified field.</returns>
        public virtual string GetDataTypeName(int i)
        {
            return this.dataReader.GetDataTypeName(i);
        }

        /// <summary>
        /// Gets the data type information for the specified field.
        /// </summary>
        /// <param name="name">The name field to find.</param>
        /// <returns>The data type of the specified field.</returns>
        public virtual string GetDataTypeName(string name)
        {
            return this.dataReader.GetDataTypeName(this.GetOrdinal(name));
        }

        /// <summary>
        /// Gets the date and time data value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The date and time data value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual DateTime GetDateTime(int index)
        {
            return this.dataReader.GetDateTime(index);
        }

        public virtual DateTime GetDateTime(int index, DateTime defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetDateTime(index);
        }

        public virtual DateTime? GetDateTime(int index, DateTime? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetDateTime(index);
        }

        /// <summary>
        /// Gets the date and time data value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The date and time data value of the specified field.</returns>
        public virtual DateTime GetDateTime(string name)
        {
            return this.dataReader.GetDateTime(this.GetOrdinal(name));
        }

        public virtual DateTime GetDateTime(string name, DateTime defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetDateTime(ordinal);
        }

        public virtual DateTime? GetDateTime(string name, DateTime? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetDateTime(ordinal);
        }

        /// <summary>
        /// Gets the fixed-position numeric value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The fixed-position numeric value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual decimal GetDecimal(int index)
        {
            return this.dataReader.GetDecimal(index);
        }

        public virtual decimal GetDecimal(int index, decimal defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetDecimal(index);
        }

        public virtual decimal? GetDecimal(int index, decimal? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetDecimal(index);
        }

        /// <summary>
        /// Gets the fixed-position numeric value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The fixed-position numeric value of the specified field.</returns>
        public virtual decimal GetDecimal(string name)
        {
            return this.dataReader.GetDecimal(this.GetOrdinal(name));
        }

        public virtual decimal GetDecimal(string name, decimal defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetDecimal(ordinal);
        }

        public virtual decimal? GetDecimal(string name, decimal? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetDecimal(ordinal);
        }

        /// <summary>
        /// Gets the double-precision floating point number of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The double-precision floating point number of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual double GetDouble(int index)
        {
            return this.dataReader.GetDouble(index);
        }

        public virtual double GetDouble(int index, double defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetDouble(index);
        }

        public virtual double? GetDouble(int index, double? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetDouble(index);
        }

        /// <summary>
        /// Gets the double-precision floating point number of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The double-precision floating point number of the specified field.</returns>
        public virtual double GetDouble(string name)
        {
            return this.dataReader.GetDouble(this.GetOrdinal(name));
        }

        public virtual double GetDouble(string name, double defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetDouble(ordinal);
        }

        public virtual double? GetDouble(string name, double? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetDouble(ordinal);
        }

        /// <summary>
        /// Gets the `Type' information corresponding to the type of `Object' that would be
        /// returned from `IDataRecord.GetValue(int)'.
        /// </summary>
        /// <returns>
        /// the `Type' information corresponding to the type of `Object' that would be
        /// returned from `IDataRecord.GetValue(int)'.
        /// </returns>
        /// <param name="i">
        /// The index of the field to find.
        /// </param>
        public virtual Type GetFieldType(int i)
        {
            return this.dataReader.GetFieldType(i);
        }

        /// <summary>
        /// Gets the `Type' information corresponding to the type of `Object' that would be
        /// returned from `IDataRecord.GetValue(int)'.
        /// </summary>
        /// <returns>
        /// the `Type' information corresponding to the type of `Object' that would be
        /// returned from `IDataRecord.GetValue(int)'.
        /// </returns>
        /// <param name="name">
        /// The name of the field to find.
        /// </param>
        public virtual Type GetFieldType(string name)
        {
            return this.dataReader.GetFieldType(this.GetOrdinal(name));
        }

        /// <summary>
        /// Gets the single-precision floating point number of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The single-precision floating point number of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual float GetFloat(int index)
        {
            return this.dataReader.GetFloat(index);
        }

        public virtual float GetFloat(int index, float defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetFloat(index);
        }

        public virtual float? GetFloat(int index, float? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetFloat(index);
        }

        /// <summary>
        /// Gets the single-precision floating point number of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The single-precision floating point number of the specified field.</returns>
        public virtual float GetFloat(string name)
        {
            return this.dataReader.GetFloat(this.GetOrdinal(name));
        }

        public virtual float GetFloat(string name, float defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetFloat(ordinal);
        }

        public virtual float? GetFloat(string name, float? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetFloat(ordinal);
        }

        /// <summary>
        /// Gets the globally-unique identifier (GUID) of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The globally-unique identifier (GUID) value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual Guid GetGuid(int index)
        {
            return this.dataReader.GetGuid(index);
        }

        public virtual Guid GetGuid(int index, Guid defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetGuid(index);
        }

        public virtual Guid? GetGuid(int index, Guid? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetGuid(index);
        }

        /// <summary>
        /// Gets the globally-unique identifier (GUID) of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The globally-unique identifier (GUID) value of the specified field.</returns>
        public virtual Guid GetGuid(string name)
        {
            return this.dataReader.GetGuid(this.GetOrdinal(name));
        }

        public virtual Guid GetGuid(string name, Guid defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetGuid(ordinal);
        }

        public virtual Guid? GetGuid(string name, Guid? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetGuid(ordinal);
        }

        /// <summary>
        /// Gets the 16-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns> The 16-bit signed integer value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual short GetInt16(int index)
        {
            return this.dataReader.GetInt16(index);
        }

        public virtual short GetInt16(int index, short defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetInt16(index);
        }

        public virtual short? GetInt16(int index, short? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetInt16(index);
        }

        /// <summary>
        /// Gets the 16-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns> The 16-bit signed integer value of the specified field.</returns>
        public virtual short GetInt16(string name)
        {
            return this.dataReader.GetInt16(this.GetOrdinal(name));
        }

        public virtual short GetInt16(string name, short defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetInt16(ordinal);
        }

        public virtual short? GetInt16(string name, short? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetInt16(ordinal);
        }

        /// <summary>
        /// Gets the 32-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The 32-bit signed integer value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual int GetInt32(int index)
        {
            return this.dataReader.GetInt32(index);
        }

        public virtual int GetInt32(int index, int defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetInt32(index);
        }

        public virtual int? GetInt32(int index, int? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetInt32(index);
        }

        /// <summary>
        /// Gets the 32-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The 32-bit signed integer value of the specified field.</returns>
        public virtual int GetInt32(string name)
        {
            return this.dataReader.GetInt32(this.GetOrdinal(name));
        }

        public virtual int GetInt32(string name, int defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetInt32(ordinal);
        }

        public virtual int? GetInt32(string name, int? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetInt32(ordinal);
        }

        /// <summary>
        /// Gets the 64-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The 64-bit signed integer value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual long GetInt64(int index)
        {
            return this.dataReader.GetInt64(index);
        }

        public virtual long GetInt64(int index, long defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetInt64(index);
        }

        public virtual long? GetInt64(int index, long? defaultValue)
        {
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetInt64(index);
        }

        /// <summary>
        /// Gets the 64-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The 64-bit signed integer value of the specified field.</returns>
        public virtual long GetInt64(string name)
        {
            return this.dataReader.GetInt64(this.GetOrdinal(name));
        }

        public virtual long GetInt64(string name, long defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetInt64(ordinal);
        }

        public virtual long? GetInt64(string name, long? defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetInt64(ordinal);
        }

        /// <summary>
        /// Gets the string value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The string value of the specified field.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual string GetString(int index)
        {
            return this.dataReader.GetString(index);
        }

        public virtual string GetString(int index, string defaultValue)
        {
            // A null default makes DBNull and a missing value look the same to the caller.
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetString(index);
        }

        /// <summary>
        /// Gets the string value of the specified field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>The string value of the specified field.</returns>
        public virtual string GetString(string name)
        {
            return this.dataReader.GetString(this.GetOrdinal(name));
        }

        public virtual string GetString(string name, string defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetString(ordinal);
        }

        /// <summary>
        /// Return the value of the specified field.
        /// </summary>
        /// <param name="index">The index of the field to find.</param>
        /// <returns>The `Object' which will contain the field value upon return.</returns>
        [SuppressMessage(
            "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `ICommonDbDataReader'.")]
        public virtual object GetValue(int index)
        {
            return this.dataReader.GetValue(index);
        }

        public virtual object GetValue(int index, object defaultValue)
        {
            // Unlike GetValue(int), this returns the caller's default in place of the DBNull.Value
            // instance.
            return this.IsDBNull(index)
                ? defaultValue
                : this.dataReader.GetValue(index);
        }

        public virtual object GetValue(string name)
        {
            return this.dataReader.GetValue(this.GetOrdinal(name));
        }

        public virtual object GetValue(string name, object defaultValue)
        {
            int ordinal = this.GetOrdinal(name);
            return this.IsDBNull(ordinal)
                ? defaultValue
                : this.dataReader.GetValue(ordinal);
        }

        /// <summary>
        /// Gets all the attribute fields in the collection for the current record.
        /// </summary>
        /// <returns>The number of instances of `Object' in the array.</returns>
        /// <param name="values">
        /// An array of `Object' to copy the attribute fields into.
        /// </param>
        public virtual int GetValues(object[] values)
        {
            return this.dataReader.GetValues(values);
        }

        #endregion IDataRecord Members

        IDataReader IDataRecord.GetData(int index)
        {
            // The interface version returns the wrapper, so nested readers seen through
            // IDataRecord keep the depth rules.
            return this.GetData(index);
        }

        IDataReader ICommonDbDataReader.GetData(int index, IDataReader defaultValue)
        {
            // An interface caller's default must be this exact wrapper type; EnsureArgumentType
            // checks this under the parameter name "default".
            return this.GetData(
                index,
                Utility.EnsureArgumentType<DataReaderWrapper<T, TCommand>>(
                    defaultValue, "default"));
        }

        IDataReader ICommonDbDataReader.GetData(string name)
        {
            return this.GetData(name);
        }

        IDataReader ICommonDbDataReader.GetData(string name, IDataReader defaultValue)
        {
            return this.GetData(name,
                Utility.EnsureArgumentType<DataReaderWrapper<T, TCommand>>(
                    defaultValue, "default"));
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the <see cref="DataReaderWrapper{T,TCommand}"/>.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
            Justification = "OK, Use 'Close'.")]
        [SuppressMessage(
            "Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
            Justification = "OK, Call 'Close'.")]
        void IDisposable.Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Dispose all of the managed resource used by this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A finalizer call does nothing, because the command and reader are managed objects
            // that may already be gone.
            if (!disposing)
            {
                return;
            }
            try
            {
                // Cancel runs before the reader is closed, so the close does not have to wait for
                // any rows still pending.
                if (this.AutoCancel)
                {
                    this.command.Cancel();
                }
            }
            finally
            {
                // The reader is closed even if Cancel throws, and any exception from Cancel still
                // reaches the caller after the close.
                this.dataReader.Close();
            }
        }

        #endregion IDisposable Members
    } // End of `DataReaderWrapper<T, TCommand>' class
} // End of `EvvaVik.ZalriNia.Framework.Data' namespace
