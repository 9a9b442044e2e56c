namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// 指示 SQL 陳述式區塊識別類別的等號與大小比較。
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{name}")]
    public class SqlStatementBlockIdentityComparer
        : IEqualityComparer<SqlStatementBlockIdentity>, IComparer<SqlStatementBlockIdentity>
    {
        /// <summary>
        /// 預設的比較。
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer DefaultInstance
            = new SqlStatementBlockIdentityComparer("Default", StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 目前文化特性
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer CurrentCultureInstance
            = new SqlStatementBlockIdentityComparer("CurrentCulture", StringComparer.CurrentCulture);

        /// <summary>
        /// 目前文化特性但不區分大小寫。
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer CurrentCultureIgnoreCaseInstance
            = new SqlStatementBlockIdentityComparer("CurrentCultureIgnoreCase", StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// 不變的文化特性。
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer InvariantCultureInstance
            = new SqlStatementBlockIdentityComparer("InvariantCulture", StringComparer.InvariantCulture);

        /// <summary>
        /// 不變的文化特性但不區分大小寫。
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer InvariantCultureIgnoreCaseInstance
            = new SqlStatementBlockIdentityComparer("InvariantCultureIgnoreCase",
            StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Ordinal的比較。
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer OrdinalInstance
            = new SqlStatementBlockIdentityComparer("Ordinal", StringComparer.Ordinal);

        /// <summary>
        /// Ordinal且不區分大小寫的比較。
        /// </summary>
        private static readonly SqlStatementBlockIdentityComparer OrdinalIgnoreCaseInstance
            = new SqlStatementBlockIdentityComparer("OrdinalIgnoreCase", StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 因乎視為名稱。
        /// </summary>
        private readonly string name;

        /// <summary>
        /// 因乎視為比較。
        /// </summary>
        private readonly StringComparer comparer;


        /// <summary>
        /// 初始化 SqlStatementBlockIdentityComparer ，使用指定的 IComparer 。
        /// </summary>
        /// <param name="name">比較器名稱。</param>
        /// <param name="comparer">IComparer 物件。</param>
        private SqlStatementBlockIdentityComparer(String name, StringComparer comparer)
        {
            // The type's full name is prepended so that ToString tells the shared instances apart,
            // for example "...SqlStatementBlockIdentityComparer.Ordinal".
            this.name = GetType().FullName + "." + name;
            this.comparer = comparer;
        }


        /// <summary>
        /// 取得 SqlStatementBlockIdentityComparer 物件。
        /// </summary>
        public static SqlStatementBlockIdentityComparer Default
        {
            get { return DefaultInstance; }
        }


        /// <summary>
        /// 取得目前文化特性，以及區分大小寫的 SqlStatementBlockIdentityComparer 物件。
        /// </summary>
        public static SqlStatementBlockIdentityComparer CurrentCulture
        {
            get { return CurrentCultureInstance; }
        }

        /// <summary>
        /// 取得目前文化特性，以及不區分大小寫的 SqlStatementBlockIdentityComparer 物件。
        /// </summary>
        public static SqlStatementBlockIdentityComparer CurrentCultureIgnoreCase
        {
            get { return CurrentCultureIgnoreCaseInstance; }
        }

        /// <summary>
        /// 取得不變的文化特性，以及區分大小寫的 SqlStatementBlockIdentityComparer 物件。
        /// </summary>
        public static SqlStatementBlockIdentityComparer InvariantCulture
        {
            get { return InvariantCultureInstance; }
        }

        /// <summary>
        /// 取得不變的文化特性，以及不區分大小寫的 SqlStatementBlockIdentityComparer 物件。
        /// </summary>
        public static SqlStatementBlockIdentityComparer InvariantCultureIgnoreCase
        {
            get { return InvariantCultureIgnoreCaseInstance; }
        }


        /// <summary>
        /// 取得區分大小寫的序號 (二進位) 比較。
        /// </summary>
        public static SqlStatementBlockIdentityComparer Ordinal
        {
            get { return OrdinalInstance; }
        }

        /// <summary>
        /// 取得不區分大小寫的序號 (二進位) 比較。
        /// </summary>
        public static SqlStatementBlockIdentityComparer OrdinalIgnoreCase
        {
            get { return OrdinalIgnoreCaseInstance; }
        }


        #region IEqualityComparer<SqlStatementBlockIdentity> 成員

        /// <summary>
        /// 判斷兩個 SQL 陳述式區塊識別物件是否相等。
        /// </summary>
        /// <param name="x">欲相比較的 SQL 陳述式區塊識別物件。</param>
        /// <param name="y">欲相比較的 SQL 陳述式區塊識別物件。</param>
        /// <returns>指示兩個 SQL 陳述式區塊識別物件是否相等。</returns>
        public bool Equals(SqlStatementBlockIdentity x, SqlStatementBlockIdentity y)
        {
            // Only Key is compared, so identities with the same Key are equal under the chosen
            // string rules.
            return comparer.Equals(x.Key, y.Key);
        }

        /// <summary>
        /// 取得 SQL 陳述式區塊識別物件的雜湊碼。
        /// </summary>
        /// <param name="obj">SQL 陳述式區塊識別物件。</param>
        /// <returns>SQL 陳述式區塊識別物件的雜湊碼。</returns>
        public int GetHashCode(SqlStatementBlockIdentity obj)
        {
            // The hash uses the same StringComparer as Equals, so equal keys always hash alike.
            return comparer.GetHashCode(obj.Key);
        }

        #endregion /IEqualityComparer<SqlStatementBlockIdentity> 成員


        #region IComparer<SqlStatementBlockIdentity> 成員

        /// <summary>
        /// 判斷兩個 SQL 陳述式區塊識別物件的大小。
        /// </summary>
        /// <param name="x">欲相比較的 SQL 陳述式區塊識別物件。</param>
        /// <param name="y">欲相比較的 SQL 陳述式區塊識別物件。</param>
        /// <returns>指示兩個 SQL 陳述式區塊識別物件的相對大小。</returns>
        public int Compare(SqlStatementBlockIdentity x, SqlStatementBlockIdentity y)
        {
            // The order follows the chosen StringComparer applied to Key.
            return comparer.Compare(x.Key, y.Key);
        }

        #endregion /IComparer<SqlStatementBlockIdentity> 成員


        /// <summary>
        /// 傳回目前 SqlStatementBlockIdentityComparer 的全名字串表示。
        /// </summary>
        /// <returns>目前 SqlStatementBlockIdentityComparer 的全名字串表示。</returns>
        public override string ToString()
        {
            return name;
        }
    }
}
