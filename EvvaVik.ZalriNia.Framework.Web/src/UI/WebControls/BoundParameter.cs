using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    /// <summary>
    /// Parameter whose value is set by a data-binding expression in markup, for example
    /// Value='&lt;%# Eval("Name") %&gt;'. The page parser attaches such an expression to the
    /// DataBinding event, which DataBind raises when the owning control binds its children.
    /// </summary>
    [ControlInitializerTargetAttribute]
    [DefaultProperty("Value")]
    [WebDescription("Description_BoundParameter")]
    public class BoundParameter : Parameter
    {
        private const string ValueKey = "Value";

        private System.Web.UI.Page bindingContainer;

        public BoundParameter()
        {
            ControlInitializer.ApplyProperties(this);
        }

        public BoundParameter(BoundParameter original)
            : base(original)
        {
            if (original == null) {
                throw new ArgumentNullException("original");
            }
            ControlInitializer.ApplyProperties(this);
            this.Value = original.Value;
        }

        /// <summary>
        /// Raised by DataBind; the handlers made by the page parser evaluate the expressions.
        /// </summary>
        [WebCategory("Data")]
        [WebDescription("Description_DataBinding")]
        public event EventHandler DataBinding;

        /// <summary>
        /// The page passed to the last DataBind; the handlers made by the page parser read their
        /// Container from it.
        /// </summary>
        [Browsable(false)]
        public Control BindingContainer
        {
            get { return this.bindingContainer; }
        }

        /// <summary>
        /// Kept in view state, so a postback that does not bind again still has the value.
        /// </summary>
        [WebCategory("Parameter")]
        [WebDescription("Description_Value")]
        [DefaultValue(null)]
        [Bindable(true)]
        [Themeable(false)]
        public object Value
        {
            get { return this.ViewState[ValueKey]; }
            set {
                if (Equals(this.ViewState[ValueKey], value)) {
                    return;
                }
                this.ViewState[ValueKey] = value;
                this.OnParameterChanged();
            }
        }

        /// <summary>
        /// 引发每个集合中 <see cref="BoundParameter"/> 的 DataBinding 事件。
        /// </summary>
        /// <param name="page">作为绑定容器的页面。</param>
        /// <param name="parameterCollections">参数集合；为 <c>null</c> 的集合被跳过。</param>
        public static void DataBind(System.Web.UI.Page page, params ParameterCollection[] parameterCollections)
        {
            if (parameterCollections == null) {
                return;
            }
            foreach (ParameterCollection parameters in parameterCollections) {
                if (parameters == null) {
                    continue;
                }
                foreach (Parameter parameter in parameters) {
                    BoundParameter boundParameter = parameter as BoundParameter;
                    if (boundParameter == null) {
                        continue;
                    }
                    boundParameter.bindingContainer = page;
                    boundParameter.OnDataBinding(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnDataBinding(EventArgs e)
        {
            EventHandler handler = this.DataBinding;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected override Parameter Clone()
        {
            return new BoundParameter(this);
        }

        protected override object Evaluate(HttpContext context, Control control)
        {
            return this.ViewState[ValueKey];
        }
    }
}
