namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>Web 服务器控件，用于在 Web 页上显示图像，然后允许控件插入到 ASP.NET 网页的 ASPX 文本中。</summary>
    [ControlInitializerTarget, WebDescription("Description_Image")]
    public class Image : System.Web.UI.WebControls.Image {
        /// <summary>用指定属性初始化类的实例。</summary>
        public Image() {
            // Applies the site-wide default settings before any markup values are set.
            ControlInitializer.ApplyProperties(this);
        }
    }
}
