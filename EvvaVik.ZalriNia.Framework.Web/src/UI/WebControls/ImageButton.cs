/*
 * A standard image button whose constructor runs the framework's control initializer on each new
 * instance, before markup or code sets any properties.
 */
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>Web 服务器控件，用于显示图形按钮。</summary>
    [ControlInitializerTarget, WebDescription("Description_ImageButton")]
    public class ImageButton : System.Web.UI.WebControls.ImageButton {
        /// <summary>用指定属性初始化类的实例。</summary>
        public ImageButton() {
            ControlInitializer.ApplyProperties(this);
        }
    }
}
