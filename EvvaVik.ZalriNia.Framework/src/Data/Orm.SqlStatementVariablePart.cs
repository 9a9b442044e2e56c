using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// 变量语句块成员。
    /// </summary>
    [Serializable]
    public abstract class SqlStatementVariablePart : SqlStatementPart {
        private const char SyntaxPrefix = ':';

        private static readonly Regex VariableParserRegex = new Regex(@"^\s*(?<name>[^=\s:]+(\s+[^=\s:]+)*)\s*(=(?<argument>[^=\s:]*)\s*)?(:\s*(?<syntax>.?)(?<option>.*))?$",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        
        #region Field
        /// <summary>
        /// 变量名称及语法选项。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string variable;
        
        /// <summary>
        /// 变量名称。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;
        
        /// <summary>
        /// 仅一次展开。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool oneTimeExpansion;
        
        /// <summary>
        /// 展开选项。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string option;
        #endregion

        /// <summary>
        /// 初始化 <see cref="SqlStatementVariablePart"/> 类的新实例。
        /// </summary>
        /// <param name="name">变量名称。</param>
        /// <param name="oneTimeExpansion">仅一次展开，如果为 <c>true</c> 则该变量仅允许设定一次。</param>
        /// <exception cref="ArgumentNullException">如果 <paramref name="name"/> 为空。</exception>
        /// <exception cref="ArgumentException">如果 <paramref name="name"/> 为空字符串。</exception>
        protected SqlStatementVariablePart(string name, bool oneTimeExpansion) {
            if(name == null) {
                throw new ArgumentNullException("name");
            }
            if(name.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyName, "name");
            }
            // Variable starts as the bare name, and the four-argument constructor appends the
            // syntax suffix. Option stays null when this constructor is used alone.
            variable = name;
            this.name = name;
            this.oneTimeExpansion = oneTimeExpansion;
        }

        /// <summary>
        /// 初始化 <see cref="SqlStatementVariablePart"/> 类的新实例。
        /// </summary>
        /// <param name="name">变量名称。</param>
        /// <param name="oneTimeExpansion">仅一次展开，如果为 <c>true</c> 则该变量仅允许设定一次。</param>
        /// <param name="syntax">语法描述符。可用的语法描述符包括：<c>-</c> 缺省值；<c>?</c> 语句错误；<c>+</c> 其他值；<c>@</c> 参数变量。</param>
        /// <param name="option">语法选项。</param>
        /// <exception cref="ArgumentNullException">如果 <paramref name="name"/> 为空。- 或 - <paramref name="option"/> 为空。</exception>
        /// <exception cref="ArgumentException">如果 <paramref name="name"/> 为空字符串。</exception>
        protected SqlStatementVariablePart(string name, bool oneTimeExpansion, char syntax, string option)
            : this(name, oneTimeExpansion) {
            if(option == null) {
                throw new ArgumentNullException("option");
            }
            // Rebuilds the suffix from the prefix, the syntax and the option. For example, name
            // "id", syntax '-' and option "0" give "id:-0". An empty option is allowed.
            variable += SyntaxPrefix + syntax.ToString(CultureInfo.InvariantCulture) + option;
            this.option = option;
        }

        #region Public Properties
        /// <summary>
        /// 获取变量名称及语法选项。
        /// </summary>
        /// <value>变量名称及语法选项。</value>
        public string Variable {
            get {
                return variable;
            }
        }

        /// <summary>
        /// 获取变量名称。
        /// </summary>
        /// <value>变量名称。</value>
        public string Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// 仅一次展开。
        /// </summary>
        /// <value>如果为 <c>true</c> 则该变量仅允许设定一次。</value>
        public bool OneTimeExpansion {
            get {
                return oneTimeExpansion;
            }
        }

        /// <summary>
        /// 获取展开选项。
        /// </summary>
        /// <value>Option。</value>
        public string Option {
            get {
                return option;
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
        public static bool operator ==(SqlStatementVariablePart o1, SqlStatementVariablePart o2) {
            return ((ReferenceEquals(o1, null)) ? ReferenceEquals(o2, null) : o1.Equals(o2));
        }

        /// <summary>
        /// 判定两个引用是否不同一个对象。
        /// </summary>
        /// <param name="o1">操作数。</param>
        /// <param name="o2">操作数。</param>
        /// <returns>如果两个参数不为空引用，并且不指向同一个对象则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public static bool operator !=(SqlStatementVariablePart o1, SqlStatementVariablePart o2) {
            return !(o1 == o2);
        }

        /// <summary>
        /// 生成一个变量语句块成员实例。
        /// </summary>
        /// <param name="variable">变量名称及选项等。</param>
        /// <returns>语句块选项实例。</returns>
        /// <exception cref="ArgumentNullException">如果 <paramref name="variable"/> 为空。</exception>
        /// <exception cref="FormatException">如果 <paramref name="variable"/> 语法错误。</exception>
        public static SqlStatementVariablePart GetInstance(string variable) {
            if(variable == null) {
                throw new ArgumentNullException("variable");
            }
            Match match = VariableParserRegex.Match(variable);
            if(!match.Success) {
                throw new FormatException(Utility.Format(Resources.Format_SqlStatementVariablePart_InvalidVariable, variable));
            }
            string name = match.Groups["name"].Value;
            bool oneTimeExpansion;
            {
                string argument;
                if(match.Groups["argument"].Success) {
                    argument = match.Groups["argument"].Value;
                    // Only the exact argument "1" turns on one-time expansion. "id=0", "id=x" and
                    // an empty "id=" all leave it off.
                    oneTimeExpansion = argument == "1";
                } else {
                    oneTimeExpansion = false;
                }
            }
            // Without any ':' the result is a plain variable with no syntax handling.
            if(!match.Groups["syntax"].Success) {
                return new SqlStatementNormalVariablePart(name, oneTimeExpansion);
            }
            string syntax = match.Groups["syntax"].Value;
            string option = match.Groups["option"].Value;
            // A ':' with nothing after it gives an empty syntax, which falls through to the
            // FormatException below. So does any character other than the four handled ones.
            if(syntax.Length == 1) {
                switch(syntax.ToCharArray(0, 1)[0]) {
                    case '-':
                        return new SqlStatementDefaultValueVariablePart(name, oneTimeExpansion, option);
                    case '?':
                        return new SqlStatementErrorOccurVariablePart(name, oneTimeExpansion, option);
                    case '+':
                        return new SqlStatementOtherValueVariablePart(name, oneTimeExpansion, option);
                    case '@':
                        return new SqlStatementParameterVariablePart(name, oneTimeExpansion, option);
                }
            }
            // The reported syntax keeps its ':' prefix, e.g. ":#" for an unknown '#'.
            throw new FormatException(Utility.Format(Resources.Format_SqlStatementVariablePart_InvalidVariableSyntax, variable, SyntaxPrefix + match.Groups["syntax"].Value));
        }

        /// <summary>
        /// 获取当前实例的哈希值。
        /// </summary>
        /// <returns>该实例的哈希值。</returns>
        public override int GetHashCode() {
            // Hash and equality use only Variable, which holds the name, syntax and option. The
            // one-time flag is not part of it, so parts parsed from "id=1" and "id" compare equal.
            return variable.GetHashCode();
        }

        /// <summary>
        /// 判定当前对象和 <paramref name="obj"/> 是否具有相同的实体。
        /// </summary>
        /// <param name="obj">一个实体。</param>
        /// <returns>如果当前对象和 <paramref name="obj"/> 具有相同的实体则返回 <c>true</c>，否则返回 <c>false</c>。</returns>
        public override bool Equals(object obj) {
            SqlStatementVariablePart item = obj as SqlStatementVariablePart;
            return (!ReferenceEquals(item, null) && variable.Equals(item.variable));
        }

        /// <summary>
        /// 返回当前对象的字串表现形式。
        /// </summary>
        /// <returns>当前对象的字串表现形式。</returns>
        public override string ToString() {
            // Wraps the text as "${...}" and doubles each '}' inside it, so "a}b" becomes
            // "${a}}b}".
            return Utility.Format("${{{0}}}", variable.Replace("}", "}}"));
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
            // The builder is asked only when variable parts are to be included, with the name of
            // the block that this part expands.
            return includeVariablePart && builder.NeedParameter(name);
        }
        #endregion
    }
}
