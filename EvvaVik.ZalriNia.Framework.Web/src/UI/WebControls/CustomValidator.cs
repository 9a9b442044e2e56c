using System;
using System.ComponentModel;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// Extends the base class that performs a custom validation.
	/// </summary>
	[ControlInitializerTarget, WebDescription("Description_CustomValidator")]
	public class CustomValidator : System.Web.UI.WebControls.CustomValidator
	{
		/// <summary>
		/// Use this property of a control in the validators' <see cref="System.Web.UI.WebControls.CustomValidator.ControlToValidate"/> property to work with the same property of the parent control.
		/// </summary>
		private const string AffectedByAncestorsKey = "AffectedByAncestors";

		/// <summary>
		/// Replacing a "{0}" instance with a <see cref="System.Web.UI.WebControls.BaseValidator.ControlToValidate"/> in the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> string.
		/// </summary>
		private const string ErrorMessageFormatStringKey = "ErrorMessageFormatString";

		/// <summary>
		/// Replacing a "{0}" instance with a value in the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> of the function specified in <see cref="ErrorMessageFormatString"/>.
		/// </summary>
		private const string ControlNameToValidateKey = "ControlNameToValidate";

		/// <summary>
		/// Checks whether the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> property needs to be updated.
		/// </summary>
		private bool requiresErrorMessage;

		/// <summary>
		/// Checks that the object is initialized before <see cref="M:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.CustomValidator.OnPreRender(System.EventArgs)"/>.
		/// </summary>
		private bool preRendered;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.CustomValidator"/> class.
		/// </summary>
		public CustomValidator()
		{
			// Applies externally configured property values at construction, so anything set in
			// markup or by code afterwards overrides them.
			ControlInitializer.ApplyProperties(this);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use the same property of the parent control when <see cref="Enabled"/> or <see cref="System.Web.UI.Control.Visible"/> are set to False.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [affected by ancestors]; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// This property has been added to resolve the problem with the disabling of the validation controls when their parent controls are
		/// disabled: during the server-side processing, no functions of the JavaScript file WebUIValidation.js are called (generated on the client side),
		/// then, for the parent control, the setting of Enabled to False results in receiving True from getElementById (this is an element which
		/// corresponds to the validation control from the rendering page), the disabled input and textarea controls are searched for, and when no
		/// such controls are found, the None setting is passed as style.visibility. This domino effect results in the visibility and activity settings
		/// for the object: the children objects are set as Enabled=False to avoid such situation.
		/// </remarks>
		[DefaultValue(false), WebCategory("Behavior"), WebDescription("Description_AllowBlank"), Themeable(false)]
		public bool AffectedByAncestors
		{
			get
			{
				// A missing entry reads as false, so the default costs no view-state space until
				// the property is first set.
				return (bool)(ViewState[AffectedByAncestorsKey] ?? false);
			}

			set
			{
				ViewState[AffectedByAncestorsKey] = value;
			}
		}




		/// <summary>
		/// Gets or sets the template for initializing the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> property.
		/// </summary>
		/// <value>Format string.</value>
		/// <remarks>
		/// This setting can be used to link the error text to the <see cref="System.Web.UI.WebControls.BaseValidator.ControlToValidate"/> property
		/// value (the <see cref="ControlNameToValidate"/> property value is substituted to the format string in this case).
		/// </remarks>
		[Themeable(false), WebDescription("Description_ErrorMessageFormatString"), Localizable(true), WebCategory("Appearance")]
		[DefaultValue("")]
		public string ErrorMessageFormatString
		{
			get
			{
				return (string)(ViewState[ErrorMessageFormatStringKey] ?? string.Empty);
			}

			set
			{
				// Setting an equal value returns early, so an unchanged format never triggers a
				// rebuild of ErrorMessage.
				if (ErrorMessageFormatString == value)
				{
					return;
				}

				ViewState[ErrorMessageFormatStringKey] = value;

				// Before pre-render this only marks the message for rebuild; after pre-render the
				// setter rebuilds it at once.
				RequiresErrorMessage = true;
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="System.Web.UI.WebControls.CustomValidator.ControlToValidate"/> property of a parent control.
		/// </summary>
		/// <value>
		/// The name of the control to validate.
		/// </value>
		/// <remarks>
		/// This setting is used when the <see cref="ErrorMessageFormatString"/> property is defined for substituting into the format string.
		/// </remarks>
		[Themeable(false), WebDescription("Description_ControlNameToValidate"), Localizable(true), WebCategory("Appearance")]
		[DefaultValue("")]
		public virtual string ControlNameToValidate
		{
			get
			{
				return (string)(ViewState[ControlNameToValidateKey] ?? string.Empty);
			}

			set
			{
				if (ControlNameToValidate == value)
				{
					return;
				}

				ViewState[ControlNameToValidateKey] = value;

				RequiresErrorMessage = true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="CustomValidator"/> instance supports the System.Web.UI.WebControls.WebControl.Disabled attribute.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [supports disabled attribute]; otherwise, <c>false</c>.
		/// </value>
		public override bool SupportsDisabledAttribute
		{
			get
			{
				// With AffectedByAncestors on, the disabled attribute is not rendered, so the
				// parent's state alone decides.
				return !AffectedByAncestors && base.SupportsDisabledAttribute;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to enable a rendering server control for a browser.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </value>
		public override bool Enabled
		{
			get
			{
				// IsEnabled also reflects the ancestors, so a disabled parent disables this
				// validator only when AffectedByAncestors is true.
				return base.Enabled && (!AffectedByAncestors || IsEnabled);
			}

			set
			{
				base.Enabled = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to update the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> property.
		/// </summary>
		/// <value>
		/// <c>true</c> to update the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> to take values from <see cref="ErrorMessageFormatString"/> and <see cref="ControlNameToValidate"/>; otherwise, <c>false</c>.
		/// </value>
		protected virtual bool RequiresErrorMessage
		{
			get
			{
				return requiresErrorMessage;
			}

			set
			{
				// Once pre-render has run, no later pass would pick up a deferred flag, so the
				// message is built immediately; callbacks skip this and keep the flag.
				if (value && preRendered && (Page != null) && !Page.IsCallback)
				{
					// Update ErrorMessage immediately.

					requiresErrorMessage = true;
					EnsureErrorMessage();
				}
				else
				{
					// Defer to prerender.
					requiresErrorMessage = value;
				}
			}
		}

		/// <summary>
		/// Invokes the <see cref="EnsureErrorMessage"/> method of the current object.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Builds the message early for format settings applied before Init, so ErrorMessage is
			// ready before validation runs in the postback.
			EnsureErrorMessage();
		}

		/// <summary>
		/// Invokes the <see cref="EnsureErrorMessage"/> method of the current object.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			// Set before building so that any later property change takes the immediate path in
			// RequiresErrorMessage.
			preRendered = true;

			EnsureErrorMessage();

			base.OnPreRender(e);
		}

		/// <summary>
		/// Calls the <see cref="BuildErrorMessage"/> method of the current object.
		/// </summary>
		protected virtual void EnsureErrorMessage()
		{
			if (!RequiresErrorMessage)
			{
				return;
			}

			BuildErrorMessage();
		}

		/// <summary>
		/// Updates the <see cref="System.Web.UI.WebControls.BaseValidator.ErrorMessage"/> property to link the error string to the value of the <see cref="System.Web.UI.WebControls.BaseValidator.ControlToValidate"/> property.
		/// </summary>
		protected virtual void BuildErrorMessage()
		{
			string formatString = ErrorMessageFormatString;

			// With no format string the flag stays set and ErrorMessage keeps its own value; a
			// format set later still triggers a build.
			if (string.IsNullOrEmpty(formatString))
			{
				return;
			}

			// Example: format "{0} is required" and ControlNameToValidate "Name" give "Name is
			// required".
			ErrorMessage = Utility.Format(formatString, ControlNameToValidate);
			// Cleared only after a successful build, so OnInit and OnPreRender do not format the
			// message twice.
			RequiresErrorMessage = false;
		}
	}
}
