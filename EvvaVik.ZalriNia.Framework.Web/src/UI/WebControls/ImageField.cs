/*
 * A standard image field that runs the framework's control initializer on construction. It also
 * overrides CreateField, so clones made by the base class are of this type and go through that
 * initializer too.
 */
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>Web 服务器控件，提供数据控件的图像字段显示。</summary>
    [ControlInitializerTarget, WebDescription("Description_ImageField")]
    public class ImageField : System.Web.UI.WebControls.ImageField {
        /// <summary>用指定属性初始化类的实例。</summary>
        public ImageField() {
            ControlInitializer.ApplyProperties(this);
        }
        /// <summary>创建控件克隆副本的新实例。</summary>
        /// <returns>控件克隆副本。</returns>
        protected override DataControlField CreateField() {
            return new ImageField();
        }
    }
}
