using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示一个面板服务器控件。
	/// </summary>
	/// <example>
	/// <description>下面是一个关于 <see cref="Panel"/> 的示例。</description>
	/// <code lang="aspx">
	/// <![CDATA[
	/// <zalriniafw:Panel runat="server" ID="Panel1"></zalriniafw:Panel>
	/// ]]>
	/// </code>
	/// </example>
	[ControlInitializerTarget,
	WebDescription("Description_Panel")]
	public class Panel : System.Web.UI.WebControls.Panel
	{
		/// <overloads>更新 <see cref="Panel"/> 类的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="Panel"/> 类的新实例。
		/// </summary>
		public Panel()
		{
			// Applies shared default property values registered for this panel type.
			ControlInitializer.ApplyProperties(this);
		}
	}
}
