/*
 * Extends the regular expression validator with an error message built from a format string and a
 * control name, plus an option to follow the enabled state of ancestors. Changing either input
 * sets RequiresErrorMessage. The message is then built at OnInit or OnPreRender, or at once when
 * the flag is raised after pre-render outside a callback. BuildErrorMessage clears the flag only
 * when it produces a message, so an empty format leaves the build pending.
 */
using System;
using System.ComponentModel;
using System.Web.UI;

using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [WebDescription("Description_RegularExpressionValidator")]
    [ControlInitializerTarget]
    public class RegularExpressionValidator : System.Web.UI.WebControls.RegularExpressionValidator
    {
        #region Fields

        private const string AffectedByAncestorsKey = "AffectedByAncestors";

        private const string ErrorMessageFormatStringKey = "ErrorMessageFormatString";

        private const string ControlNameToValidateKey = "ControlNameToValidate";

        private bool requiresErrorMessage;
        /// <summary>
        /// OnPreRender sets this. After that, raising RequiresErrorMessage builds the message
        /// immediately instead of waiting for a later phase.
        /// </summary>
        private bool preRendered;

        #endregion Fields

        #region Constructors

        public RegularExpressionValidator()
        {
            ControlInitializer.ApplyProperties(this);
        }

        #endregion Constructors

        #region Properties

        [WebDescription("Description_AllowBlank")]
        [WebCategory("Behavior")]
        [Themeable(false)]
        [DefaultValue(false)]
        public bool AffectedByAncestors
        {
            get { return (bool) (ViewState[AffectedByAncestorsKey] ?? false); }
            set { ViewState[AffectedByAncestorsKey] = value; }
        }

        [Localizable(true)]
        [WebDescription("Description_ErrorMessageFormatString")]
        [Themeable(false)]
        [DefaultValue("")]
        [WebCategory("Appearance")]
        public string ErrorMessageFormatString
        {
            get { return (string) (ViewState[ErrorMessageFormatStringKey] ?? String.Empty); }
            set
            {
                // Assigning the current value does nothing and does not schedule a rebuild.
                if (ErrorMessageFormatString == value) return;
                ViewState[ErrorMessageFormatStringKey] = value;
                RequiresErrorMessage = true;
            }
        }

        [Themeable(false)]
        [Localizable(true)]
        [DefaultValue("")]
        [WebCategory("Appearance")]
        [WebDescription("Description_ControlNameToValidate")]
        public virtual string ControlNameToValidate
        {
            get { return (string) (ViewState[ControlNameToValidateKey] ?? String.Empty); }
            set
            {
                if (ControlNameToValidate == value) return;
                ViewState[ControlNameToValidateKey] = value;
                RequiresErrorMessage = true;
            }
        }

        public override bool SupportsDisabledAttribute
        {
            // When the validator follows its ancestors, it does not use the disabled attribute.
            get { return !AffectedByAncestors && base.SupportsDisabledAttribute; }
        }

        public override bool Enabled
        {
            // With AffectedByAncestors, the validator also counts as disabled when IsEnabled is
            // false, which in WebControl includes a disabled parent.
            get { return base.Enabled && (!AffectedByAncestors || IsEnabled); }
            set { base.Enabled = value; }
        }

        protected virtual bool RequiresErrorMessage
        {
            get { return requiresErrorMessage; }
            set
            {
                // During a callback the flag is stored without building. The build inside the if
                // branch sets the flag back to false through the else branch, so there is no
                // recursion.
                if (value && preRendered && Page != null && !Page.IsCallback)
                {
                    requiresErrorMessage = true;
                    EnsureErrorMessage();
                }
                else requiresErrorMessage = value;
            }
        }

        #endregion Properties

        #region Methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Builds from any format or name assigned before init.
            EnsureErrorMessage();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The flag is set before building and before the base pre-render, so any setter that
            // runs from here on builds the message at once.
            preRendered = true;
            EnsureErrorMessage();
            base.OnPreRender(e);
        }

        protected virtual void EnsureErrorMessage()
        {
            if (!RequiresErrorMessage) return;
            BuildErrorMessage();
        }

        protected virtual void BuildErrorMessage()
        {
            string format = ErrorMessageFormatString;
            if (String.IsNullOrEmpty(format)) return;
            // The control name is the only format argument here. DateBoxValidator's override
            // passes the short date pattern as a second one.
            ErrorMessage = Utility.Format(format, ControlNameToValidate);
            RequiresErrorMessage = false;
        }

        #endregion Methods
    }
}
