/*
 * Extends the platform compare validator so its ErrorMessage can be rebuilt from
 * ErrorMessageFormatString. The format receives ControlNameToValidate, CompareNameToValidate and
 * ValueToCompare as its three arguments, in that order. The message is built at OnInit and at
 * OnPreRender. It is built again whenever RequiresErrorMessage is set, or whenever ValueToCompare
 * differs from the value used last time. Setting any of the three name or format properties sets
 * that flag. After PreRender, outside callbacks, setting the flag rebuilds at once.
 * AffectedByAncestors makes Enabled also depend on the ancestors' enabled state.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using Resources=EvvaVik.ZalriNia.Framework.Web.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
  /// <summary>
  /// 提供<see cref="System.Web.UI.WebControls.CompareValidator"/>类的易于扩展版本。
  /// </summary>
  /// <remarks>
  /// 该控件验证两个控件的内容兼容性。 <see cref="CompareValidator"/>控件是<see cref="BaseValidator"/>类的验证控件。
  /// <para><see cref="CompareValidator"/>控件将控件中输入的值与另一个控件中的值进行比较。</para>
  /// <para>除字符串比较外,<see cref="CompareValidator"/>控件还非常有用：比较日期、数字、类似于日期和数字样式的字符串，例如，10/10/01/\d \d/\d \d/\d \d。</para>
  /// <para><see cref="CompareValidator"/>控件支持使用控件当前区域设置所需日期和数字格式的错误检测。自动日期和数字格式检测取决于构建<see cref="Thread.CurrentCulture"/>。如果日期格式错误或不匹配，用户将收到一个错误。</para>
  /// </remarks>
  [WebDescriptionAttribute("Description_CompareValidator")]
  [ControlInitializerTarget()]
  public class CompareValidator : System.Web.UI.WebControls.CompareValidator {
    private const string AffectedByAncestorsKey="AffectedByAncestors";
    private const string ErrorMessageFormatStringKey="ErrorMessageFormatString";
    private const string ControlNameToValidateKey="ControlNameToValidate";
    private const string CompareNameToValidateKey="CompareNameToValidate";

    bool requiresErrorMessage;
    /// <summary>
    /// ValueToCompare as it was at the last build; a different current value triggers a rebuild
    /// even when the flag is clear.
    /// </summary>
    string currentValueToCompare;
    /// <summary>
    /// Set in OnPreRender; from then on a message change must be applied immediately rather than
    /// waiting for PreRender.
    /// </summary>
    bool preRendered;

    /// <summary>
    /// 初始化<see cref="CompareValidator"/>的新实例。
    /// </summary>
    public CompareValidator() {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 指定一个值，表示如果可视层次（存在，可见）存在当前控件的任意父控件满足他们的前提条件，那么控件是否会参与到验证中。
    /// </summary>
    [DefaultValue(false)]
    [System.Web.UI.Themeable(false)]
    [WebCategory("Behavior")]
    [WebDescription("Description_AllowBlank")]
    public bool AffectedByAncestors {
      get {
        // Stored in view state, so the choice persists across postbacks; it is false when never
        // set.
        return (bool)(ViewState[AffectedByAncestorsKey]??false);
      }
      set {
        ViewState[AffectedByAncestorsKey]=value;
      }
    }

    /// <summary>
    /// 指定一个值，表示<see cref="BaseValidator.ErrorMessage"/>字符串的格式。
    /// </summary>
    /// <seealso cref="ErrorMessageFormatString"/>
    [DefaultValue("")]
    [System.Web.UI.Themeable(false)]
    [Localizable(true)]
    [WebCategory("Appearance")]
    [WebDescription("Description_ErrorMessageFormatString")]
    public string ErrorMessageFormatString {
      get {
        return (string)(ViewState[ErrorMessageFormatStringKey]??string.Empty);
      }
      set {
        if(ErrorMessageFormatString==value) {
          return;
        }
        ViewState[ErrorMessageFormatStringKey]=value;

        // Each setter marks the message stale only on a real change. The rebuild then happens now,
        // after PreRender, or at the next PreRender.
        RequiresErrorMessage=true;
      }
    }

    /// <summary>
    /// 指定控件要验证的属性。
    /// </summary>
    [DefaultValue("")]
    [System.Web.UI.Themeable(false)]
    [Localizable(true)]
    [WebCategory("Appearance")]
    [WebDescription("Description_ControlNameToValidate")]
    public virtual string ControlNameToValidate {
      get {
        return (string)(ViewState[ControlNameToValidateKey]??string.Empty);
      }
      set {
        if(ControlNameToValidate==value) {
          return;
        }
        ViewState[ControlNameToValidateKey]=value;

        RequiresErrorMessage=true;
      }
    }

    /// <summary>
    /// 获取或设置关联到<see cref="CompareValidator"/>的<see cref="CompareValidator.ControlToCompare"/>的名称。
    /// </summary>
    [Localizable(true)]
    [System.Web.UI.Themeable(false)]
    [DefaultValue("")]
    [WebCategory("Appearance")]
    [WebDescription("Description_CompareNameToValidate")]
    public virtual string CompareNameToValidate {
      get {
        return (string)(ViewState[CompareNameToValidateKey]??string.Empty);
      }
      set {
        if(CompareNameToValidate==value) {
          return;
        }
        ViewState[CompareNameToValidateKey]=value;

        RequiresErrorMessage=true;
      }
    }

    /// <summary>
    /// 指示是否支持 HTML 4DISABLED 属性。
    /// </summary>
    public override bool SupportsDisabledAttribute {
      get {
        // When ancestors count, the disabled attribute is not reported as supported.
        return !AffectedByAncestors&&base.SupportsDisabledAttribute;
      }
    }

    /// <summary>
    /// 表示<see cref="WebControl"/>属性支持。 
    /// </summary>
    public override bool Enabled {
      get {
        // With AffectedByAncestors on, the validator is enabled only if both its own flag and
        // IsEnabled allow it. IsEnabled also checks the containing controls.
        return base.Enabled&&(!AffectedByAncestors||IsEnabled);
      }
      set {
        base.Enabled=value;
      }
    }

    /// <summary>
    /// 表示需要重新生成错误消息的值。
    /// </summary>
    protected virtual bool RequiresErrorMessage {
      get {
        return requiresErrorMessage;
      }
      set {
        // Rebuilding here covers changes made after PreRender; during callbacks, or before
        // PreRender, only the flag is stored. The false that BuildErrorMessage sets takes the else
        // branch, so there is no loop.
        if(value&&preRendered&&Page!=null&&!Page.IsCallback) {
          requiresErrorMessage=true;
          EnsureErrorMessage();
        } else {
          requiresErrorMessage=value;
        }
      }
    }

    /// <summary>
    /// 重载初始化控件。
    /// </summary>
    /// <param name="e"><see cref="EventArgs"/>的实例。</param>
    protected override void OnInit(EventArgs e) {
      base.OnInit(e);

      // Gives the message a first build early, so ErrorMessage is ready before later page events
      // read it.
      EnsureErrorMessage();
    }

    /// <summary>
    /// 允许在控件在当前输出页面之前执行finalization过程，以便修改数据或生成内容。
    /// </summary>
    /// <param name="e"><see cref="EventArgs"/>的实例。</param>
    protected override void OnPreRender(EventArgs e) {
      // Set before the build, so setters called from now on rebuild immediately.
      preRendered=true;
      EnsureErrorMessage();

      base.OnPreRender(e);
    }

    /// <summary>
    /// 确保创建错误消息。
    /// </summary>
    protected virtual void EnsureErrorMessage() {
      // Rebuild if flagged, or if ValueToCompare changed since the last build.
      if(RequiresErrorMessage||!Equals(currentValueToCompare,ValueToCompare)) {
        BuildErrorMessage();
      }
    }

    /// <summary>
    /// 创建错误消息。
    /// </summary>
    protected virtual void BuildErrorMessage() {
      string format=ErrorMessageFormatString;
      // Without a format, ErrorMessage is left as set. The stale flag stays on, so each later
      // check tries again.
      if(string.IsNullOrEmpty(format)) {
        return;
      }

      string value=ValueToCompare;
      // Example: format "{0} must match {1} ({2})" with names "Password" and "Confirm" and value
      // "x" gives "Password must match Confirm (x)".
      ErrorMessage=Utility.Format(format,ControlNameToValidate,CompareNameToValidate,value);

      // Clearing the flag and storing the compared value together stops EnsureErrorMessage from
      // rebuilding until one of them changes.
      RequiresErrorMessage=false;
      currentValueToCompare=value;
    }
  }
}
