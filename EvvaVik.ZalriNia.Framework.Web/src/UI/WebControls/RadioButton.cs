/*
 * Adds two behaviours to the radio button, both kept in view state. RelationControl names a
 * related control; at render time it is resolved to that control's client id and written as a
 * relationcontrol attribute. A script registered in OnPreRender then enables the related control
 * while the radio is checked and disables it otherwise, first on document ready and again on every
 * click. ForceRenderLabel makes Render emit the label even when Text is empty: it renders once
 * with placeholder text through a filtering writer, then clears Text.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示一个允许用户在单选按钮和文本标签之间做出选择的服务器控件。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_RadioButton")]
	public class RadioButton : System.Web.UI.WebControls.RadioButton
	{
		private const string FunctionClientScriptBlockKey = "Function";
		private const string ChangedFunctionName = "__EvvaVik_ZalriNia_Framework_Web_UI_WebControls_RadioButton_Changed";
		private const string RelationControlKey = "RelationControl";
		private const string ForceRenderLabelKey = "ForceRenderLabel";
		private const string InnerValueKey = "InnerValue";
		private const string RelationControlAttributeName = "relationcontrol";
		/// <summary>
		/// Placeholder text used only inside Render. It is also the sole entry of IgnoreValues, the
		/// list handed to the filtering writer.
		/// </summary>
		private const string DummyText = "\uF8FF";
		
		private static readonly string[] IgnoreValues = new string[] { DummyText };

		/// <overloads>更新 <see cref="RadioButton"/> 控件的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="RadioButton"/> 控件的新实例。
		/// </summary>
		public RadioButton()
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 获取或设置关联控件。
		/// </summary>
		/// <remarks>当按钮被选中时亦选中所关联的控件，否则将关联控件置为不可用。</remarks>
		[WebCategory("Behavior"),
		DefaultValue(""),
		WebDescription("Description_RelationControl"),
		Themeable(false)]
		public virtual string RelationControl
		{
			get
			{
				return ViewState[RelationControlKey] as string ?? string.Empty;
			}
			set
			{
				if (value == null)
				{
					// Null is stored as an empty string, so the getter and the IsNullOrEmpty check
					// in AddAttributesToRender see a single form of "no related control".
					value = string.Empty;
				}
				ViewState[RelationControlKey] = value;
			}
		}
		
		/// <summary>
		/// 即使 <see cref="Text"/> 属性为空也要强制呈现标签元素，这将使其他浏览器增加空间。
		/// </summary>
		[DefaultValue(false),
		WebCategory("Appearance"),
		Themeable(false),
		WebDescription("Description_ForceRenderLabel")]
		public virtual bool ForceRenderLabel
		{
			get
			{
				return (bool)(ViewState[ForceRenderLabelKey] ?? false);
			}
			set
			{
				ViewState[ForceRenderLabelKey] = value;
			}
		}
		
		internal object InnerValue
		{
			get
			{
				return ViewState[InnerValueKey];
			}
			set
			{
				ViewState[InnerValueKey] = value;
			}
		}
		
		/// <summary>
		/// 将该控件的内容呈现到指定的编写器。此信息用于客户端发布服务器。
		/// </summary>
		/// <param name="writer">要写入的 <see cref="HtmlTextWriter"/> 的输出。</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Base rendering emits the label only for non-empty Text, so Text holds the
			// placeholder for this one render. The finally block resets it even if rendering
			// throws, so the placeholder does not remain in Text afterwards.
			if (ForceRenderLabel && string.IsNullOrEmpty(Text))
			{
				Text = DummyText;
				try
				{
					base.Render(HtmlTextWriterFilter.CreateWriter(writer, IgnoreValues));
				}
				finally
				{
					Text = string.Empty;
				}
				return;
			}
			base.Render(writer);
		}
		
		/// <summary>
		/// 引发 <see cref="E:System.Web.UI.Control.PreRender"/> 事件。<see cref="E:System.Web.UI.Control.PreRender"/> 即将发生在将来的某一时段，这可以用于处理更新稍后的数据绑定和任何最终更改控件在呈现输出的内容。
		/// </summary>
		/// <remarks>如果重写了 <see cref="M:System.Web.UI.Control.OnPreRender(System.EventArgs)"/> 方法，则确保在方法的最后调用 <see cref="M:System.Web.UI.Control.OnPreRender(System.EventArgs)"/> 的基实现。</remarks>
		/// <param name="e">包含事件数据的 <see cref="T:System.EventArgs"/>。</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientScriptUtility.RegisterJQuery();
			// The block is registered under one type and key, so it is emitted once per page
			// however many radio buttons there are. The function walks the given element, or every
			// radio input when given null. It sets the disabled property of the element named in
			// relationcontrol to the opposite of checked; for example, an unchecked radio with
			// relationcontrol="txtA" disables #txtA.
			Page.ClientScript.RegisterClientScriptBlock(typeof(RadioButton), FunctionClientScriptBlockKey,
				"function " + ChangedFunctionName + "(element) {\r\n"
				+ "    jQuery(element || 'input:radio').each(function () {\r\n"
				+ "        var t = jQuery(this);\r\n"
				+ "        var r = t.attr('" + RelationControlAttributeName + "');\r\n"
				+ "        if (r !== undefined) {\r\n"
				+ "            jQuery('#' + r).prop('disabled', !t.prop('checked'));\r\n"
				+ "        }\r\n"
				+ "    });\r\n"
				+ "}\r\n"
				+ "jQuery(document).ready(function($) {\r\n"
				+ "    " + ChangedFunctionName + "(null);\r\n"
				+ "});\r\n"
			, true);
		}
		
		/// <summary>
		/// 将 HTML 服务器控件内容添加到要添加到输出的特性的集合中。
		/// </summary>
		/// <param name="writer">类型
		///   <see cref="T:System.Web.UI.HtmlTextWriter"/> 表示要向客户端写入 HTML 内容的输出流。</param>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (!string.IsNullOrEmpty(RelationControl))
			{
				// RelationControl holds a server ID looked up relative to this control; its
				// ClientID is written because the client script selects by id.
				HtmlTextWriterWrapper.AddAttribute(Page.ClientScript, this.ClientID, RelationControlAttributeName,
					WebUtility.FindControl<Control>(this, RelationControl).ClientID);
			}
			// Each click re-evaluates the related controls of all radio buttons, so a button that became unchecked is updated too.
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "javascript:" + ChangedFunctionName + "(null);");
		}
	}
}
