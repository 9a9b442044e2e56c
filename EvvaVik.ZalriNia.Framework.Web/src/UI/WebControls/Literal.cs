/*
 * Literal control that applies the property defaults configured for its type through
 * ControlInitializer.ApplyProperties when it is constructed.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {

    using System.Web.UI;

    /// <summary>
    /// リテラルのオブジェクトを支援するクラスです。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_Literal")]
    public class Literal : System.Web.UI.WebControls.Literal {

        #region コンストラクタ
        /// <summary>
        /// Literal クラスの新しいインスタンスを初期化します。
        /// </summary>
        public Literal() {
            ControlInitializer.ApplyProperties(this);
        }
        #endregion
    }
}
