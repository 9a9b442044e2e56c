/*
 * A data-source parameter whose value is a fixed string kept in ViewState and set in markup or
 * through the constructors. Evaluate returns that stored value whenever a request is present.
 * Setting a different Value raises OnParameterChanged so data sources can react.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTargetAttribute]
    [DefaultProperty("Value")]
    [WebDescription("Description_StaticParameter")]
    public class StaticParameter : Parameter
    {
        private const string ValueKey = "Value";

        public StaticParameter()
        {
            ControlInitializer.ApplyProperties(this);
        }

        public StaticParameter(string name, string value)
            : base(name)
        {
            ControlInitializer.ApplyProperties(this);
            // Assigned after ApplyProperties, so the passed value overrides any Value the
            // initializer may set. The other constructors follow the same order.
            this.Value = value;
        }

        public StaticParameter(string name, TypeCode type, string value)
            : base(name, type)
        {
            ControlInitializer.ApplyProperties(this);
            this.Value = value;
        }

        public StaticParameter(StaticParameter original)
            : base(original)
        {
            if (original == null) {
                throw new ArgumentNullException("original");
            }
            ControlInitializer.ApplyProperties(this);
            this.Value = original.Value;
        }

        [WebCategory("Parameter")]
        [WebDescription("Description_Value")]
        [DefaultValue("")]
        [Bindable(true)]
        [Themeable(false)]
        public string Value {
            get { return (string)(this.ViewState[ValueKey] ?? string.Empty); }
            set {
                // Compares against the getter, which maps an unset value to "", so setting "" on a
                // new instance stores nothing and raises no change.
                if (this.Value == value) {
                    return;
                }
                this.ViewState[ValueKey] = value;
                this.OnParameterChanged();
            }
        }

        protected override Parameter Clone()
        {
            return new StaticParameter(this);
        }

        protected override object Evaluate(HttpContext context, Control control)
        {
            // Without a request, the parameter yields null regardless of Value.
            if (context == null || context.Request == null) {
                return null;
            }

            // Reads ViewState directly rather than Value, so an unset parameter yields null here
            // rather than "".
            return this.ViewState[ValueKey];
        }
    }
}
