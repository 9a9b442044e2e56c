namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using Common;
    using Properties;
    using Text;

    /// <summary>
    /// SQLite工具。
    /// </summary>
    public sealed class SQLiteUtility : CommonDbUtility<SQLiteCommand>
    {
        /// <summary>
        /// 名稱逸出的開頭字元。
        /// </summary>
        private const char NameEscapeOpen = '"';

        /// <summary>
        /// 名稱逸出的結尾字元。
        /// </summary>
        private const char NameEscapeClose = '"';

        /// <summary>
        /// 資料表名稱的成員分隔字元。
        /// </summary>
        private const char SchemaTableSeparator = '.';

        /// <summary>
        /// 參數表達是。
        /// </summary>
        private static readonly Regex ParameterRegex = new Regex(@"(?<prefix>^|\W)@(?<name>[\w]+)"
            , RegexOptions.Compiled);

        /// <summary>
        /// 已填入的序號的下個值SQL。
        /// </summary>
        private const string NextSequenceValueForInsert = null;

        /// <summary>
        /// 已填入的序號的目前值SQL。
        /// </summary>
        private const string CurrentSequenceValueAfterInsert = "SELECT last_insert_rowid();";

        /// <summary>
        /// 保存 AUTOINCREMENT 序號的系統資料表名稱。
        /// </summary>
        private const string SequenceTableName = "sqlite_sequence";


        /// <summary>
        /// 初始化 SQLiteUtility 類別的新執行個體。
        /// </summary>
        public SQLiteUtility()
        {
        }


        /// <summary>
        /// 取得是否允許單一陳述式執行多個操作。
        /// </summary>
        public override bool SupportsMultiStatement
        {
            // SQLite can run several statements in one command, unlike the base default of false.
            get { return true; }
        }


        /// <summary>
        /// 逸出資料庫資料值內含有的特殊字元。
        /// </summary>
        /// <param name="value">指定欲逸出的資料值。</param>
        /// <returns>傳回已經過逸出處理後的資料值。</returns>
        public override object EscapeLike(object value)
        {
            // A null value stays null; an empty string is returned as the original object rather
            // than its string form.
            if (value == null)
                return null;

            string str = value.ToString();

            if (str.Length == 0)
                return value;

            // SQLite's LIKE knows no brackets, so the wild cards are escaped with a backslash and
            // the statement must say ESCAPE '\'. "\" must be replaced first; otherwise the
            // backslashes added for % and _ would be escaped again. Example: "a_%" becomes "a\_\%".
            return str.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        /// <summary>
        /// 逸出 SQL 陳述式中的資料表名稱。
        /// </summary>
        /// <param name="tableName">指定資料表名稱。</param>
        /// <param name="schemaName">指定結構描述名稱。</param>
        /// <returns>傳回已逸出的資料表名稱。</returns>
        public override string EscapeTableName(string tableName, string schemaName)
        {
            StringBuilder escapeBuilder = new StringBuilder(128);

            if (schemaName != null)
            {
                escapeBuilder.Append(NameEscapeOpen);
                escapeBuilder.Append(schemaName);
                escapeBuilder.Append(NameEscapeClose);
                escapeBuilder.Append(SchemaTableSeparator);
            }
            escapeBuilder.Append(NameEscapeOpen);
            escapeBuilder.Append(tableName);
            escapeBuilder.Append(NameEscapeClose);

            return escapeBuilder.ToString();
        }

        /// <summary>
        /// 逸出 SQL 陳述式中的欄位名稱。
        /// </summary>
        /// <param name="fieldName">指定欄位名稱。</param>
        /// <returns>傳回已逸出的欄位名稱。</returns>
        public override string EscapeFieldName(string fieldName)
        {
            StringBuilder escapeBuilder = new StringBuilder(64);

            escapeBuilder.Append(NameEscapeOpen);
            escapeBuilder.Append(fieldName);
            escapeBuilder.Append(NameEscapeClose);

            return escapeBuilder.ToString();
        }


        /// <summary>
        /// 給定資料序列名稱與結構名稱後，傳回 SQLite 提供用來在 INSERT 陳述式中取得下個序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回在 INSERT 陳述式中取得目前或下個序號值的 SQL 陳述式。</returns>
        public override string GetNextSequenceValueForInsert(string sequenceName, string schemaName)
        {
            // SQLite needs no SQL inside the INSERT to get the next value, so this is null.
            return NextSequenceValueForInsert;
        }

        /// <summary>
        /// 給定資料序列名稱與結構名稱後，傳回 SQLite 提供用來在 INSERT 陳述式後取得目前序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回在 INSERT 陳述式後取得目前序號值的 SQL 陳述式。</returns>
        public override string GetCurrentSequenceValueAfterInsert(string sequenceName, string schemaName)
        {
            // This returns the rowid of the last insert on the same connection, so it must run on
            // the connection that did the INSERT.
            return CurrentSequenceValueAfterInsert;
        }

        /// <summary>
        /// 給定資料序列名稱與結構名稱後，傳回重置 SQLite 序列之後目前序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回重置 SQLite 序列之後目前序號值的 SQL 陳述式。</returns>
        public override string GetResetSequenceValue(string sequenceName, string schemaName)
        {
            // An AUTOINCREMENT table keeps its last value in sqlite_sequence under the table name;
            // without that row the next value is one more than the largest key left in the table.
            return "DELETE FROM " + EscapeTableName(SequenceTableName, schemaName)
                + " WHERE name = " + ConvertToSqlStringLiteral(sequenceName) + ";";
        }

        /// <summary>
        /// 給定資料序列名稱與下個序號值與結構名稱後，傳回重置 SQLite 序列之後目前序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="nextValue">指定資料序列下個序號值的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回重置 SQLite 序列之後目前序號值的 SQL 陳述式。</returns>
        public override string GetResetSequenceValue(string sequenceName, object nextValue, string schemaName)
        {
            // Values of 1 or less fall back to the plain reset, as for SQL Server.
            long value = Convert.ToInt64(nextValue, CultureInfo.InvariantCulture);
            if (value <= 1)
            {
                return GetResetSequenceValue(sequenceName, schemaName);
            }

            // SQLite takes the larger of the stored value and the largest key in the table, so the
            // next row gets nextValue unless the table already holds a larger key.
            return GetResetSequenceValue(sequenceName, schemaName)
                + " INSERT INTO " + EscapeTableName(SequenceTableName, schemaName)
                + " (name, seq) VALUES (" + ConvertToSqlStringLiteral(sequenceName) + ", "
                + (value - 1).ToString(CultureInfo.InvariantCulture) + ");";
        }


        /// <summary>
        /// 產生包含參數值的 SQL 陳述式，此 SQL 陳述式不含任何參數以便可直接透過管理組態進行執行或偵錯。
        /// </summary>
        /// <param name="command">指定 SQLiteCommand 物件。</param>
        /// <returns>傳回產生包含參數值的 SQL 陳述式。</returns>
        public override string GetSqlStatement(SQLiteCommand command)
        {
            return GetSqlStatementImpl(command);
        }

        /// <summary>
        /// 傳回指定參數識別碼與其相對應的參數字面值的常數字典集合。
        /// </summary>
        /// <param name="command">指定 SQLiteCommand 物件。</param>
        /// <returns>指定參數識別碼與其相對應的參數字面值的常數字典集合。</returns>
        public override IDictionary<string, string> GetParameterLiterals(SQLiteCommand command)
        {
            return new CommandParameterLiteralDictionary(GetParameterLiteralsImpl(command));
        }


        /// <summary>
        /// 產生包含參數值的 SQL 陳述式實做。
        /// </summary>
        /// <param name="command">指定 SQLiteCommand 物件。</param>
        /// <returns>傳回產生包含參數值的 SQL 陳述式。</returns>
        internal static string GetSqlStatementImpl(SQLiteCommand command)
        {
            // Parameter names that match no marker are ignored, and markers that have no parameter
            // are left as written.
            IDictionary<string, string> parameterLiterals = GetParameterLiteralsImpl(command);
            string result = command.CommandText;

            return ParameterRegex.Replace(result,
                delegate(Match match)
                {
                    string prefix = match.Groups["prefix"].Value;
                    string name = match.Groups["name"].Value;
                    string value;

                    // An unknown name returns the whole match, so "@x" stays in the text when no
                    // parameter x exists.
                    if (!parameterLiterals.TryGetValue(name, out value))
                        return match.Value;

                    // The "@" is dropped and the prefix is kept. Example: "=@id" with id = 5 gives
                    // "=5".
                    return prefix + value;
                });
        }

        /// <summary>
        /// 傳回指定參數識別碼與其相對應的參數字面值的常數字典集合實做。
        /// </summary>
        /// <param name="command">指定 SQLiteCommand 物件。</param>
        /// <returns>指定參數識別碼與其相對應的參數字面值的常數字典集合。</returns>
        internal static IDictionary<string, string> GetParameterLiteralsImpl(SQLiteCommand command)
        {
            // Name lookups ignore case, so two parameters whose names differ only by case make Add
            // throw ArgumentException.
            IDictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (SQLiteParameter parameter in command.Parameters)
            {
                // DBNull becomes the NULL keyword. A plain null Value also becomes the NULL
                // keyword.
                parameters.Add(parameter.ParameterName,
                    parameter.Value == null || parameter.Value == DBNull.Value ? "NULL" : ConvertToSqlString(parameter));
            }

            return parameters;
        }


        /// <summary>
        /// 將字串轉換成 SQL 字串字面值。
        /// </summary>
        /// <param name="value">字串。</param>
        /// <returns>以單引號括住的字面值。</returns>
        private static string ConvertToSqlStringLiteral(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 將參數轉換成 SQL 字串。
        /// </summary>
        /// <param name="parameter">參數。</param>
        /// <returns>轉換後的 SQL 字串。</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "OK, complex parser.")]
        private static String ConvertToSqlString(SQLiteParameter parameter)
        {
            switch (parameter.DbType)
            {
                case DbType.AnsiString:
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    // Single quotes are doubled so the literal stays one SQL string. Example:
                    // O'Neil becomes 'O''Neil'.
                    return "'" + parameter.Value.ToString().Replace("'", "''") + "'";
                case DbType.Boolean:
                    // A value that is not a bool is written as its own ToString text. A real bool
                    // becomes 1 or 0.
                    if (!(parameter.Value is bool))
                        return parameter.Value.ToString();
                    return ((bool)parameter.Value) ? "1" : "0";
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    // Dates use ToString under the current culture, so the text of the literal
                    // depends on the culture of the thread.
                    return "'" + parameter.Value.ToString().Replace("'", "''") + "'";
                case DbType.Binary:
                    // A value that is not a byte array, or whose conversion gives null, is written
                    // as x'?'.
                    return "x'" + (TextUtility.ConvertToHexString(parameter.Value as byte[]) ?? "?") + "'";
                case DbType.Object:
                    // An object value is shown as "?" and is not inlined.
                    return "?";
                default:
                    // Enums are written as their number, since ToString("D") gives the underlying
                    // value.
                    if (parameter.Value.GetType().IsEnum)
                        return ((Enum)parameter.Value).ToString("D");
                    else
                        return Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
            }
        }
    }
}
