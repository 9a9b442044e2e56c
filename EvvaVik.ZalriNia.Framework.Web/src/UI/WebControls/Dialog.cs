using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示在内嵌框架中显示页面的对话框控件。
	/// </summary>
	/// <remarks>
	/// 控件呈现为隐藏的 div 元素；<see cref="WebControl.ToolTip"/> 作为对话框的标题，
	/// 以像素指定的 <see cref="WebControl.Width"/> 和 <see cref="WebControl.Height"/> 作为对话框的大小。
	/// </remarks>
	[ControlInitializerTarget,
	WebDescription("Description_Dialog")]
	public class Dialog : WebControl
	{
		/// <summary>
		/// 用默认值初始化 <see cref="Dialog"/> 类的新实例。
		/// </summary>
		public Dialog()
			: base(HtmlTextWriterTag.Div)
		{
			ControlInitializer.ApplyProperties(this);
		}

		/// <summary>
		/// 使指定控件在单击时于此对话框中打开页面。
		/// </summary>
		/// <param name="control">单击时打开对话框的控件，必须能设置 HTML 属性。</param>
		/// <param name="method">发送方法；<c>null</c> 或 GET 时直接打开 <paramref name="url"/>。</param>
		/// <param name="url">在对话框中打开的网址。</param>
		/// <param name="options">以 JSON 对象表示的发送字段；可以为 <c>null</c>。</param>
		public virtual void RegisterOnClientClick(Control control, string method, string url, string options)
		{
			ClientScriptUtility.RegisterJQueryIFrameDialog();
			StyleUtility.RegisterJQueryUI();
			// The options are JSON text already and go into the script as they are; the click
			// returns false so that a link does not also navigate.
			string script = "jQuery(" + ClientScriptUtility.CreateStringLiteral("#" + ClientID) + ").iframeDialog({ url: " + ClientScriptUtility.CreateStringLiteral(url)
				+ ", method: " + ClientScriptUtility.CreateStringLiteral(method)
				+ ", data: " + (options ?? "null")
				+ ", width: " + GetPixels(Width)
				+ ", height: " + GetPixels(Height) + " }); return false;";
			((IAttributeAccessor)control).SetAttribute("onclick", script);
		}

		/// <summary>
		/// The element stays hidden until the dialog opens it.
		/// </summary>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			base.AddAttributesToRender(writer);
		}

		/// <summary>
		/// A pixel size as a script number, or null for any other unit.
		/// </summary>
		private static string GetPixels(Unit unit)
		{
			return unit.Type == UnitType.Pixel ? unit.Value.ToString(CultureInfo.InvariantCulture) : "null";
		}
	}
}
