/*
 * A server control that renders nothing and holds one object in view state, so a page can keep a
 * value across postbacks without emitting any markup.
 */
using System.ComponentModel;
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget]
    [DefaultProperty("Value"), ToolboxData("<{0}:ValueHolder runat=\"server\" Value=\"Value1\"/>")]
    [ParseChildren(true), PersistChildren(false)]
    [ControlValueProperty("Value")]
    [Themeable(false)]
    [WebDescription("Description_ValueHolder")]
    public class ValueHolder : Control
    {
        public ValueHolder()
        {
            ControlInitializer.ApplyProperties(this);
        }

        private const string ValueKey = "Value";

        [WebCategory("Behavior"), Themeable(false), DefaultValue(null)]
        [WebDescription("Description_Enabled"), Bindable(true)]
        public virtual object Value
        {
            set
            {
                ViewState[ValueKey] = value;
            }
            get
            {
                // Returns null until a value has been stored.
                return ViewState[ValueKey];
            }
        }

        /// <summary>
        /// This override is empty, so the control writes nothing, not even its children, when the
        /// page renders.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
        }
    }
}
