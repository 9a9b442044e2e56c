/*
 * Extends the required field validator with an AllowBlank mode, a format-based error message and
 * an option to follow the enabled state of its ancestors. With AllowBlank, the value is compared
 * to InitialValue without trimming, both on the server in EvaluateIsValid and on the client. On
 * the client, a registered script swaps the standard evaluation function for one that checks the
 * allowblank attribute. The error message is rebuilt from ErrorMessageFormatString and
 * ControlNameToValidate whenever RequiresErrorMessage is raised: at Init, at PreRender, or at once
 * when a property changes after PreRender.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 让必需字段验证与其他验证控件一起工作，并允许其它控件充满由所需的字段所占的空间。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_RequiredFieldValidator")]
	public class RequiredFieldValidator : System.Web.UI.WebControls.RequiredFieldValidator
	{
		private const string HookClientScriptBlockKey = "Hook";
		private const string EvaluationFunctionName = "__EvvaVik_ZalriNia_Framework_Web_UI_WebControls_RequiredFieldValidatorEvaluateIsValidEx";
		private const string AffectedByAncestorsKey = "AffectedByAncestors";
		private const string AllowBlankKey = "AllowBlank";
		private const string ErrorMessageFormatStringKey = "ErrorMessageFormatString";
		private const string ControlNameToValidateKey = "ControlNameToValidate";
		private const string EvaluationFunctionAttributeName = "evaluationfunction";
		private const string AllowBlankAttributeName = "allowblank";
		
		/// <summary>
		/// Raised when a property that feeds the message changes; it is cleared only after a
		/// message is actually built.
		/// </summary>
		private bool requiresErrorMessage;
		
		/// <summary>
		/// True from OnPreRender onward; after that, raising RequiresErrorMessage rebuilds the
		/// message immediately instead of waiting.
		/// </summary>
		private bool preRendered;

		/// <overloads>更新 <see cref="RequiredFieldValidator"/> 控件的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="RequiredFieldValidator"/> 控件的新实例。
		/// </summary>
		public RequiredFieldValidator()
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 获取或设置一个值，它指示 <see cref="RequiredFieldValidator"/> 控件的状态是否受其容器控件（如果有）状态的影响。
		/// </summary>
		/// <value>
		/// 可用值有 <c>true</c> 和 <c>false</c>。默认为 <c>false</c>。
		/// </value>
		[WebCategory("Behavior"),
		DefaultValue(false),
		WebDescription("Description_AllowBlank"),
		Themeable(false)]
		public bool AffectedByAncestors
		{
			get
			{
				return (bool)(ViewState[AffectedByAncestorsKey] ?? false);
			}
			set
			{
				ViewState[AffectedByAncestorsKey] = value;
			}
		}

		/// <summary>
		/// 获取或设置当输入非法时所显示给用户的错误信息格式。
		/// </summary>
		/// <remarks><para>占位符说明：</para>
		///		<list type="bullet">
		///		<item>{0} ——输入控件的显示名称。</item>
		///		</list>
		/// </remarks>
		[Localizable(true),
		WebCategory("Appearance"),
		DefaultValue(""),
		WebDescription("Description_ErrorMessageFormatString"),
		Themeable(false)]
		public string ErrorMessageFormatString
		{
			get
			{
				return ViewState[ErrorMessageFormatStringKey] as string ?? string.Empty;
			}
			set
			{
				if (this.ErrorMessageFormatString == value)
				{
					return;
				}
				ViewState[ErrorMessageFormatStringKey] = value;
				
				RequiresErrorMessage = true;
			}
		}
		
		/// <summary>
		/// 获取或设置被验证控件的标识。
		/// </summary>
		/// <returns>被验证控件的标识。 默认值为 <see cref="F:System.String.Empty"/>。</returns>
		[Localizable(true),
		WebCategory("Appearance"),
		DefaultValue(""),
		WebDescription("Description_ControlNameToValidate"),
		Themeable(false)]
		public virtual string ControlNameToValidate
		{
			get
			{
				return ViewState[ControlNameToValidateKey] as string ?? string.Empty;
			}
			set
			{
				if (this.ControlNameToValidate == value)
				{
					return;
				}
				ViewState[ControlNameToValidateKey] = value;
				
				RequiresErrorMessage = true;
			}
		}

		/// <summary>
		/// 获取或设置被验证控件是否可以为空或无变化数据。
		/// </summary>
		/// <value>
		/// 可用值有 <c>true</c> 和 <c>false</c>。默认为 <c>false</c>。
		/// </value>
		[WebCategory("Appearance"),
		DefaultValue(false),
		WebDescription("Description_AllowBlank"),
		Themeable(false)]
		public bool AllowBlank
		{
			get
			{
				return (bool)(ViewState[AllowBlankKey] ?? false);
			}
			set
			{
				ViewState[AllowBlankKey] = value;
			}
		}
		
		/// <summary>
		/// 获取对禁用控件时是否发出 <see langword="disabled" />HTML 属性的指示。
		/// </summary>
		/// <returns>该属性默认为 <c>false</c>。</returns>
		public override bool SupportsDisabledAttribute
		{
			get
			{
				return !AffectedByAncestors && base.SupportsDisabledAttribute;
			}
		}
		
		/// <summary>
		/// 获取或设置一个值，该值指示是否将已启用的控件输出到呈现的 HTML 文本中。
		/// </summary>
		/// <remarks>该属性默认为 <c>true</c>。 
		///		<note type="caution">尽管在 ASP.NET 服务器控件上将 <see cref="Enabled"/> 属性设置为 <c>false</c>
		///		将会生成与客户端 HTML 元素中的 <see langword="disabled" />
		///		属性等效的内容，但您应了解此行为因浏览器而异。 </note>
		///
		///	因此，在代码中使用 <see cref="Enabled"/> 属性之前，
		///	您应考虑到程序集可能的目标浏览器。
		///	</remarks>
		public override bool Enabled
		{
			get
			{
				// IsEnabled also reflects disabled ancestors, so with AffectedByAncestors a
				// validator inside a disabled container reports itself disabled even if its own
				// Enabled was never set to false.
				return base.Enabled && (!AffectedByAncestors || IsEnabled);
			}
			set
			{
				base.Enabled = value;
			}
		}
		
		/// <summary>
		/// 获取或设置用于标识错误信息文本是否应该送至指定的控件的值。
		/// </summary>
		protected virtual bool RequiresErrorMessage
		{
			get
			{
				return requiresErrorMessage;
			}
			set
			{
				// During callbacks, or before PreRender, only the flag is stored, and OnInit or
				// OnPreRender builds the message later. BuildErrorMessage sets the flag back to
				// false, which takes the else branch, so the immediate rebuild does not recurse.
				if (value && preRendered && Page != null && !Page.IsCallback)
				{
					requiresErrorMessage = true;
					EnsureErrorMessage();
				}
				else
				{
					requiresErrorMessage = value;
				}
			}
		}
		
		/// <summary>
		/// 引发 <see cref="E:System.Web.UI.Control.Init"/> 事件。<see cref="E:System.Web.UI.Control.Init"/> 指示服务器控件被初始化，这是位的第一步在其生命周期。
		/// </summary>
		/// <param name="e">包含事件数据的 <see cref="T:System.EventArgs"/>。</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			EnsureErrorMessage();
		}
		
		/// <summary>
		/// 引发 <see cref="E:System.Web.UI.Control.PreRender"/> 事件。
		/// </summary>
		/// <param name="e"><see cref="System.EventArgs"/> 类的 EventArgs 对象。</param>
		protected override void OnPreRender(EventArgs e)
		{
			// This is set before EnsureErrorMessage and base.OnPreRender, so any change from here
			// on rebuilds the message at once.
			preRendered = true;
			
			EnsureErrorMessage();
			
			base.OnPreRender(e);
			
			if (AllowBlank)
			{
				ClientScriptUtility.RegisterJQuery();
				// Keyed by type and key, so the block is emitted once per page. It saves the
				// standard RequiredFieldValidatorEvaluateIsValid in a variable and, on document
				// ready, points that global name at the wrapper. The wrapper compares the
				// untrimmed value with initialvalue when allowblank is the string 'true', and
				// otherwise calls the saved function.
				Page.ClientScript.RegisterClientScriptBlock(typeof(RequiredFieldValidator), HookClientScriptBlockKey,
					"var __EvvaVik_ZalriNia_Framework_Web_UI_WebControls_RequiredFieldValidatorEvaluateIsValid;\r\n"
					+ "function " + EvaluationFunctionName + "(val) {\r\n"
					+ "    if (typeof(val." + AllowBlankAttributeName + ") == 'string' && val." + AllowBlankAttributeName + " == 'true') {\r\n"
					+ "        return ValidatorGetValue(val.controltovalidate) != val.initialvalue;\r\n"
					+ "    }\r\n"
					+ "    return __EvvaVik_ZalriNia_Framework_Web_UI_WebControls_RequiredFieldValidatorEvaluateIsValid(val);\r\n"
					+ "};\r\n"
					+ "jQuery(document).ready(function($) {\r\n"
					+ "    if (typeof(RequiredFieldValidatorEvaluateIsValid) == 'function') {\r\n"
					+ "        __EvvaVik_ZalriNia_Framework_Web_UI_WebControls_RequiredFieldValidatorEvaluateIsValid = RequiredFieldValidatorEvaluateIsValid;\r\n"
					+ "        RequiredFieldValidatorEvaluateIsValid = " + EvaluationFunctionName + ";\r\n"
					+ "    }\r\n"
					+ "});\r\n"
				, true);
			}
		}
		
		/// <summary>
		/// 将 HTML 服务器控件内容添加到要添加到输出的特性的集合中。
		/// </summary>
		/// <param name="writer">类型
		///   <see cref="T:System.Web.UI.HtmlTextWriter"/> 表示要向客户端写入 HTML 内容的输出流。</param>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (!AllowBlank)
			{
				return;
			}
			System.Web.UI.Page page = Page;
			if (page == null)
			{
				return;
			}
			string clientID = ClientID;
			// The base call can register its own evaluationfunction expando; removing it first
			// leaves the client with only the wrapper's name.
			ClientScriptUtility.RemoveExpandoAttribute(page.ClientScript, clientID, EvaluationFunctionAttributeName);
			HtmlTextWriterWrapper.AddAttribute(page.ClientScript, clientID, EvaluationFunctionAttributeName, EvaluationFunctionName);
			HtmlTextWriterWrapper.AddAttribute(page.ClientScript, clientID, AllowBlankAttributeName, AllowBlank, AllowBlank);
		}
		
		/// <summary>
		/// 求被验证控件的输入是否合法。
		/// </summary>
		/// <returns>输入合法则返回 <c>true</c>，否则返回 <c>false</c>；如果要验证的数据值为空，则返回 <c>true</c>。</returns>
		protected override bool EvaluateIsValid()
		{
			string controlValue = this.GetControlValidationValue(this.ControlToValidate);
			if (controlValue == null)
			{
				// A value that cannot be read counts as valid.
				return true;
			}
			// Without AllowBlank, both sides are trimmed: with InitialValue "", an input of "  "
			// trims to "" and fails. With AllowBlank, the same input differs from "" and passes,
			// matching the client wrapper.
			if (!AllowBlank)
			{
				return !controlValue.Trim().Equals(InitialValue.Trim());
			}
			return !controlValue.Equals(InitialValue);
		}

		/// <summary>
		/// 确保已设置 <see cref="P:System.Web.UI.WebControls.BaseValidator.ErrorMessage"/>。
		/// </summary>
		protected virtual void EnsureErrorMessage()
		{
			// Called from OnInit, OnPreRender and the RequiresErrorMessage setter. It does nothing
			// unless a property change, or an earlier build that produced no message, has left the
			// flag raised.
			if (!RequiresErrorMessage)
			{
				return;
			}
			BuildErrorMessage();
		}
		
		/// <summary>
		/// 重建 <see cref="P:System.Web.UI.WebControls.BaseValidator.ErrorMessage"/>。
		/// </summary>
		/// <remarks>占位符说明：
		///		<list type="bullet">
		///		<item>{0} ——<see cref="P:System.Web.UI.WebControls.BaseValidator.ControlToValidate"/> 的显示名称。</item>
		///		</list>
		/// </remarks>
		protected virtual void BuildErrorMessage()
		{
			string format = ErrorMessageFormatString;
			
			if (string.IsNullOrEmpty(format))
			{
				// An empty format leaves ErrorMessage as it was and keeps the flag raised, so a
				// later EnsureErrorMessage call tries again.
				return;
			}
			
			// Only ControlNameToValidate is passed, so {0} is the only placeholder given a value,
			// and it is the display name rather than ControlToValidate.
			this.ErrorMessage = Utility.Format(format, this.ControlNameToValidate);
			
			RequiresErrorMessage = false;
		}
	}
}
