/*
 * Carries, along with a message and an optional inner exception, the identity of the SQL statement
 * that failed and a dictionary of its parameter names and values as strings. Both extras are set
 * only by the constructors and are exposed through read-only properties. They are written to and
 * restored from SerializationInfo under two fixed key names, so GetObjectData and the
 * serialization constructor must stay in step.
 */
namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using Properties;

    /// <summary>
    /// SQL 陳述式執行異常。
    /// </summary>
    [Serializable]
    public class SqlStatementCommandException : DbException
    {
        /// <summary>
        /// SQL 陳述式識別碼序號化名稱。
        /// </summary>
        private const string SqlStatementIdentitySerializationName = "SqlStatementCommandException_SqlStatementIdentity";

        /// <summary>
        /// 參數序號化名稱。
        /// </summary>
        private const string ParametersSerializationName = "SqlStatementCommandException_Parameters";

        /// <summary>
        /// 獲取或設定 SQL 陳述式識別碼。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SqlStatementIdentity sqlStatementIdentity;

        /// <summary>
        /// 獲取或設定 參數。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<string, string> parameters;


        /// <summary>
        /// 初始化 SqlStatementCommandException 類別的新執行個體。
        /// </summary>
        public SqlStatementCommandException()
            : base(Resources.SqlStatementCommand_Default)
        {
        }

        /// <summary>
        /// 初始化 SqlStatementCommandException 類別的新執行個體。
        /// </summary>
        /// <param name="message">Exception 類別的新執行個體訊息。</param>
        /// <param name="sqlStatementIdentity">SQL 陳述式識別碼。</param>
        /// <param name="parameters">參數。</param>
        public SqlStatementCommandException(String message, SqlStatementIdentity sqlStatementIdentity
            , IDictionary<string, string> parameters)
            : base(message)
        {
            // The dictionary reference is kept as given rather than copied, so later changes by
            // the caller show through Parameters; neither value is checked, so either may be null.
            this.sqlStatementIdentity = sqlStatementIdentity;
            this.parameters = parameters;
        }

        /// <summary>
        /// 初始化 SqlStatementCommandException 類別的新執行個體。
        /// </summary>
        /// <param name="message">Exception 類別的新執行個體訊息。</param>
        /// <param name="sqlStatementIdentity">SQL 陳述式識別碼。</param>
        /// <param name="parameters">參數。</param>
        /// <param name="innerException">Exception 類別的內部例外狀況。</param>
        public SqlStatementCommandException(String message, SqlStatementIdentity sqlStatementIdentity
            , IDictionary<string, string> parameters, Exception innerException)
            : base(message, innerException)
        {
            this.sqlStatementIdentity = sqlStatementIdentity;
            this.parameters = parameters;
        }

        /// <summary>
        /// 初始化 SqlStatementCommandException 類別的新執行個體。
        /// </summary>
        /// <param name="info">指資料物件。</param>
        /// <param name="context">SerializationInfo 相關的來源和目的。</param>
        /// <remarks>sqlStatementIdentity、parameters 為非可序列化類別。</remarks>
        protected SqlStatementCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Checked before the GetValue calls below, which read the two extra values from info.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Reads with the same key constants that GetObjectData writes; a missing key makes
            // GetValue throw, so data written without these entries cannot be restored here.
            this.sqlStatementIdentity = (SqlStatementIdentity)info.GetValue(SqlStatementIdentitySerializationName
                , typeof(SqlStatementIdentity));
            this.parameters = (IDictionary<string, string>)info.GetValue(ParametersSerializationName
                , typeof(IDictionary<string, string>));
        }


        /// <summary>
        /// 獲取或設定 SQL 陳述式識別碼。
        /// </summary>
        public SqlStatementIdentity SqlStatementIdentity
        {
            get
            {
                // Null when the parameterless constructor was used.
                return this.sqlStatementIdentity;
            }
        }

        /// <summary>
        /// 獲取或設定 參數。
        /// </summary>
        public IDictionary<string, string> Parameters
        {
            get
            {
                // Also null after the parameterless constructor.
                return this.parameters;
            }
        }


        /// <summary>
        /// 獲取有關例外狀況的資料。
        /// </summary>
        /// <param name="info">指資料物件。</param>
        /// <param name="context">SerializationInfo 相關的來源和目的。</param>
        /// <remarks>sqlStatementIdentity、parameters 為非可序列化類別。</remarks>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // The base call first stores the standard exception data such as message and inner
            // exception; the two extra entries follow.
            base.GetObjectData(info, context);

            // These key names must match the ones the serialization constructor reads, or the
            // values are lost on deserialization.
            info.AddValue(SqlStatementIdentitySerializationName, this.sqlStatementIdentity);
            info.AddValue(ParametersSerializationName, this.parameters);
        }
    }
}
