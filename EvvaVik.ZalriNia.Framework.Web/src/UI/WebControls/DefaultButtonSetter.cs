using System;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Web.UI;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// Sets the default button for the current page.
	/// </summary>
	[ControlInitializerTarget, WebDescription("Description_DefaultButtonSetter"), Themeable(false)]
	[ToolboxData("<{0}:DefaultButtonSetter runat=\"server\" DefaultButton=\"Button1\"/>")]
	[PersistChildren(false), ParseChildren(true), DefaultProperty("DefaultButton"), ControlValueProperty("DefaultButton")]
	public class DefaultButtonSetter : Control
	{
		/// <summary>
		/// Name of the default button.
		/// </summary>
		private const string DefaultButtonKey = "DefaultButton";

		/// <summary>
		/// Checks whether the default button needs to be set.
		/// </summary>
		private bool requiresDefaultButton;

		/// <summary>
		/// Checks that the object is initialized before <see cref="M:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.DefaultButtonSetter.OnPreRender(System.EventArgs)"/>.
		/// </summary>
		private bool preRendered;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.DefaultButtonSetter"/> class.
		/// </summary>
		public DefaultButtonSetter()
		{
			// Applies externally configured property values before markup or code can set them.
			ControlInitializer.ApplyProperties(this);
		}

		/// <summary>
		/// Gets or sets the name of the default button.
		/// </summary>
		/// <value>
		/// The identifier of the button control.
		/// </value>
		[DefaultValue(""), WebDescription("Description_DefaultButtonSetter_DefaultButton"), WebCategory("Behavior"), Themeable(false)]
		public virtual string DefaultButton
		{
			get
			{
				return (string)(ViewState[DefaultButtonKey] ?? string.Empty);
			}

			set
			{
				if (value == null)
				{
					// Null is stored as empty so the getter never returns null and the page's
					// default button gets cleared.
					value = string.Empty;
				}

				ViewState[DefaultButtonKey] = value;

				// Before pre-render this only marks the button for setup; after pre-render it is
				// applied at once.
				RequiresDefaultButton = true;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the default button needs to be set.
		/// </summary>
		/// <value>
		/// <c>true</c> if the default button needs to be set; otherwise, <c>false</c>.
		/// </value>
		protected virtual bool RequiresDefaultButton
		{
			get
			{
				return requiresDefaultButton;
			}

			set
			{
				// After pre-render no later pass would apply a deferred flag, so the button is set
				// now; callbacks keep the flag instead.
				if (value && preRendered && (Page != null) && !Page.IsCallback)
				{
					requiresDefaultButton = true;
					EnsureDefaultButton();
				}
				else
				{
					requiresDefaultButton = value;
				}
			}
		}

		/// <summary>
		/// Invokes the <see cref="EnsureDefaultButton"/> method during page initialization.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			EnsureDefaultButton();
		}

		/// <summary>
		/// Invokes the <see cref="EnsureDefaultButton"/> method during the page pre-rendering.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			preRendered = true;

			EnsureDefaultButton();

			base.OnPreRender(e);
		}

		/// <summary>
		/// Loads the control's state by viewing the control.
		/// </summary>
		/// <param name="savedState">State of the control.</param>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);

			if (ViewState[DefaultButtonKey] != null)
			{
				// A value restored from view state must be applied again, because the form's
				// default button is set anew on each request.
				RequiresDefaultButton = true;
			}
		}

		/// <summary>
		/// Specifies a default button for the current page if the <see cref="RequiresDefaultButton"/> property value is set as True.
		/// </summary>
		protected virtual void EnsureDefaultButton()
		{
			if (!RequiresDefaultButton)
			{
				return;
			}

			SetupDefaultButton();
		}

		/// <summary>
		/// Specifies a default button for the current page.
		/// </summary>
		protected virtual void SetupDefaultButton()
		{
			// A hidden setter keeps the flag set, so the button is applied once the setter becomes
			// visible before pre-render.
			if (!Visible)
			{
				return;
			}

			string defaultButtonId = DefaultButton;

			// The flag stays set when there is no form, so a later call can still apply the
			// button.
			if ((Page == null) || (Page.Form == null))
			{
				return;
			}

			if (string.IsNullOrEmpty(defaultButtonId))
			{
				// An empty DefaultButton clears the form's default button.
				Page.Form.DefaultButton = null;
			}
			else
			{
				Control control = FindControl(defaultButtonId);

				// A hidden target leaves the flag set, so the setup is tried again at pre-render.
				if ((control != null) && !control.Visible)
				{
					return;
				}

				// The id is resolved within this control's naming container; when it is not found,
				// the raw id is passed on unchanged.
				Page.Form.DefaultButton = (control == null) ? defaultButtonId : control.UniqueID;
			}

			RequiresDefaultButton = false;
		}
	}
}
