using System;
using System.ComponentModel;
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 刷新器。
	/// </summary>
	/// <example>
	/// <code language="XML">
	/// &lt;cc1:Reloader runat="server" ID="Reloader" /&gt;
	/// &lt;asp:HyperLink runat="server" NavigateUrl="#"&gt;刷新&lt;/asp:HyperLink&gt;
	/// &lt;cc1:JScriptBinder runat="server" Event="click" Target="&lt;% # Controls[1].ClientID %&gt;"&gt;&lt;Action ScriptTarget="&lt;% # Controls[0].ClientID %&gt;" ScriptMethod="Reload" /&gt;&lt;/cc1:JScriptBinder&gt;
	/// </code>
	/// </example>
	[Themeable(false)]
	[WebDescription("Description_Forwarder")]
	[ParseChildren(true)]
	[PersistChildren(false)]
	[ControlValueProperty("NavigateTarget")]
	[DefaultProperty("NavigateTarget")]
	[ControlInitializerTarget]
	[System.Web.UI.ToolboxData("<{0}:Reloader runat=\"server\" />")]
	public class Reloader : System.Web.UI.Control
	{
		#region 构造函数

		/// <summary>
		/// 初始化 <see cref="Reloader"/> 类的新实例。
		/// </summary>
		public Reloader()
		{
			// 应用已使用 ControlInitializerTargetAttribute 修饰的控件中的外观
			ControlInitializer.ApplyProperties(this);
		}

		#endregion

		#region 属性

		private const string EndResponseKey = "EndResponse";
		/// <summary>
		/// 获取或设置一个值，指示在页面刷新后当前响应是否结束。
		/// </summary>
		/// <value>如果当前响应结束则为 <c>true</c>；否则为 <c>false</c>。默认值为 <c>true</c>。</value>
		[Themeable(false)]
		[DefaultValue(true)]
		[WebCategory("Behavior")]
		[WebDescription("Description_Forwarder_EndResponse")]
		public virtual bool EndResponse
		{
			get
			{
				return (bool)(ViewState[EndResponseKey] ?? (object)true);
			}
			set
			{
				ViewState[EndResponseKey] = (object)value;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// 刷新当前页面。
		/// </summary>
		/// <example>
		/// <code language="XML">
		/// &lt;cc1:Reloader runat="server" ID="Reloader" /&gt;
		/// &lt;asp:HyperLink runat="server" NavigateUrl="#"&gt;刷新&lt;/asp:HyperLink&gt;
		/// &lt;cc1:JScriptBinder runat="server" Event="click" Target="&lt;% # Controls[1].ClientID %&gt;"&gt;&lt;Action ScriptTarget="&lt;% # Controls[0].ClientID %&gt;" ScriptMethod="Reload" /&gt;&lt;/cc1:JScriptBinder&gt;
		/// </code>
		/// </example>
		public void Reload()
		{
			// Without a page there is no request to reload, so the call does nothing.
			if (Page == null)
			{
				return;
			}
			// Redirects to the same raw URL, query string included, so the browser requests the
			// page again with a GET.
			Page.Response.Redirect(Page.Request.RawUrl, EndResponse);
			// When EndResponse is false, the rest of the page lifecycle keeps running after the
			// redirect is issued.
			if (EndResponse)
			{
				Page.Response.End();
			}
		}

		#endregion
	}
}
