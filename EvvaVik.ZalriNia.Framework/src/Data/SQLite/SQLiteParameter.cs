namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    #region Using Directives

    using System;
    using System.Data;

    using global::System.Data.SQLite;

    using Common;

    #endregion

    /// <summary>
    /// Represents a parameter to a <see cref="SQLiteCommand"/> and optionally,
    /// its mapping to <see cref="DataSet"/> columns.
    /// This class cannot be inherited.
    /// </summary>

    public sealed class SQLiteParameter : CommonDbParameter<global::System.Data.SQLite.SQLiteParameter>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SQLiteParameter"/> class.
        /// </summary>

        public SQLiteParameter()
            : base(new global::System.Data.SQLite.SQLiteParameter())
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SQLiteParameter"/> class that uses the parameter value.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to map.</param>
        /// <param name="value">
        /// An <see cref="Object"/> that is the value of the
        /// parameter.
        /// </param>

        public SQLiteParameter(String parameterName, Object value)
            : this()
        {
            // The name goes through ParameterName so the leading-mark check and the '@' prefix are
            // applied, as with every other way of setting it.
            this.ParameterName = parameterName;
            // Value is set through the wrapper so null becomes DBNull.Value; the ParameterChanged
            // event raised here has no subscriber yet.
            this.Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SQLiteParameter"/> class that
        /// uses the parameter name, and the data type.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to map.</param>
        /// <param name="dbType">
        /// One of the <see cref="DbType"/> values.
        /// </param>

        public SQLiteParameter(String parameterName, DbType dbType)
            : this()
        {
            this.ParameterName = parameterName;
            this.DbType = dbType;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SQLiteParameter"/> class
        /// that uses the parameter name, the data type, and the column width.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to map.</param>
        /// <param name="dbType">
        /// One of the <see cref="DbType"/> values.
        /// </param>
        /// <param name="size">
        /// The length of the parameter.
        /// </param>

        public SQLiteParameter(String parameterName, DbType dbType, Int32 size)
            : this()
        {
            this.ParameterName = parameterName;
            this.DbType = dbType;
            this.Size = size;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SQLiteParameter"/> class that uses the parameter name,
        /// the <see cref="DbType"/>, the parameter size, and the source column name.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to map.</param>
        /// <param name="dbType">
        /// One of the <see cref="DbType"/> values.
        /// </param>
        /// <param name="size">
        /// The length of the parameter.
        /// </param>
        /// <param name="sourceColumn">
        /// The name of the source column.
        /// </param>

        public SQLiteParameter(String parameterName, DbType dbType, Int32 size, String sourceColumn)
            : this()
        {
            this.ParameterName = parameterName;
            this.DbType = dbType;
            this.Size = size;
            this.SourceColumn = sourceColumn;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteParameter"/> class
        /// that uses the parameter name, the column length, the sourcecolumn, the <see cref="DbType"/>,
        /// the source row, direction, the number of decimal places, the maximum size, the parameter value,
        /// a value indicating whether the source column is nullable, and a <see cref="DataRowVersion"/>.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to map.</param>
        /// <param name="dbType">
        /// One of the <see cref="DbType"/> values.
        /// </param>
        /// <param name="size">
        /// The maximum number of characters for the parameter.
        /// </param>
        /// <param name="direction">
        /// One of the <see cref="ParameterDirection"/> values.
        /// </param>
        /// <param name="isNullable">
        /// A Boolean where true indicates that the value is nullable.
        /// </param>
        /// <param name="precision">
        /// The total number of characters.
        /// </param>
        /// <param name="scale">
        /// The number of decimal places.
        /// </param>
        /// <param name="sourceColumn">
        /// The name of the source column.
        /// </param>
        /// <param name="sourceVersion">
        /// One of the <see cref="DataRowVersion"/> values.
        /// </param>
        /// <param name="value">
        /// An <see cref="Object"/> that is the value of the <see cref="SQLiteParameter"/>.
        /// </param>

        public SQLiteParameter(String parameterName, DbType dbType, Int32 size, ParameterDirection direction, Boolean isNullable, Byte precision, Byte scale, String sourceColumn, DataRowVersion sourceVersion, Object value)
            : this()
        {
            this.ParameterName = parameterName;
            this.DbType = dbType;
            this.Size = size;
            this.Direction = direction;
            // IsNullable goes through the DbParameter cast in the base class, which always
            // succeeds for the SQLite parameter type.
            this.IsNullable = isNullable;
            this.Precision = precision;
            this.Scale = scale;
            this.SourceColumn = sourceColumn;
            this.SourceVersion = sourceVersion;
            // Value is set last, after the type, size and other settings, and is normalized so
            // null becomes DBNull.Value.
            this.Value = value;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Converts <paramref name="value"/> common name to native name.
        /// </summary>
        /// <param name="value">Parameter name.</param>

        protected override String CommonNameToNativeName(String value)
        {
            // SQLite accepts several name prefixes; this wrapper always uses '@', so "id" is
            // stored natively as "@id".
            return CommonNameToNativeNameImpl(value);
        }

        /// <summary>
        /// Converts <paramref name="value"/> native name to common name.
        /// </summary>
        /// <param name="value">Parameter name.</param>

        protected override String NativeNameToCommonName(String value)
        {
            return NativeNameToCommonNameImpl(value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Converts <paramref name="value"/> common name to native name.
        /// </summary>
        /// <param name="value">Parameter name.</param>

        private static String CommonNameToNativeNameImpl(String value)
        {
            if (value == null)
            {
                return null;
            }

            // An empty name becomes "@", which the reverse conversion turns back into "".
            return "@" + value;
        }

        /// <summary>
        /// Converts <paramref name="value"/> native name to common name.
        /// </summary>
        /// <param name="value">Parameter name.</param>

        private static String NativeNameToCommonNameImpl(String value)
        {
            if (value == null)
            {
                return null;
            }

            // Exactly one leading character is dropped, assuming the native name came from
            // CommonNameToNativeNameImpl; "@id" becomes "id". A native name set directly with no
            // prefix loses its first real character, and an empty native name makes Substring
            // throw.
            return value.Substring(1);
        }

        #endregion  
    }
}
