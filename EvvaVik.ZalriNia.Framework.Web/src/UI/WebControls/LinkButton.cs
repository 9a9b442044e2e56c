/*
 * Link button that applies the property defaults configured for its type through
 * ControlInitializer.ApplyProperties when it is constructed.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {

    using System.Web.UI;

    /// <summary>
    /// リンクボタンのオブジェクトを支援するクラスです。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_LinkButton")]
    public class LinkButton : System.Web.UI.WebControls.LinkButton {

        #region コンストラクタ
        /// <summary>
        /// LinkButton クラスの新しいインスタンスを初期化します。
        /// </summary>
        public LinkButton() {
            ControlInitializer.ApplyProperties(this);
        }
        #endregion
    }
}
