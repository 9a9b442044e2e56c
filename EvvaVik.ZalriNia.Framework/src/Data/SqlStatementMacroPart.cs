using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// 宏语句块成员，在模板中写作 <c>${@宏名称参数}</c>，例如 <c>${@list:@p*:(:, :)}</c>。
    /// </summary>
    [Serializable]
    public abstract class SqlStatementMacroPart : SqlStatementPart {
        private static readonly Regex MacroParserRegex = new Regex(@"^@(?<name>\w+)(?<argument>.*)$",
            RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// 宏名称及参数。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string macroText;

        /// <summary>
        /// 初始化 <see cref="SqlStatementMacroPart"/> 类的新实例。
        /// </summary>
        /// <param name="macroText">宏名称及参数，不含开头的 <c>@</c>。</param>
        protected SqlStatementMacroPart(string macroText) {
            this.macroText = macroText;
        }

        /// <summary>
        /// 生成一个宏语句块成员实例。
        /// </summary>
        /// <param name="variable">以 <c>@</c> 开头的宏名称及参数。</param>
        /// <returns>宏语句块成员实例。</returns>
        /// <exception cref="FormatException">如果宏名称未知。</exception>
        public static SqlStatementMacroPart GetInstance(string variable) {
            if(variable == null) {
                throw new ArgumentNullException("variable");
            }
            Match match = MacroParserRegex.Match(variable);
            if(match.Success && match.Groups["name"].Value == SqlStatementListMacroPart.MacroName) {
                return new SqlStatementListMacroPart(match.Groups["argument"].Value);
            }
            throw new FormatException(Utility.Format(Resources.Format_SqlStatementVariablePart_InvalidVariable, variable));
        }

        /// <summary>
        /// 返回当前对象的字串表现形式。
        /// </summary>
        /// <returns>当前对象在模板中的写法。</returns>
        public override string ToString() {
            // Doubles each '}' as the variable parts do, so "a}b" is written "${@a}}b}".
            return Utility.Format("${{@{0}}}", macroText.Replace("}", "}}"));
        }
    }
}
