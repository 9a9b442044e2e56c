/*
 * A dialog open button that renders as a <button> element styled with jQuery UI classes, with an
 * optional icon span inside it. At pre-render it registers the jQuery UI styles and a hover script
 * for each instance, keyed by UniqueID. Render hands the Class attribute to
 * HtmlTextWriterFilter.CreateWriter. AddAttributesToRender turns that filter off just before it
 * writes its own class, which includes the jQuery UI disabled class when the control is disabled.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget()]
    public class JQueryImageDialogOpenButton : DialogOpenButton
    {
        #region Constants (3)

        /// <summary>
        /// Prefix that is combined with UniqueID, giving each button instance its own script block
        /// key.
        /// </summary>
        private const string InitializeClientScriptBlockKey = "Initialize_";
        private const string CssClassKey = "CssClass";
        private const string IconNameKey = "IconName";

        #endregion Constants

        #region Constructors (1)

        public JQueryImageDialogOpenButton()
            : base()
        {
        }

        #endregion Constructors

        #region Properties (2)

        [DefaultValue("ui-state-default ui-corner-all")]
        public override string CssClass
        {
            get
            {
                // Assigning null clears the stored entry, so the getter falls back to
                // "ui-state-default ui-corner-all" again.
                return (string)(ViewState[CssClassKey] ?? "ui-state-default ui-corner-all");
            }
            set
            {
                ViewState[CssClassKey] = value;
            }
        }

        [Themeable(false)]
        [WebCategory("Appearance")]
        [WebDescription("Description_JQueryImage_IconName")]
        [DefaultValue(""),]
        public virtual string IconName
        {
            get
            {
                // Empty means no icon. In that case RenderContents writes nothing inside the
                // button.
                return (string)(ViewState[IconNameKey] ?? String.Empty);
            }
            set
            {
                ViewState[IconNameKey] = value;
            }
        }

        #endregion Properties

        #region Overrides (5)

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return System.Web.UI.HtmlTextWriterTag.Button;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            StyleUtility.RegisterJQueryUI();
            var page = Page;
            var clientId = ClientID;
            // With no page or an empty ClientID there is no element id to target, so no hover
            // script is registered.
            if (page != null && !String.IsNullOrEmpty(clientId))
            {
                // The block is registered under typeof(JQueryImageButton), not this class.
                // ClientScriptManager ignores a second registration with the same type and key, so
                // each instance gets at most one block.
                page.ClientScript.RegisterClientScriptBlock(typeof(JQueryImageButton), InitializeClientScriptBlockKey + UniqueID, ClientScriptUtility.GetJQueryHoverScriptBlock(clientId), true);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(HtmlTextWriterFilter.CreateWriter(writer, new HtmlTextWriterAttribute[] { HtmlTextWriterAttribute.Class }, null));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Base attributes are written first; only the class attribute is decided below.
            AddAttributesToRenderImpl(writer, false);

            var enabled = IsEnabled;
            var cssClass = CssClass;
            // An enabled button with no class gets no class attribute at all.
            if(enabled && String.IsNullOrEmpty(cssClass))
            {
                return;
            }

            var filter = writer as IHtmlTextWriterFilter;
            if(filter != null)
            {
                // The filter has to be switched off here, otherwise the class added below would be
                // dropped.
                filter.DisableFilter();
            }

            if(enabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                return;
            }
            // The disabled class is appended to any existing class. For example, the default
            // CssClass gives "ui-state-default ui-corner-all ui-state-disabled", and an empty
            // CssClass gives just "ui-state-disabled".
            writer.AddAttribute(HtmlTextWriterAttribute.Class, (!String.IsNullOrEmpty(cssClass) ? cssClass + " " : String.Empty) + "ui-state-disabled");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var iconName = IconName;
            // Base RenderContents is never called, so Text is not rendered as content. It is used
            // only as the icon's title.
            if(String.IsNullOrEmpty(iconName))
            {
                return;
            }

            // For IconName "Search" this writes class "ui-icon  ui-icon-search", with two spaces
            // and the name lower-cased using invariant rules.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ui-icon " + " ui-icon-" + iconName.ToLowerInvariant());
            var text = Text;
            if(text.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, text);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
        }

        #endregion Overrides
    }
}
