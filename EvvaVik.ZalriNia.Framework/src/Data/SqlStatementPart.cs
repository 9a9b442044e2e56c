using System;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// 语句块成员。<see cref="Object.ToString"/> 返回该成员在模板中的写法。
    /// </summary>
    [Serializable]
    public abstract class SqlStatementPart {
        /// <summary>
        /// 获取一个值表示该成员是否需要参数。
        /// </summary>
        /// <param name="builder">语句生成器。</param>
        /// <param name="includeVariablePart">如果为 <c>true</c> 则将变量成员作为包含处理，否则不处理。</param>
        /// <returns>该成员是否需要参数。</returns>
        protected internal abstract bool NeedParameter(SqlStatementBuilder builder, bool includeVariablePart);

        /// <summary>
        /// 打印当前语句块内容。
        /// </summary>
        /// <param name="builder">语句生成器。</param>
        /// <param name="writer">语句书写器。</param>
        protected internal abstract void Print(SqlStatementBuilder builder, SqlStatementWriter writer);
    }
}
