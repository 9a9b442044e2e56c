/*
 * An image control rendered as an anchor, adding a navigate URL, a target and a collection of URL
 * parameters. The parameter collection is created on demand. Its view state is tracked with the
 * control's and saved alongside base state in a Pair, with base state first and parameter state
 * second. Data binding evaluates the parameters. When rendering, the href is built from
 * NavigateUrl plus those parameters. A disabled or design-time link gets no href or target.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget]
    [DataBindingHandler("System.Web.UI.Design.HyperLinkDataBindingHandler, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DefaultProperty("IconName")]
    [Designer("System.Web.UI.Design.WebControls.HyperLinkDesigner, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [ControlBuilder(typeof(HyperLinkControlBuilder))]
    [ParseChildren(true)]
    [PersistChildren(false)]
    [ToolboxData("<{0}:JQueryImageHyperLink runat=\"server\" />")]
    public class JQueryImageHyperLink : JQueryImage
    {
        private const string NavigateUrlKey = "NavigateUrl";
        private const string TargetKey = "Target";

        /// <summary>
        /// Stays null until NavigateParameters is read or parameter state is loaded, so
        /// SaveViewState and TrackViewState check for null.
        /// </summary>
        private ParameterCollection navigateParameters;

        /// <summary>
        /// Passing the A tag makes the base control render its image inside an anchor element.
        /// </summary>
        public JQueryImageHyperLink()
            : base(HtmlTextWriterTag.A)
        { }

        [UrlProperty]
        [Themeable(false)]
        [DefaultValue("")]
        [WebCategory("Navigation")]
        [WebDescription("Description_NavigateUrl")]
        [Bindable(true)]
        [Editor("System.Web.UI.Design.UrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public virtual string NavigateUrl
        {
            get
            {
                // Unset reads as an empty string, which AddAttributesToRender treats as no link.
                return (string)(ViewState[NavigateUrlKey] ?? string.Empty);
            }
            set
            {
                ViewState[NavigateUrlKey] = value;
            }
        }

        [DefaultValue((string)null)]
        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Themeable(false)]
        [WebCategory("Navigation")]
        [WebDescription("Description_NavigateParameters")]
        [Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public ParameterCollection NavigateParameters
        {
            get
            {
                if (navigateParameters == null)
                {
                    navigateParameters = new ParameterCollection();
                    // A collection created after tracking has begun starts tracking at once, so
                    // changes made now persist. One created earlier is picked up by
                    // TrackViewState.
                    if (IsTrackingViewState)
                    {
                        ((IStateManager)navigateParameters).TrackViewState();
                    }
                }
                return navigateParameters;
            }
        }

        [DefaultValue("")]
        [Themeable(false)]
        [TypeConverter(typeof(TargetConverter))]
        [WebCategory("Navigation")]
        [WebDescription("Description_Target")]
        public virtual string Target
        {
            get
            {
                return (string)(ViewState[TargetKey] ?? string.Empty);
            }
            set
            {
                ViewState[TargetKey] = value;
            }
        }

        public override bool SupportsDisabledAttribute
        {
            get
            {
                // The disabled attribute is rendered only when RenderingCompatibility is below
                // Utility.Framework40. From that level on, this returns false.
                return RenderingCompatibility < Utility.Framework40;
            }
        }

        protected override void TrackViewState()
        {
            base.TrackViewState();

            // Only an existing collection can be told to track; a later one starts tracking in the
            // NavigateParameters getter.
            if (navigateParameters != null)
            {
                ((IStateManager)navigateParameters).TrackViewState();
            }
		}

		protected override void LoadViewState(object savedState)
		{
            // A null state is what SaveViewState returns when neither part has anything to save,
            // so there is nothing to restore.
            if (savedState == null)
            {
                return;
            }
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            if (pair.Second != null)
            {
                ((IStateManager)NavigateParameters).LoadViewState(pair.Second);
            }
        }

		protected override object SaveViewState()
		{
            Pair result = new Pair();

            result.First = base.SaveViewState();
            if (navigateParameters != null)
            {
                result.Second = ((IStateManager)navigateParameters).SaveViewState();
            }
            // Returning null instead of an empty Pair keeps the control from adding anything to
            // the page's view state when nothing changed.
            if (result.First == null && result.Second == null)
            {
                return null;
            }
            return result;
        }

        protected override void DataBindChildren()
        {
            base.DataBindChildren();

            // Parameter values are bound after the child controls, using the page as the binding
            // context.
            BoundParameter.DataBind(Page, navigateParameters);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);

            // Design mode and disabled links keep the base attributes but get no href or target,
            // so they are not navigable.
            if (DesignMode || !IsEnabled)
            {
                return;
            }

            string navigateUrl = NavigateUrl;

            if (!string.IsNullOrEmpty(navigateUrl) && IsEnabled)
            {
                // WebUtility.CreateUrl builds the href from NavigateUrl and the bound parameters
                // together.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, WebUtility.CreateUrl(Context, this, navigateUrl, navigateParameters));
            }

            string target = Target;

            // An empty Target writes no attribute, leaving the browser's default window choice.
            if (!string.IsNullOrEmpty(target))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Target, target);
            }
        }
    }
}
