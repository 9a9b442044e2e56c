/*
 * A server-side HTML form that takes its initial property values from ControlInitializer, can add
 * a novalidate attribute, and gives the default button initial focus when nothing else asks for
 * focus. RenderChildren runs BeginFormRender before base.RenderChildren, so the focus script
 * registration is in place before the form's content is written. That method leaves focus alone
 * unless the browser supports JavaScript and focus, and no other control or DefaultFocus claims
 * focus.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget]
    public class Form : HtmlForm
    {
        /// <summary>
        /// ViewState key for SuppressHtmlValidation; a missing entry reads as false.
        /// </summary>
        private const string SuppressHtmlValidationKey = "SuppressHtmlValidation";

        public Form()
        {
            ControlInitializer.ApplyProperties(this);
        }

        [DefaultValue(false)]
        [Themeable(false)]
        [WebCategory("Behavior")]
        [WebDescription("Description_SuppressHtmlValidation")]
        public virtual bool SuppressHtmlValidation
        {
            get
            {
                // ViewState returns null until the property is set, so an unset form reports
                // false, matching its DefaultValue.
                return (bool)(ViewState[SuppressHtmlValidationKey] ?? false);
            }
            set
            {
                ViewState[SuppressHtmlValidationKey] = value;
            }
        }

        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // Dropping any novalidate entry from Attributes first means markup or code can't add
            // it on its own. Only SuppressHtmlValidation decides whether the attribute appears,
            // and it is written at most once.
            Attributes.Remove("novalidate");
            base.RenderAttributes(writer);
            if (SuppressHtmlValidation)
            {
                writer.WriteAttribute("novalidate", "novalidate");
            }
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            BeginFormRender();
            base.RenderChildren(writer);
        }

        // HtmlForm has a very limited API to affect default button and focus behavior,
        // so call into private framework methods and register startup scripts to implement them in
        // RenderChildren.
        private void BeginFormRender()
        {
            string defaultButton = this.DefaultButton;

            // With no DefaultButton, or a name that resolves to no control, the form renders
            // without adding any focus script.
            if (string.IsNullOrEmpty(defaultButton))
            {
                return;
            }

            Control defaultButtonControl = Reflections.Control.FindControlFromPageIfNecessary(this, defaultButton);

            if (defaultButtonControl == null)
            {
                return;
            }

            string defaultButtonClientID = defaultButtonControl.ClientID;

            System.Web.UI.Page page = Page;

            // Focus needs client script, so browsers that lack JavaScript or focus support are
            // skipped.
            if (!Reflections.Page.GetClientSupportsJavaScript(page) ||
                !Reflections.Page.GetClientSupportsFocus(page))
            {
                return;
            }

            // Each of the following checks returns early when another focus source exists: an
            // explicit focused control ID or control, a control flagged by a failed validator, a
            // last-focused control, or DefaultFocus. The default button gets focus only when all
            // are empty.
            if (!string.IsNullOrEmpty(Reflections.Page.GetFocusedControlID(page)))
            {
                return;
            }

            if (Reflections.Page.GetFocusedControl(page) != null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(Reflections.Page.GetValidatorInvalidControl(page)))
            {
                return;
            }

            if (!string.IsNullOrEmpty(Reflections.Page.GetLastFocusedControl(page)))
            {
                return;
            }

            if (!string.IsNullOrEmpty(DefaultFocus))
            {
                return;
            }

            Page.ClientScript.RegisterClientScriptResource(typeof(HtmlForm), "Focus.js");
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(HtmlForm), "Focus"))
            {
                ClientScriptUtility.RegisterWebFormsScript(page);
                // The client ID is passed through CreateStringLiteral, so an ID such as ctl00_Save
                // becomes a quoted script argument to WebForm_AutoFocus.
                Page.ClientScript.RegisterStartupScript(typeof(HtmlForm), "Focus", "WebForm_AutoFocus(" + ClientScriptUtility.CreateStringLiteral(defaultButtonClientID) + ");", true);
            }

            // When the page has a script manager, it is given the same client ID, so both focus
            // paths point at the default button.
            object scriptManager = Reflections.Page.GetScriptManager(page);

            if (scriptManager != null)
            {
                Reflections.InternalScriptManager.SetFocusInternal(scriptManager, defaultButtonClientID);
            }
        }
    }
}
