namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Web;
    using Properties;

    /// <summary>
    /// 實做 ICommonDbUtility 的共用 DbUtility 。
    /// </summary>
    /// <typeparam name="TCommand">指定 ICommonDbCommand 實做的類型。</typeparam>
    public abstract class CommonDbUtility<TCommand> : ICommonDbUtility
        where TCommand : class, ICommonDbCommand
    {
        /// <summary>
        /// 名稱逸出的起始字元。
        /// </summary>
        private const char NameEscapeOpen = '"';
        /// <summary>
        /// 名稱逸出的結束字元。
        /// </summary>
        private const char NameEscapeClose = '"';
        /// <summary>
        /// 資料表名稱的成員分隔字元。
        /// </summary>
        private const char SchemaTableSeparator = '.';


        /// <summary>
        /// 初始化 CommonDbUtility 類別的新執行個體。
        /// </summary>
        protected CommonDbUtility()
        {
        }


        /// <summary>
        /// 取得 Like 搜尋字句中的多位代字元字樣。
        /// </summary>
        public virtual string LikeMultiSign
        {
            get { return "%"; }
        }

        /// <summary>
        /// 取得 Like 搜尋字句中的單位代字元字樣。
        /// </summary>
        public virtual string LikeSingleSign
        {
            get { return "_"; }
        }

        /// <summary>
        /// 取得是否支援使用單一陳述式執行多個操作。
        /// </summary>
        public virtual bool SupportsMultiStatement
        {
            get { return false; }
        }

        /// <summary>
        /// 取得是否支援 INSERT INTO DEFAULT VALUES 的陳述式。
        /// </summary>
        public virtual bool SupportsInsertDefaultValues
        {
            get { return false; }
        }


        /// <summary>
        /// 逸出 SQL 陳述式中的資料表名稱。
        /// </summary>
        /// <param name="tableName">指定資料表名稱。</param>
        /// <param name="schemaName">指定範圍名稱。</param>
        /// <returns>傳回已逸出的資料表名稱。</returns>
        public virtual string EscapeTableName(string tableName, string schemaName)
        {
            // A null schema leaves out the schema prefix. Example: ("t", "s") gives "s"."t", and
            // ("t", null) gives "t".
            StringBuilder escapeBuilder = new StringBuilder(128);

            if (schemaName != null)
            {
                escapeBuilder.Append(NameEscapeOpen);
                escapeBuilder.Append(schemaName);
                escapeBuilder.Append(NameEscapeClose);
                escapeBuilder.Append(SchemaTableSeparator);
            }
            // Quote characters inside the name are appended as they are, not doubled.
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
        public virtual string EscapeFieldName(string fieldName)
        {
            StringBuilder escapeBuilder = new StringBuilder(64);

            escapeBuilder.Append(NameEscapeOpen);
            escapeBuilder.Append(fieldName);
            escapeBuilder.Append(NameEscapeClose);

            return escapeBuilder.ToString();
        }

        /// <summary>
        /// 逸出 SQL 陳述式中的參數名稱。
        /// </summary>
        /// <param name="parameterName">指定參數名稱。</param>
        /// <returns>傳回已逸出的參數名稱。</returns>
        public virtual string EscapeParameterName(string parameterName)
        {
            // The "P_" prefix is added without checking for one already present. Example: "id"
            // becomes "P_id".
            return "P_" + parameterName;
        }

        /// <summary>
        /// 建立符合資料庫產品含意的參數標記名稱。
        /// </summary>
        /// <param name="parameterName">指定逸出的參數名稱。</param>
        /// <returns>傳回符合資料庫產品含意的參數標記名稱。</returns>
        public virtual string CreateParameterMarker(string parameterName)
        {
            // The marker is built on the name that EscapeParameterName returns. Example: "P_id"
            // becomes "@P_id".
            return "@" + parameterName;
        }

        /// <summary>
        /// 逸出資料值內含有的特殊字元。
        /// </summary>
        /// <param name="value">指定欲逸出的資料值。</param>
        /// <returns>傳回已經過逸出處理後的資料值。</returns>
        public abstract object EscapeLike(object value);

        /// <summary>
        /// 給定資料序列名稱與結構名稱後，傳回資料庫產品提供用來在 INSERT 陳述式中取得下個序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回在 INSERT 陳述式中取得目前或下個序號值的 SQL 陳述式。</returns>
        public abstract string GetNextSequenceValueForInsert(string sequenceName, string schemaName);

        /// <summary>
        /// 給定資料序列名稱與結構名稱後，傳回資料庫產品提供用來在 INSERT 陳述式後取得目前序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回在 INSERT 陳述式後取得目前序號值的 SQL 陳述式。</returns>
        public abstract string GetCurrentSequenceValueAfterInsert(string sequenceName, string schemaName);

        /// <summary>
        /// 給定資料序列名稱與結構名稱後，傳回重置資料庫產品序列之後目前序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回重置資料庫產品序列之後目前序號值的 SQL 陳述式。</returns>
        public abstract string GetResetSequenceValue(string sequenceName, string schemaName);

        /// <summary>
        /// 給定資料序列名稱與下個序號值與結構名稱後，傳回重置資料庫產品序列之後目前序號值的 SQL 陳述式。
        /// </summary>
        /// <param name="sequenceName">指定資料序列的名稱。</param>
        /// <param name="nextValue">指定資料序列下個序號值的名稱。</param>
        /// <param name="schemaName">指定資料序列擁有者的名稱。</param>
        /// <returns>傳回重置資料庫產品序列之後目前序號值的 SQL 陳述式。</returns>
        public abstract string GetResetSequenceValue(string sequenceName, object nextValue, string schemaName);

        /// <summary>
        /// 產生包含參數值的 SQL 陳述式，此 SQL 陳述式不含任何參數以便可直接透過 DBA Tools 進行執行或偵錯。
        /// </summary>
        /// <param name="command">指定 DbCommand 物件。</param>
        /// <returns>傳回產生包含參數值的 SQL 陳述式。</returns>
        public abstract string GetSqlStatement(TCommand command);

        /// <summary>
        /// 傳回指定參數識別碼與其相對應的參數字面值的常數字典集合。
        /// </summary>
        /// <param name="command">指定 DbCommand 物件。</param>
        /// <returns>指定參數識別碼與其相對應的參數字面值的常數字典集合。</returns>
        public abstract IDictionary<string, string> GetParameterLiterals(TCommand command);


        #region ICommonDbUtility 成員

        /// Explicit interface definitions.
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Exists same member.")]
        string ICommonDbUtility.GetSqlStatement(ICommonDbCommand command)
        {
            // The interface argument is narrowed to TCommand before the typed method runs.
            return this.GetSqlStatement(Utility.EnsureArgumentType<TCommand>(command, "command"));
        }
        IDictionary<string, string> ICommonDbUtility.GetParameterLiterals(ICommonDbCommand command)
        {
            // The command is narrowed the same way before the parameter literals are built.
            return this.GetParameterLiterals(Utility.EnsureArgumentType<TCommand>(command, "command"));
        }

        #endregion /ICommonDbUtility 成員
    }
}
