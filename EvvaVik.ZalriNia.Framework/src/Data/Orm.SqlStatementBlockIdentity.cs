using System;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// 语句块标识。
    /// </summary>
    [Serializable]
    public class SqlStatementBlockIdentity {
        /// <summary>
        /// <see cref="Key"/> 路径分隔符。
        /// </summary>
        private static readonly char[] KeyPartSeparatorChars = new[] { ':' };

        /// <summary>
        /// 无效字符。
        /// </summary>
        private static readonly char[] InvalidChars = new[] { '@', '$', '=', '?', '*' };

        #region Field
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string key;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string zone;
        #endregion

        #region Constructor
        /// <summary>
        /// 初始化 <see cref="SqlStatementBlockIdentity"/> 类的新实例。
        /// </summary>
        /// <param name="key">语句块标识关键字。</param>
        /// <exception cref="ArgumentNullException">如果 <paramref name="key"/> 为空。</exception>
        /// <exception cref="ArgumentException">如果 <paramref name="key"/> 为空字符串。- 或 - <paramref name="key"/> 包含无效的字符。</exception>
        public SqlStatementBlockIdentity(string key) {
            if(key == null) {
                throw new ArgumentNullException("key");
            }
            if(key.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyKey, "key");
            }
            // ':' is not among the rejected characters because it separates the name from the zone
            // inside the key.
            if(key.IndexOfAny(InvalidChars) != -1) {
                throw new ArgumentException(Utility.Format(Resources.Argument_SqlStatementBlockIdentity_InvalidCharInSqlStatementBlockKey, key), "key");                
            }
            // Control characters such as tab or newline are rejected too, with the same message as
            // the listed invalid characters.
            foreach(char c in key.ToCharArray()) {
                if(char.IsControl(c)) {
                    throw new ArgumentException(Utility.Format(Resources.Argument_SqlStatementBlockIdentity_InvalidCharInSqlStatementBlockKey, key), "key");
                }
            }
            this.key = key;
            // The split stops at the first ':', so the zone keeps any later colons:
            // "Select:Main:Ro" gives name "Select" and zone "Main:Ro". A key without ':' leaves
            // zone null.
            string[] parts = key.Split(KeyPartSeparatorChars, 2);
            if(parts.Length > 0) {
                name = parts[0];
                if(parts.Length > 1) {
                    zone = parts[1];
                }
            } else {
                name = key;
            }
        }

        /// <summary>
        /// 初始化 <see cref="SqlStatementBlockIdentity"/> 类的新实例。
        /// </summary>
        /// <param name="name">语句块名称,该名称在同一个区域中必须唯一。</param>
        /// <param name="zone">语句块区域,该参数可以为 <c>null</c>，用以描述该语句块要作用的数据库。</param>
        /// <exception cref="ArgumentNullException">如果 <paramref name="name"/> 为空。</exception>
        /// <exception cref="ArgumentException">如果 <paramref name="name"/> 或 <paramref name="zone"/> 为空字符串。</exception>
        public SqlStatementBlockIdentity(string name, string zone) {
            if(name == null) {
                throw new ArgumentNullException("name");
            }
            if(name.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyName, "name");
            }
            if((zone != null) && (zone.Length == 0)) {
                throw new ArgumentException(Resources.Argument_EmptyZone, "zone");
            }
            this.name = name;
            this.zone = zone;
            // Builds the same form the one-argument constructor splits. For example, name "Select"
            // and zone "Main" give key "Select:Main"; without a zone the key is just the name.
            key = (zone != null) ? (name + KeyPartSeparatorChars[0] + zone) : name;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// 获取语句块标识关键字。
        /// </summary>
        /// <value>语句块标识关键字。</value>
        public string Key {
            get {
                return key;
            }
        }

        /// <summary>
        /// 获取语句块名称。
        /// </summary>
        /// <value>语句块名称。</value>
        public string Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// 获取语句块名区域。
        /// </summary>
        /// <value>语句块区域。</value>
        public string Zone {
            get {
                return zone;
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// 判定两个引用是否同一个对象。
        /// </summary>
        /// <param name="o1">操作数。</param>
        /// <param name="o2">操作数。</param>
        /// <returns>如果两个参数为空引用，或指向同一个对象则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public static bool operator ==(SqlStatementBlockIdentity o1, SqlStatementBlockIdentity o2) {
            // Compares by Key through Equals, not by reference. Two nulls are equal, and a null
            // never equals an instance.
            return ((ReferenceEquals(o1, null)) ? ReferenceEquals(o2, null) : o1.Equals(o2));
        }

        /// <summary>
        /// 判定两个引用是否不同一个对象。
        /// </summary>
        /// <param name="o1">操作数。</param>
        /// <param name="o2">操作数。</param>
        /// <returns>如果两个参数不为空引用，并且不指向同一个对象则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public static bool operator !=(SqlStatementBlockIdentity o1, SqlStatementBlockIdentity o2) {
            return !(o1 == o2);
        }

        /// <summary>
        /// 获取当前实例的哈希值。
        /// </summary>
        /// <returns>该实例的哈希值。</returns>
        public override int GetHashCode() {
            // The hash comes from the key alone so it agrees with Equals. Name and zone are both
            // contained in the key.
            return key.GetHashCode();
        }

        /// <summary>
        /// 判定当前对象和 <paramref name="obj"/> 是否具有相同的实体。
        /// </summary>
        /// <param name="obj">一个实体。</param>
        /// <returns>如果当前对象和 <paramref name="obj"/> 具有相同的实体则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public override bool Equals(object obj) {
            SqlStatementBlockIdentity o = obj as SqlStatementBlockIdentity;
            // The key comparison is ordinal and case-sensitive, so "Select" and "select" differ.
            // An instance of a derived type with the same key also compares equal.
            return (!ReferenceEquals(o, null) && key.Equals(o.key));
        }

        /// <summary>
        /// 返回当前对象的字串表现形式。
        /// </summary>
        /// <returns>当前对象的字串表现形式。</returns>
        public override string ToString() {
            return key;
        }
        #endregion
    }
}
