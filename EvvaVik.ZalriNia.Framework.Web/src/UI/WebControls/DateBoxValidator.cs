/*
 * Validates a DateBox with an explicitly set regular expression or, when none is set, by asking
 * the DateBox to parse its text. It borrows the DateBox's generated pattern only while writing
 * client attributes. The error message gets the culture's short date pattern as an extra format
 * argument.
 */
using System;
using System.Threading;
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget]
    [WebDescription("Description_DateBoxValidator")]
    public class DateBoxValidator : RegularExpressionValidator
    {
        #region Fields

        // HACK: UGLY hack as the RegularExpressionValidator may be ignorant of the actual pattern
        private const string ValidationExpressionKey = "ValidationExpression";

        #endregion Fields

        #region Constructors

        public DateBoxValidator()
        {
            ControlInitializer.ApplyProperties(this);
        }

        #endregion Constructors

        #region Methods

        protected override bool EvaluateIsValid()
        {
            // An explicit pattern takes precedence over parsing.
            if (!String.IsNullOrEmpty(ValidationExpression)) return base.EvaluateIsValid();

            string id = ControlToValidate;
            var dateBox = NamingContainer.FindControl(id) as DateBox;
            // A target that is not a DateBox always passes.
            if (dateBox == null) return true;

            string text = GetControlValidationValue(id);
            // Blank or whitespace-only input passes, which leaves required checks to other
            // validators. Anything else must parse through DateBox.Value.
            return text == null || text.Trim().Length == 0 || dateBox.Value != null;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (String.IsNullOrEmpty(ValidationExpression))
            {
                var dateBox = NamingContainer.FindControl(ControlToValidate) as DateBox;
                if (dateBox != null)
                {
                    // UGLY hack that will override a value we cannot modify otherwise
                    ViewState[ValidationExpressionKey] = dateBox.ValidationExpression;
                    // The finally removes the borrowed pattern even if rendering throws. The
                    // pattern therefore never stays in view state, and server checks still see no
                    // explicit pattern.
                    try
                    {
                        base.AddAttributesToRender(writer);
                    }
                    finally { ViewState.Remove(ValidationExpressionKey); }
                    return;
                }
            }

            base.AddAttributesToRender(writer);
        }

        protected override void BuildErrorMessage()
        {
            string format = ErrorMessageFormatString;
            if (String.IsNullOrEmpty(format)) return;
            // The pattern is upper-cased for display, so M/d/yyyy shows as M/D/YYYY.
            ErrorMessage = Utility.Format(format, ControlNameToValidate, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpperInvariant());
            RequiresErrorMessage = false;
        }

        #endregion Methods
    }
}
