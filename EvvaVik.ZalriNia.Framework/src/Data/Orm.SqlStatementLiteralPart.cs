using System;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// 字面语句块成员。
    /// </summary>
    [Serializable]
    public class SqlStatementLiteralPart : SqlStatementPart {
        /// <summary>
        /// 字面语句。
        /// </summary>
        private readonly string literal;

        /// <summary>
        /// 获取 <see cref="SqlStatementLiteralPart"/> 类的实例。
        /// </summary>
        /// <param name="literal">字面语句。</param>
        /// <exception cref="ArgumentNullException">如果 <paramref name="literal"/> 为空。</exception>
        public SqlStatementLiteralPart(string literal) {
            // Null is rejected, but an empty literal is accepted and prints nothing.
            if(literal == null) {
                throw new ArgumentNullException("literal");
            }
            this.literal = literal;
        }

        #region Public Method
        /// <summary>
        /// 判定两个引用是否同一个对象。
        /// </summary>
        /// <param name="o1">操作数。</param>
        /// <param name="o2">操作数。</param>
        /// <returns>如果两个参数为空引用，或指向同一个对象则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public static bool operator ==(SqlStatementLiteralPart o1, SqlStatementLiteralPart o2) {
            // Equality is by literal text, not by reference. Two nulls are equal.
            return ((ReferenceEquals(o1, null)) ? ReferenceEquals(o2, null) : o1.Equals(o2));
        }

        /// <summary>
        /// 判定两个引用是否不同一个对象。
        /// </summary>
        /// <param name="o1">操作数。</param>
        /// <param name="o2">操作数。</param>
        /// <returns>如果两个参数不为空引用，并且不指向同一个对象则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public static bool operator !=(SqlStatementLiteralPart o1, SqlStatementLiteralPart o2) {
            return !(o1 == o2);
        }

        /// <summary>
        /// 获取当前实例的哈希值。
        /// </summary>
        /// <returns>该实例的哈希值。</returns>
        public override int GetHashCode() {
            // The hash comes from the literal text, matching Equals, which compares ordinally and
            // case-sensitively.
            return literal.GetHashCode();
        }

        /// <summary>
        /// 判定当前对象和 <paramref name="obj"/> 是否具有相同的实体。
        /// </summary>
        /// <param name="obj">一个实体。</param>
        /// <returns>如果当前对象和 <paramref name="obj"/> 具有相同的实体则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public override bool Equals(object obj) {
            SqlStatementLiteralPart o = obj as SqlStatementLiteralPart;
            return (!ReferenceEquals(o, null) && literal.Equals(o.literal));
        }

        /// <summary>
        /// 返回当前对象的字串表现形式。
        /// </summary>
        /// <returns>当前对象的字串表现形式。</returns>
        public override string ToString() {
            return literal;
        }
        #endregion

        #region internal Method
        /// <summary>
        /// 获取一个值表示该成员是否需要参数。
        /// </summary>
        /// <param name="builder">语句生成器。</param>
        /// <param name="includeVariablePart">如果为 <c>true</c> 则将变量成员作为包含处理，否则不处理。</param>
        /// <returns>该成员是否需要参数。</returns>
        protected internal override bool NeedParameter(SqlStatementBuilder builder, bool includeVariablePart) {
            // Literal text never needs a parameter, whatever includeVariablePart says.
            return false;
        }

        /// <summary>
        /// 打印当前语句块内容。
        /// </summary>
        /// <param name="builder">语句生成器。</param>
        /// <param name="writer">语句书写器。</param>
        protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer) {
            // The text is appended unchanged, with no escaping or variable substitution.
            writer.AppendLiteral(literal);
        }
        #endregion
    }
}
