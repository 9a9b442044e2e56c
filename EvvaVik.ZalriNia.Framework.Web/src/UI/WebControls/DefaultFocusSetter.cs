using System;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Web.UI;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// Sets the default focuse for the current page.
	/// </summary>
	[ControlInitializerTarget, WebDescription("Description_DefaultFocusSetter"), Themeable(false)]
	[ToolboxData("<{0}:DefaultFocusSetter runat=\"server\" DefaultFocus=\"TextBox1\"/>")]
	[PersistChildren(false), ParseChildren(true), DefaultProperty("DefaultFocus"), ControlValueProperty("DefaultFocus")]
	public class DefaultFocusSetter : Control
	{
		/// <summary>
		/// This control uses the startup script.
		/// </summary>
		private const string StartupScriptKey = "Startup";

		/// <summary>
		/// Name of the default focus.
		/// </summary>
		private const string DefaultFocusKey = "DefaultFocus";

		/// <summary>
		/// Stores whether the default focus is set.
		/// </summary>
		private const string EnabledKey = "Enabled";

		/// <summary>
		/// Checks whether the default focus needs to be set.
		/// </summary>
		private bool requiresDefaultFocus;

		/// <summary>
		/// Checks that the object is initialized before <see cref="M:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.DefaultFocusSetter.OnPreRender(System.EventArgs)"/>.
		/// </summary>
		private bool preRendered;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.DefaultFocusSetter"/> class.
		/// </summary>
		public DefaultFocusSetter()
		{
			// Applies externally configured property values before markup or code can set them.
			ControlInitializer.ApplyProperties(this);
		}

		/// <summary>
		/// Gets or sets the name of the default focus.
		/// </summary>
		/// <value>
		/// The identifier of the control on which to set the focus.
		/// </value>
		[DefaultValue(""), Themeable(false), WebDescription("Description_DefaultFocusSetter_DefaultFocus"), WebCategory("Behavior")]
		public virtual string DefaultFocus
		{
			get
			{
				return (string)(ViewState[DefaultFocusKey] ?? string.Empty);
			}

			set
			{
				if (value == null)
				{
					// Null is stored as empty, which clears the form's default focus.
					value = string.Empty;
				}

				ViewState[DefaultFocusKey] = value;

				RequiresDefaultFocus = true;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the default focus is set.
		/// </summary>
		[DefaultValue(true), Themeable(false), WebDescription("Description_Enabled"), WebCategory("Behavior")]
		[System.ComponentModel.Bindable(true)]
		public virtual bool Enabled
		{
			get
			{
				// A missing entry reads as true, so focus is set by default.
				return (bool)(ViewState[EnabledKey] ?? true);
			}

			set
			{
				ViewState[EnabledKey] = value;

				if (value)
				{
					// Only enabling re-triggers setup; disabling leaves the current form focus as
					// it is.
					RequiresDefaultFocus = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the default focus needs to be set.
		/// </summary>
		/// <value>
		/// <c>true</c> if default focus needs to be set; otherwise, <c>false</c>.
		/// </value>
		protected virtual bool RequiresDefaultFocus
		{
			get
			{
				return requiresDefaultFocus;
			}

			set
			{
				// After pre-render no later pass would apply a deferred flag, so focus is set now;
				// callbacks keep the flag instead.
				if (value && preRendered && (Page != null) && !Page.IsCallback)
				{
					requiresDefaultFocus = true;
					EnsureDefaultFocus();
				}
				else
				{
					requiresDefaultFocus = value;
				}
			}
		}

		/// <summary>
		/// Invokes the <see cref="EnsureDefaultFocus"/> method during page initialization.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			EnsureDefaultFocus();
		}

		/// <summary>
		/// Invokes the <see cref="EnsureDefaultFocus"/> method during page pre-rendering.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			preRendered = true;

			EnsureDefaultFocus();

			base.OnPreRender(e);
		}

		/// <summary>
		/// Specifies a default focus for the current page if the <see cref="RequiresDefaultFocus"/> property value is set as True.
		/// </summary>
		protected virtual void EnsureDefaultFocus()
		{
			if (!RequiresDefaultFocus)
			{
				return;
			}

			SetupDefaultFocus();
		}

		/// <summary>
		/// Specifies a default focus for the current page.
		/// </summary>
		protected virtual void SetupDefaultFocus()
		{
			string defaultFocusId = DefaultFocus;

			if ((Page == null) || (Page.Form == null))
			{
				return;
			}

			// When disabled, hidden or inside a disabled ancestor, the flag stays set, so focus is
			// applied if this changes before pre-render.
			if (!Enabled || !Visible || !WebUtility.IsEnabled(this))
			{
				return;
			}

			if (string.IsNullOrEmpty(defaultFocusId))
			{
				Page.Form.DefaultFocus = null;
			}
			else
			{
				Control control = FindControl(defaultFocusId);

				// The client id is used because the form's default focus is looked up in the
				// browser DOM; an id that is not found is passed on as given.
				Page.Form.DefaultFocus = (control == null) ? defaultFocusId : control.ClientID;
			}

			// The fixed key registers the script once per page, no matter how many setters there
			// are. Inside a frame it replaces the auto-focus function, falling back to the first
			// focusable child and ignoring errors from focus().
			Page.ClientScript.RegisterStartupScript(typeof(DefaultFocusSetter), StartupScriptKey,
@"if (parent != window && typeof(WebForm_AutoFocus) == 'function' && __nonMSDOMBrowser) {
    WebForm_AutoFocus = function(focusId) {
        var targetControl = document.getElementById(focusId);
        var focused = targetControl;
        if (targetControl && (!WebForm_CanFocus(targetControl)) ) {
            focused = WebForm_FindFirstFocusableChild(targetControl);
        }
        if (focused) {
            try {
                focused.focus();
                if (window.__smartNav) {
                    window.__smartNav.ae = focused.id;
                }
            }
            catch (e) {
            }
        }
    };
}",
				true);

			RequiresDefaultFocus = false;
		}
	}
}
