/*
 * Attribute for properties and fields that describes how a request parameter maps onto the member:
 * the parameter name, an optional type used to parse the value, and whether a value must be
 * present.
 */
namespace EvvaVik.ZalriNia.Framework.Web {
    using System;

    /// <summary>
    /// クエリ文字列の解析方法に関する属性を指定します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ParameterMemberAttribute : Attribute {

        /// <summary>
        /// Never null, because the constructor stores a null name as an empty string.
        /// </summary>
        readonly string parameterName;

        /// <summary>
        /// Stays null unless it is set where the attribute is applied.
        /// </summary>
        Type type;

        /// <summary>
        /// False by default, so a parameter is optional unless it is marked as required.
        /// </summary>
        bool isRequired;

        #region constructor

        /// <summary>
        /// ParameterMemberAttribute クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ParameterMemberAttribute()
            : this(null) {
        }

        /// <summary>
        /// ParameterMemberAttribute クラスの新しいインスタンスをパラメータ名を指定して初期化します。
        /// </summary>
        /// <param name="parameterName">パラメータ名。<c>null</c> が指定された場合は空文字列になります。</param>
        public ParameterMemberAttribute(string parameterName) {
            // The parameterless constructor also takes this path, so ParameterName always returns
            // a string.
            if (parameterName == null) {
                parameterName = string.Empty;
            }
            this.parameterName = parameterName;
        }
        #endregion

        #region public property

        /// <summary>
        /// パラメータ名を取得します。
        /// </summary>
        public string ParameterName {
            get { return this.parameterName; }
        }

        /// <summary>
        /// パラメータ値の解析に使用する型を取得または設定します。
        /// </summary>
        public Type Type {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// パラメータが必須かどうかを取得または設定します。
        /// true の場合は値が存在することのチェックを行うことを示します。
        /// </summary>
        public bool IsRequired {
            get { return this.isRequired; }
            set { this.isRequired = value; }
        }
        #endregion
    }
}
