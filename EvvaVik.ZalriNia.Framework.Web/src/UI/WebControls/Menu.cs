/*
 * Menu control that applies the property defaults configured for its type through
 * ControlInitializer.ApplyProperties when it is constructed; otherwise it behaves as the standard
 * ASP.NET Menu.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    using System.Drawing.Design;
    using System.Security.Principal;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// メニューのオブジェクトを支援するクラスです。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_Menu")]
    public class Menu : System.Web.UI.WebControls.Menu {

        #region コンストラクタ

        /// <summary>
        /// Menu クラスの新しいインスタンスを初期化します。
        /// </summary>
        public Menu() {
            ControlInitializer.ApplyProperties(this);
        }
        #endregion
    }
}
