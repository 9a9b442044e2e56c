/*
 * Renders a radio button list in which the selected item can get a postback call merged into its
 * onclick attribute just before that item is rendered. This happens only when AutoPostBack is on
 * and the list is registered as an asynchronous postback control with the page's ScriptManager.
 * That membership is read through the Reflections helpers from the ScriptManager's page request
 * manager, and any null link in the chain leaves the item untouched.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示一个允许用户做出一个或多个选择的服务器控件。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_RadioButtonList")]
	public class RadioButtonList : System.Web.UI.WebControls.RadioButtonList
	{
		/// <overloads>更新 <see cref="RadioButtonList"/> 控件的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="RadioButtonList"/> 控件的新实例。
		/// </summary>
		public RadioButtonList()
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 向服务器控件输出缓存写入一个列表项。
		/// </summary>
		/// <remarks>重写以修正 .NET 2.0 版本 Bug，参考 http://support.microsoft.com/kb/939554<br/>
		/// 虽然该 Bug 已由 .NET 3.5 Service Pack 1 修复，但是为了兼容 .NET 2.0 版本故作此修正。
		/// </remarks>
		protected override void RenderItem(ListItemType itemType, int repeatIndex, RepeatInfo repeatInfo, HtmlTextWriter writer)
		{
			// This runs before base.RenderItem, so the onclick attribute changed here is part of
			// this item's output.
			RegisterAutoPostBackClientScriptIfSelectedItem(repeatIndex);
			
			base.RenderItem(itemType, repeatIndex, repeatInfo, writer);
		}
		
		private void RegisterAutoPostBackClientScriptIfSelectedItem(int repeatIndex)
		{
			if (!this.AutoPostBack)
			{
				return;
			}
			
			System.Web.UI.Page page = this.Page;
			if (page == null)
			{
				return;
			}
			
			ListItem item = this.Items[repeatIndex];
			if (!item.Selected)
			{
				return;
			}
			if (!IsRegisteredAsyncPostBackControl())
			{
				return;
			}
			
			var radio = Reflections.RadioButtonList.GetControlToRepeat(this);
			if (radio == null)
			{
				return;
			}
			
			string onclick = item.Attributes["onclick"];
			// The repeated radio control is set up with this item's index before PostBackOptions
			// is built around it, so the postback reference is generated after that per-item
			// setup.
			Reflections.ListControl.SetControlToRepeatId(this, radio, repeatIndex);
			PostBackOptions options = new PostBackOptions(radio, string.Empty);
			if (this.CausesValidation)
			{
				options.PerformValidation = true;
				options.ValidationGroup = this.ValidationGroup;
			}
			if (page.Form != null)
			{
				options.AutoPostBack = true;
			}
			
			// The postback reference is merged with any onclick script the item already carries
			// and stored back on the item, where base rendering picks it up.
			onclick = ClientScriptUtility.MergeScript(onclick, page.ClientScript.GetPostBackEventReference(options), false);
			item.Attributes["onclick"] = onclick;
		}
		
		private bool IsRegisteredAsyncPostBackControl()
		{
			System.Web.UI.Page page = this.Page;
			if (page == null)
			{
				return false;
			}
			
			var scriptManager = ScriptManager.GetCurrent(page);
			if (scriptManager == null)
			{
				return false;
			}
			
			var manager = Reflections.ScriptManager.GetPageRequestManager(scriptManager);
			if (manager == null)
			{
				return false;
			}
			
			var controls = Reflections.PageRequestManager.GetAsyncPostBackControls(manager);
			if (controls == null)
			{
				return false;
			}
			
			// The result is true only when this exact list instance is in the manager's async
			// postback control collection.
			return controls.Contains(this);
		}
	}
}
