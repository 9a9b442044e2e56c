namespace EvvaVik.ZalriNia.Framework.Web.UI {

    using System;

    /// <summary>
    /// インスタンスメンバーを ViewState プロパティのメンバーとして管理することを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ViewStateMemberAttribute : Attribute {

        #region コンストラクタ
        /// <summary>
        /// ViewStateMemberAttribute クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ViewStateMemberAttribute() {
        }
        #endregion
    }
}
