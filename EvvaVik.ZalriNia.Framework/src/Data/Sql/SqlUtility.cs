using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using EvvaVik.ZalriNia.Framework.Data.Common;
using EvvaVik.ZalriNia.Framework.Text;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>
    /// SQL Server 的一些工具方法
    /// </summary>
    public sealed class SqlUtility : CommonDbUtility<SqlCommand>
    {
        #region Private Constants

        private const char NameEscapeOpen = '[';
        private const char NameEscapeClose = ']';
        private const char SchemaTableSeparator = '.';
        /// <summary>
        /// Null tells callers that no sequence expression goes into VALUES; identity columns fill
        /// the key themselves.
        /// </summary>
        private const string NextSequenceValueForInsert = null; // Identity columns generate key automatically doesn't need RETURNING ID INTO name
        /// <summary>
        /// SCOPE_IDENTITY is limited to the current scope, so identities produced by triggers on
        /// the same insert are not returned.
        /// </summary>
        private const string CurrentSequenceValueAfterInsert = "SELECT SCOPE_IDENTITY();";

        #endregion

        #region Constructors

        /// <summary>
        /// 【Initialized】构造器
        /// </summary>
        public SqlUtility()
        {
        }

        #endregion

        #region Overridable Properties

        /// <summary>
        /// True to indicates that SqlCommandBuilder.SupportsMultiStatement property returns true; otherwise, false.
        /// </summary>
        public override bool SupportsMultiStatement
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the Provider supports default values for insert statements.
        /// </summary>
        public override bool SupportsInsertDefaultValues
        {
            get { return true; }
        }

        #endregion

        #region Overridable Methods

        /// <summary>
        /// Escape a value that will be used in a LIKE predicate.
        /// </summary>
        public override object EscapeLike(object value)
        {
            if (value == null)
            {
                return null;
            }

            var text = value.ToString();
            if (text.Length == 0)
            {
                // An empty string is returned as the original object, not as its string form.
                return value;
            }

            // "[" must be escaped before "%" and "_", otherwise the brackets those replacements
            // add would be escaped again. Example: "50%_[a" becomes "50[%][_][[]a".
            return text
                .Replace("[", "[[]") // Must be the first pattern to replace.
                .Replace("%", "[%]")
                .Replace("_", "[_]");
        }

        /// <summary>
        /// Escape a table name that includes schema-name
        /// </summary>
        public override string EscapeTableName(string tableName, string schemaName)
        {
            var builder = new StringBuilder(128);

            // A null schema leaves the name unqualified so SQL Server resolves it with the default
            // schema; an empty schema still yields "[]." .
            if (schemaName != null)
            {
                builder.Append(NameEscapeOpen);
                // Inside brackets a closing bracket is doubled. Example: schema "a]b", table "t"
                // gives "[a]]b].[t]".
                builder.Append(schemaName.Replace("]", "]]"));
                builder.Append(NameEscapeClose);
                builder.Append(SchemaTableSeparator);
            }

            builder.Append(NameEscapeOpen);
            // A null table name yields "[]".
            builder.Append(tableName != null ? tableName.Replace("]", "]]") : null);
            builder.Append(NameEscapeClose);

            return builder.ToString();
        }

        /// <summary>
        /// Escape a field name.
        /// </summary>
        public override string EscapeFieldName(string fieldName)
        {
            var builder = new StringBuilder(64);

            builder.Append(NameEscapeOpen);
            builder.Append(fieldName != null ? fieldName.Replace("]", "]]") : null);
            builder.Append(NameEscapeClose);

            return builder.ToString();
        }

        /// <summary>
        /// Gets the sql statement to get next sequence value within an insert statement for the specified sequence in the specified schema.
        /// Usually the return value will need to be placed after VALUES in the insert statement.
        /// </summary>
        /// <param name="sequenceName"></param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        public override string GetNextSequenceValueForInsert(string sequenceName, string schemaName)
        {
            return NextSequenceValueForInsert;
        }

        /// <summary>
        /// 为当前范围和事务提供实际的标识值
        /// </summary>
        /// <param name="sequenceName"></param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        public override string GetCurrentSequenceValueAfterInsert(string sequenceName, string schemaName)
        {
            return CurrentSequenceValueAfterInsert;
        }

        /// <summary>
        /// Gets the sql statement to reset the specified sequence back to it's initial value,
        /// For all sequence-based key generators except identity columns
        /// </summary>
        /// <param name="sequenceName"></param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        public override string GetResetSequenceValue(string sequenceName, string schemaName)
        {
            var objectName = EscapeTableName(sequenceName, schemaName);

            // {0} is the bracketed name for DBCC; {1} repeats it with quotes doubled so it fits
            // inside the OBJECT_ID string literal.
            return string.Format(CultureInfo.InvariantCulture, @"
IF EXISTS(SELECT name FROM sys.columns WHERE object_id = OBJECT_ID('{1}') AND is_identity = 1)
BEGIN
    IF (SELECT last_value FROM sys.identity_columns WHERE object_id = OBJECT_ID('{1}')) IS NULL
        DBCC CHECKIDENT ({0}, RESEED, 1);
    ELSE
        DBCC CHECKIDENT ({0}, RESEED, 0);
    DBCC CHECKIDENT ({0}, RESEED);
END
", objectName, objectName.Replace("'", "''"));
        }

        /// <summary>
        /// 返回用于将给定序列重置为指定下一个值的语句
        /// 对于标识列之外的所有基于序列的键生成器。
        /// </summary>
        /// <param name="sequenceName"></param>
        /// <param name="nextValue">序列的下一个值</param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        public override string GetResetSequenceValue(string sequenceName, object nextValue, string schemaName)
        {
            // Convert.ToInt64 throws on null-free values that are not numeric; values of 1 or less
            // fall back to the plain reset.
            var value = Convert.ToInt64(nextValue);
            if (value <= 1)
            {
                return GetResetSequenceValue(sequenceName, schemaName);
            }

            var objectName = EscapeTableName(sequenceName, schemaName);

            // Same pattern as the plain reset, shifted: for nextValue 100 an unused table is
            // reseeded to 100 and a used one to 99, so the next row gets 100.
            return string.Format(CultureInfo.InvariantCulture, @"
IF EXISTS(SELECT name FROM sys.columns WHERE object_id = OBJECT_ID('{3}') AND is_identity = 1)
BEGIN
    IF (SELECT last_value FROM sys.identity_columns WHERE object_id = OBJECT_ID('{3}')) IS NULL
        DBCC CHECKIDENT ({0}, RESEED, {1});
    ELSE
        DBCC CHECKIDENT ({0}, RESEED, {2});
    DBCC CHECKIDENT ({0}, RESEED);
END
", objectName, value, value - 1, objectName.Replace("'", "''"));
        }

        public override string GetSqlStatement(SqlCommand command)
        {
            return GetSqlStatementImpl(command);
        }

        public override IDictionary<string, string> GetParameterLiterals(SqlCommand command)
        {
            return new CommandParameterLiteralDictionary(GetParameterLiteralsImpl(command));
        } 

        #endregion

        #region Implements

        internal static string GetSqlStatementImpl(SqlCommand command)
        {
            var paramCount = command.Parameters.Count;
            // With no parameters the command text is returned unchanged, without any DECLARE
            // prefix.
            if (paramCount == 0)
            {
                return command.CommandText;
            }

            // Capacity reserves about 200 characters per DECLARE line as a guess; the builder
            // grows if it is exceeded.
            var builder = new StringBuilder(command.CommandText.Length + paramCount * 200);

            foreach (SqlParameter parameter in command.Parameters)
            {
                // The "@" is written here because the common parameter name carries no prefix.
                builder.Append("DECLARE @");
                builder.Append(parameter.ParameterName);
                builder.Append(" AS ");

                var sqlDbType = parameter.SqlDbType;
                var value = parameter.Value;

                AppendSqlType(sqlDbType, value, parameter, builder);
                builder.Append(" = ");

                // Both null and DBNull are written as SQL NULL, but the type is still declared
                // from the parameter.
                if (value == null || value == DBNull.Value)
                {
                    builder.Append("NULL");
                }
                else
                {
                    AppendSqlValue(sqlDbType, value, builder);
                }

                builder.Append("; ");
            }

            // Declarations come first so the command text can refer to the variables. Example:
            // "DECLARE @Id AS INT = 5; SELECT ...".
            builder.Append(command.CommandText);

            return builder.ToString();
        }

        internal static IDictionary<string, string> GetParameterLiteralsImpl(SqlCommand command)
        {
            // Keys are matched case-insensitively, as SQL Server variable names usually are.
            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var builder = new StringBuilder();

            foreach (SqlParameter parameter in command.Parameters)
            {
                builder.Clear();

                var value = parameter.Value;
                if (value == null || value == DBNull.Value)
                {
                    builder.Append("NULL");
                }
                else
                {
                    AppendSqlValue(parameter.SqlDbType, value, builder);
                }

                // A later parameter with the same name overwrites the earlier literal instead of
                // throwing.
                dictionary["@" + parameter.ParameterName] = builder.ToString();
            }

            return dictionary;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "OK, complex parser.")]
        static void AppendSqlType(SqlDbType sqlDbType, object value, SqlParameter parameter, StringBuilder builder)
        {
            switch (sqlDbType)
            {
                case SqlDbType.BigInt:
                    //Signed bigint (mapped to Int64 in the .NET Framework). Range from –9,223,372,036,854,775,808 through 9,223,372,036,854,775,807 (8 Bytes)
                    builder.Append("BIGINT");
                    break;
                case SqlDbType.Binary:
                    //Fixed-length binary data with a maximum length of 8,000 bytes.
                    builder.Append("BINARY(");
                    AppendValueSize(parameter, value, 8000, builder);
                    builder.Append(')');
                    break;
                case SqlDbType.Bit:
                    //Integral data type that can take a value of 1, 0, or null (1 Byte)
                    builder.Append("BIT");
                    break;
                case SqlDbType.Char:
                    //Fixed-length character data with a maximum length of 8,000 characters.
                    builder.Append("CHAR(");
                    AppendValueSize(parameter, value, 8000, builder);
                    builder.Append(')');
                    break;
                case SqlDbType.DateTime:
                    //Date and time data from January 1, 1753, to December 31, 9999, with an accuracy of 3.33 milliseconds (8 Bytes)
                    //Converts to and from DateTime .NET Framework type
                    builder.Append("DATETIME");
                    break;
                case SqlDbType.Decimal:
                    //Fixed precision and scale numeric data from -10^38 +1 through 10^38 –1. (5 .. 17 Bytes)
                    //Converts to and from Decimal .NET Framework type
                    builder.Append("DECIMAL");

                    // define size of decimal parameters
                    var precision = parameter.Precision; // SqlDbType.Decimal.Precision
                    // Precision 0 means unset, so DECIMAL is written without a size and takes the
                    // server default.
                    if (precision != 0)
                    {
                        builder.Append('(');
                        builder.Append(precision);

                        var scale = parameter.Scale; // SqlDbType.Decimal.Scale
                        // Scale is only written with a nonzero precision; DECIMAL(10) implies
                        // scale 0.
                        if (scale > 0)
                        {
                            builder.Append(", ");
                            builder.Append(scale);
                        }

                        builder.Append(')');
                    }

                    break;
                case SqlDbType.Float:
                    //Floating precision number data from -1.79E +308 through 1.79E +308 (4 or 8 Bytes)
                    builder.Append("FLOAT");
                    break;
                case SqlDbType.Image:
                    //Variable-length binary data with a maximum length of 2^31 –1 (or 2,147,483,647) bytes
                    builder.Append("IMAGE");
                    break;
                case SqlDbType.Int:
                    //Signed int (mapped to Int32 in the .NET Framework). Range –2,147,483,648 through 2,147,483,647 (4 Bytes)
                    builder.Append("INT");
                    break;
                case SqlDbType.Money:
                    //Monetary data values from -2^63 (-922,337,203,685,477.5808) through 2^63 – 1 (+922,337,203,685,477.5807), with accuracy to a ten-thousandth of a monetary unit. (8 bytes)
                    builder.Append("MONEY");
                    break;
                case SqlDbType.NChar:
                    //Fixed-length Unicode data with a maximum length of 4,000 characters.
                    builder.Append("NCHAR(");
                    AppendValueSize(parameter, value, 4000, builder);
                    builder.Append(')');
                    break;
                case SqlDbType.NText:
                    //Variable-length Unicode data with a maximum length of 2^30 – 1 (1,073,741,823) characters.
                    builder.Append("NTEXT");
                    break;
                case SqlDbType.NVarChar:
                    //Variable-length Unicode data with a maximum length of 4,000 characters.
                    builder.Append("NVARCHAR(");
                    AppendValueSize(parameter, value, 4000, builder);
                    builder.Append(')');
                    break;
                case SqlDbType.Real:
                    // Floating precision number data from -3.40E +38 through 3.40E + 38
                    builder.Append("REAL");
                    break;
                case SqlDbType.UniqueIdentifier:
                    //16-byte GUID 
                    builder.Append("UNIQUEIDENTIFIER");
                    break;
                case SqlDbType.SmallDateTime:
                    //Date and time data from January 1, 1900, through June 6, 2079, with accuracy to the minute. (4 Bytes)
                    builder.Append("SMALLDATETIME");
                    break;
                case SqlDbType.SmallInt:
                    //Signed smallint (mapped to Int16 in the .NET Framework). Range –32,768 through 32,767 (2 Bytes)
                    builder.Append("SMALLINT");
                    break;
                case SqlDbType.SmallMoney:
                    //Monetary data values from -214,748.3648 through +214,748.3647, with accuracy to a ten-thousandth of a monetary unit. (4 bytes)
                    builder.Append("SMALLMONEY");
                    break;
                case SqlDbType.Text:
                    //Variable-length character data with a maximum length of 2^31 -1 (or 2,147,483,647) characters.
                    builder.Append("TEXT");
                    break;
                case SqlDbType.Timestamp:
                    builder.Append("TIMESTAMP");
                    break;
                case SqlDbType.TinyInt:
                    //Unsigned tinyint (mapped to Byte in the .NET Framework). Range 0 through 255 (1 Byte)
                    builder.Append("TINYINT");
                    break;
                case SqlDbType.VarBinary:
                    //Variable-length binary data with a maximum length of 8,000 bytes.
                    builder.Append("VARBINARY(");
                    AppendValueSize(parameter, value, 8000, builder);
                    builder.Append(')');
                    break;
                case SqlDbType.VarChar:
                    //Variable-length character data with a maximum length of 8,000 characters.
                    builder.Append("VARCHAR(");
                    AppendValueSize(parameter, value, 8000, builder);
                    builder.Append(')');
                    break;
                case SqlDbType.Xml:
                    builder.Append("XML");
                    break;
                case SqlDbType.Date:
                    builder.Append("DATE");
                    break;
                case SqlDbType.Time:
                    builder.Append("TIME");
                    break;
                case SqlDbType.DateTime2:
                    // DATETIME2 and DATETIMEOFFSET are declared at full precision 7 to match the
                    // seven fractional digits written by AppendSqlValue.
                    builder.Append("DATETIME2(7)");
                    break;
                case SqlDbType.DateTimeOffset:
                    builder.Append("DATETIMEOFFSET(7)");
                    break;
                default:
                    // Unhandled types are written as "?", so the rendered script is for reading
                    // and will not parse.
                    builder.Append('?');
                    break;
            }
        }

        static void AppendValueSize(SqlParameter parameter, object value, int maxLength, StringBuilder builder)
        {
            // Size
            var size = parameter.Size;
            // An explicit Size wins; otherwise the length is taken from the value itself.
            if (size > 0)
            {
                builder.Append(size);
            }
            else if (value == null || value == DBNull.Value)
            {
                // A null value gets length 1, since a declared length of 0 is not valid.
                builder.Append(1);
            }
            else
            {
                string text;

                var valueString = value as string;
                if (valueString != null)
                {
                    size = valueString.Length;
                }
                else
                {
                    var valueChars = value as char[];
                    if (valueChars != null)
                    {
                        size = valueChars.Length;
                    }
                    else
                    {
                        var valueBytes = value as byte[];
                        if (valueBytes != null)
                        {
                            size = valueBytes.Length;
                        }
                        else
                        {
                            text = value.ToString();
                            size = text.Length;
                        }
                    }
                }

                // Lengths above the type limit are written as MAX. Example: a 5000-character
                // NVARCHAR value gives NVARCHAR(MAX).
                if (size > maxLength)
                {
                    builder.Append("MAX");
                }
                else
                {
                    builder.Append(size);
                }
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "OK, complex parser.")]
        static void AppendSqlValue(SqlDbType sqlDbType, object value, StringBuilder builder)
        {
            switch (sqlDbType)
            {
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                case SqlDbType.Xml:
                    // Text with Quote-Pairs
                    builder.Append('\'');
                    var valueString = value as string;
                    if (valueString == null)
                    {
                        var valueChars = value as char[];
                        valueString = valueChars != null ? new string(valueChars) : value.ToString();
                    }
                    // Single quotes are doubled so the value stays one string literal.
                    builder.Append(valueString.Replace("'", "''"));
                    builder.Append('\'');
                    break;
                case SqlDbType.Bit:
                    // Boolean as 1|0
                    builder.Append(value is bool ? ((bool)value ? "1" : "0") : value.ToString());
                    break;
                case SqlDbType.DateTime:
                    // Convert DateTime to readable local date-time
                    builder.Append('\'');
                    // InvariantCulture keeps the date separators and digits fixed regardless of
                    // thread culture.
                    builder.Append(ConvertFromDateTime(value, "yyyy-MM-dd HH:mm:ss.fff"));
                    builder.Append('\'');
                    break;
                case SqlDbType.SmallDateTime:
                    // Convert DateTime to readable local date-time
                    builder.Append('\'');
                    builder.Append(ConvertFromDateTime(value, "yyyy-MM-dd HH:mm:ss"));
                    builder.Append('\'');
                    break;
                case SqlDbType.Date:
                    builder.Append('\'');
                    builder.Append(ConvertFromDateTime(value, "yyyy-MM-dd"));
                    builder.Append('\'');
                    break;
                case SqlDbType.Time:
                    builder.Append('\'');
                    builder.Append(ConvertFromDateTime(value, "HH:mm:ss.fffffff"));
                    builder.Append('\'');
                    break;
                case SqlDbType.DateTime2:
                    builder.Append('\'');
                    builder.Append(ConvertFromDateTime(value, "yyyy-MM-dd HH:mm:ss.fffffff"));
                    builder.Append('\'');
                    break;
                case SqlDbType.DateTimeOffset:
                    builder.Append('\'');
                    builder.Append(ConvertFromDateTimeOffset(value, "yyyy-MM-dd HH:mm:ss.fffffff zzz"));
                    builder.Append('\'');
                    break;
                case SqlDbType.UniqueIdentifier:
                    builder.Append('\'');
                    builder.Append(value is Guid ? ((Guid)value).ToString("D", CultureInfo.InvariantCulture) : value.ToString().Replace("'", "''"));
                    builder.Append('\'');
                    break;
                case SqlDbType.Binary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp:
                case SqlDbType.VarBinary:
                    // Convert to Hex string
                    var valueBytes = value as byte[];
                    if (valueBytes != null)
                    {
                        // Style 1 makes CONVERT read the text as "0x" followed by hex digits.
                        builder.Append("CONVERT(VARBINARY(MAX),'0x");
                        TextUtility.ConvertToHexString(valueBytes, 0, valueBytes.Length, builder);
                        builder.Append("', 1)");
                    }
                    else
                    {
                        builder.Append('?');
                    }
                    break;
                case SqlDbType.Variant:
                case SqlDbType.Udt:
                case SqlDbType.Structured:
                    builder.Append('?');
                    break;
                default:
                    // Enums are written as their numeric value, not their name.
                    builder.Append(value.GetType().IsEnum ? ((Enum)value).ToString("D") : Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        private static string ConvertFromDateTimeOffset(object value, string format)
        {
            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).ToString(format, CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(format, CultureInfo.InvariantCulture);
            }
            // Unrecognised values are written with quotes doubled because the caller wraps them in
            // single quotes.
            return value.ToString().Replace("'", "''");
        }

        private static string ConvertFromDateTime(object value, string format)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(format, CultureInfo.InvariantCulture);
            }

            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).ToString(format, CultureInfo.InvariantCulture);
            }

            return value.ToString().Replace("'", "''");
        }

        #endregion
    }
}
