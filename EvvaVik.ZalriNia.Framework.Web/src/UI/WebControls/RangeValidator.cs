using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 检查输入控件中的当前值是否在给定的上下界之间。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_RangeValidator")]
	public class RangeValidator : System.Web.UI.WebControls.RangeValidator
	{
		private const string AffectedByAncestorsKey = "AffectedByAncestors";
		private const string ErrorMessageFormatStringKey = "ErrorMessageFormatString";
		private const string ControlNameToValidateKey = "ControlNameToValidate";
		
		/// <summary>
		/// Set when the format string or display name changes, so the message is rebuilt before
		/// rendering.
		/// </summary>
		private bool requiresErrorMessage;
		
		/// <summary>
		/// The bounds last formatted into ErrorMessage; a change to MinimumValue or MaximumValue
		/// also triggers a rebuild.
		/// </summary>
		private string currentMinimumValue;
		
		private string currentMaximumValue;
		
		/// <summary>
		/// After PreRender nothing else calls EnsureErrorMessage, so later changes must rebuild
		/// immediately.
		/// </summary>
		private bool preRendered;

		/// <overloads>更新 <see cref="RangeValidator"/> 控件的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="RangeValidator"/> 控件的新实例。
		/// </summary>
		public RangeValidator()
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 获取或设置一个值，它指示 <see cref="RangeValidator"/> 控件的状态是否受其容器控件（如果有）状态的影响。
		/// </summary>
		/// <remarks>可用值有 <c>true</c> 和 <c>false</c>。默认为 <c>false</c>。</remarks>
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
		///		<item>{1} ——最小有效值。</item>
		///		<item>{2} ——最大有效值。</item>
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
		/// 获取对禁用控件时是否发出 <see langword="disabled" />HTML 属性的指示。
		/// </summary>
		/// <returns>该属性默认为 <c>false</c>。</returns>
		public override bool SupportsDisabledAttribute
		{
			get
			{
				// When the validator follows its container, no disabled attribute is emitted,
				// leaving enablement to the computed Enabled value.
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
				// With AffectedByAncestors, the validator counts as disabled whenever a container
				// is disabled, even if its own Enabled was set to true.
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
				// Past PreRender the message is rebuilt at once. Callbacks are skipped, and before
				// PreRender only the flag is kept, to be handled in OnPreRender.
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
			// Builds the message from properties already set in markup.
			EnsureErrorMessage();
		}
		
		/// <summary>
		/// 引发 <see cref="E:System.Web.UI.Control.PreRender"/> 事件。
		/// </summary>
		/// <param name="e"><see cref="System.EventArgs"/> 类的 EventArgs 对象。</param>
		protected override void OnPreRender(EventArgs e)
		{
			// Must be set before the base PreRender runs so later property changes rebuild the
			// message directly.
			preRendered = true;
			
			EnsureErrorMessage();
			
			base.OnPreRender(e);
		}

		/// <summary>
		/// 确保已设置 <see cref="P:System.Web.UI.WebControls.BaseValidator.ErrorMessage"/>。
		/// </summary>
		protected virtual void EnsureErrorMessage()
		{
			// Rebuilds when flagged, or when a bound differs from the one last formatted; for
			// example MaximumValue changing from 10 to 20 rebuilds without the flag.
			if (!RequiresErrorMessage && object.Equals(currentMinimumValue, MinimumValue) && object.Equals(currentMaximumValue, MaximumValue))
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
		///		<item>{1} ——<see cref="P:System.Web.UI.WebControls.RangeValidator.MinimumValue"/> 的值。</item>
		///		<item>{2} ——<see cref="P:System.Web.UI.WebControls.RangeValidator.MaximumValue"/> 的值。</item>
		///		</list>
		/// </remarks>
		protected virtual void BuildErrorMessage()
		{
			string format = ErrorMessageFormatString;
			
			// With no format string, ErrorMessage is left unchanged and the flag stays set.
			if (string.IsNullOrEmpty(format))
			{
				return;
			}
			
			string currentMinimumValue = this.MinimumValue;
			string currentMaximumValue = this.MaximumValue;
			// For example the format "{0} must be between {1} and {2}" with name Age and bounds 1
			// and 99 gives "Age must be between 1 and 99".
			this.ErrorMessage = Utility.Format(format, this.ControlNameToValidate, currentMinimumValue, currentMaximumValue);
			
			// Cleared only after a successful build, so a failed format leaves the rebuild
			// pending.
			RequiresErrorMessage = false;
			this.currentMinimumValue = currentMinimumValue;
			this.currentMaximumValue = currentMaximumValue;
		}
	}
}
