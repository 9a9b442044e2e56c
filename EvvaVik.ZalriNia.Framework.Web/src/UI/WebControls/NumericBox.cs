/*
 * A numeric text input with two modes, chosen by RenderingMode. In Browser mode it renders as a
 * native number input with min, max and step attributes and uses invariant culture. In every other
 * mode it stays a single-line text box that a jQuery spinedit plugin enhances, using an init
 * script built from the view-state properties at pre-render. Text is the only stored value. Value,
 * Int32Value and SingleValue parse it and write it back in the culture that RenderingMode selects.
 * FormatNumber is shared by those setters and by the attribute rendering, so both use the same
 * culture and the same DecimalPosition rounding.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget()]
    [ToolboxData("<{0}:NumericBox runat=\"server\" Text=\"0\"/>")]
    [WebDescription("Description_NumericBox")]
    public class NumericBox : TextBox
    {
        #region Constants (10)

        /// <summary>
        /// Combined with UniqueID, this gives each instance its own spinedit init block.
        /// </summary>
        private const string InitializeClientScriptBlockKey = "Initialize_";
        private const string RenderingModeKey = "RenderingMode";
        private const string ShowSpinButtonKey = "ShowSpinButton";
        private const string RepeatWaitKey = "RepeatWait";
        private const string RepeatIntervalKey = "RepeatInterval";
        private const string StepValueKey = "StepValue";
        private const string MinimumValueKey = "MinimumValue";
        private const string MaximumValueKey = "MaximumValue";
        private const string DecimalPositionKey = "DecimalPosition";
        private const string InputCharsKey = "InputChars";

        #endregion Constants

        #region Constructors (1)

        public NumericBox()
            : base()
        {
            // Runs after the base constructor, so the values ControlInitializer applies override
            // the base defaults.
            ControlInitializer.ApplyProperties(this);
        }

        #endregion Constructors

        #region Properties (15)

        [DefaultValue(RenderingMode.Default)]
        [Themeable(false)]
        [WebCategory("Appearance")]
        [WebDescription("Description_RenderingMode")]
        public virtual RenderingMode RenderingMode
        {
            get
            {
                return (RenderingMode)(ViewState[RenderingModeKey] ?? RenderingMode.Default);
            }
            set
            {
                ViewState[RenderingModeKey] = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override TextBoxMode TextMode
        {
            get
            {
                // The mode is derived from RenderingMode on every read. Whatever was assigned
                // through the setter does not affect the getter.
                if (RenderingMode == RenderingMode.Browser)
                {
                    return TextBoxMode.Number;
                }
                return TextBoxMode.SingleLine;
            }
            set
            {
                // Only SingleLine is accepted, so Number cannot be set here. Browser mode is
                // chosen through RenderingMode instead.
                if (value != TextBoxMode.SingleLine)
                {
                    throw new ArgumentException(global::EvvaVik.ZalriNia.Framework.Web.Properties.Resources.Argument_TextBox_TextBoxModeIsNotSingleLine);
                }
                base.TextMode = value;
            }
        }
        /// <summary>
        /// Rows and Wrap only pass through to the base; their attributes hide them from the
        /// property grid and from designer serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override int Rows
        {
            get
            {
                return base.Rows;
            }
            set
            {
                base.Rows = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Wrap
        {
            get
            {
                return base.Wrap;
            }
            set
            {
                base.Wrap = value;
            }
        }
        [Bindable(true, BindingDirection.TwoWay), DefaultValue((string)null), WebCategory("Behavior"), WebDescription("Description_NumericBox_Value")]
        [TypeConverter(typeof(global::EvvaVik.ZalriNia.Framework.ComponentModel.NullableExtendedConverter))]
        [Browsable(false)]
        [Themeable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual double? Value
        {
            get
            {
                var text = Text;
                // Empty text reads as null rather than zero.
                if (String.IsNullOrEmpty(text))
                {
                    return null;
                }

                double number;
                // NumberStyles.Number allows a sign, a decimal point, group separators and
                // surrounding white space, but not an exponent. For example, in Browser mode "1.5"
                // gives 1.5; under a current culture such as de-DE, "1,5" gives 1.5; "1e3" fails
                // and reads as null.
                if(!Double.TryParse(text, NumberStyles.Number, (RenderingMode == RenderingMode.Browser ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture), out number))
                {
                    return null;
                }
                return number;
            }
            set
            {
                // Assigning null clears Text to the empty string. Otherwise the value is rounded
                // to DecimalPosition places when that is set.
                Text = value.HasValue ? FormatNumber(value.Value, DecimalPosition, RenderingMode) : String.Empty;
            }
        }
        [Bindable(true, BindingDirection.TwoWay), DefaultValue((string)null), WebCategory("Behavior"), WebDescription("Description_NumericBox_Value")]
        [TypeConverter(typeof(global::EvvaVik.ZalriNia.Framework.ComponentModel.NullableExtendedConverter))]
        [Browsable(false)]
        [Themeable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int? Int32Value
        {
            get
            {
                var text = Text;
                if (String.IsNullOrEmpty(text))
                {
                    return null;
                }

                int number;
                // With NumberStyles.Number, "12.00" parses to 12, but "12.5" and values outside
                // the Int32 range fail and read as null.
                if (!Int32.TryParse(text, NumberStyles.Number, (RenderingMode == RenderingMode.Browser ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture), out number))
                {
                    return null;
                }
                return number;
            }
            set
            {
                // The int is widened to double and then formatted the same way as Value.
                Text = value.HasValue ? FormatNumber(value.Value, DecimalPosition, RenderingMode) : String.Empty;
            }
        }
        [Bindable(true, BindingDirection.TwoWay), DefaultValue((string)null), WebCategory("Behavior"), WebDescription("Description_NumericBox_Value")]
        [TypeConverter(typeof(global::EvvaVik.ZalriNia.Framework.ComponentModel.NullableExtendedConverter))]
        [Browsable(false)]
        [Themeable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual float? SingleValue
        {
            get
            {
                var text = Text;
                if (String.IsNullOrEmpty(text))
                {
                    return null;
                }

                float number;
                // The same rules as Value, parsed at float precision.
                if (!float.TryParse(text, NumberStyles.Number, (RenderingMode == RenderingMode.Browser ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture), out number))
                {
                    return null;
                }
                return number;
            }
            set
            {
                Text = value.HasValue ? FormatNumber(value.Value, DecimalPosition, RenderingMode) : String.Empty;
            }
        }
        [DefaultValue(true)]
        [Themeable(false)]
        [WebCategory("Appearance")]
        [WebDescription("Description_ShowSpinButton")]
        public virtual bool ShowSpinButton
        {
            get
            {
                return (bool)(ViewState[ShowSpinButtonKey] ?? true);
            }
            set
            {
                ViewState[ShowSpinButtonKey] = value;
            }
        }
        [DefaultValue(500)]
        [Themeable(false)]
        [WebCategory("Behavior")]
        [WebDescription("Description_RepeatWait")]
        public virtual int RepeatWait
        {
            get
            {
                // Passed to the plugin as repeatWait, and used only when RenderingMode is not
                // Browser.
                return (int)(ViewState[RepeatWaitKey] ?? 500);
            }
            set
            {
                ViewState[RepeatWaitKey] = value;
            }
        }
        [DefaultValue(100)]
        [Themeable(false)]
        [WebCategory("Behavior")]
        [WebDescription("Description_RepeatInterval")]
        public virtual int RepeatInterval
        {
            get
            {
                // Passed to the plugin as repeatInterval, and used only when RenderingMode is not
                // Browser.
                return (int)(ViewState[RepeatIntervalKey] ?? 100);
            }
            set
            {
                ViewState[RepeatIntervalKey] = value;
            }
        }
        [DefaultValue(1.0d)]
        [Themeable(false)]
        [WebCategory("Behavior")]
        [WebDescription("Description_StepValue")]
        public virtual double StepValue
        {
            get
            {
                // The default of 1.0 also means no step attribute is written in Browser mode.
                return (double)(ViewState[StepValueKey] ?? 1.0d);
            }
            set
            {
                ViewState[StepValueKey] = value;
            }
        }
        [DefaultValue((string)null), WebCategory("Behavior"), WebDescription("Description_MinimumValue")]
        [TypeConverter(typeof(global::EvvaVik.ZalriNia.Framework.ComponentModel.NullableExtendedConverter))]
        [Themeable(false)]
        public virtual double? MinimumValue
        {
            get
            {
                // Null means no lower bound. The script then gets minValue null, and Browser mode
                // writes no min attribute.
                return (double?)ViewState[MinimumValueKey];
            }
            set
            {
                ViewState[MinimumValueKey] = value;
            }
        }
        [DefaultValue((string)null), WebCategory("Behavior"), WebDescription("Description_MaximumValue")]
        [Themeable(false)]
        [TypeConverter(typeof(global::EvvaVik.ZalriNia.Framework.ComponentModel.NullableExtendedConverter))]
        public virtual double? MaximumValue
        {
            get
            {
                // Null means no upper bound. The script then gets maxValue null, and Browser mode
                // writes no max attribute.
                return (double?)ViewState[MaximumValueKey];
            }
            set
            {
                ViewState[MaximumValueKey] = value;
            }
        }
        [DefaultValue((string)null), WebCategory("Behavior"), WebDescription("Description_DecimalPosition")]
        [Themeable(false)]
        [TypeConverter(typeof(global::EvvaVik.ZalriNia.Framework.ComponentModel.NullableExtendedConverter))]
        public virtual int? DecimalPosition
        {
            get
            {
                // Null means numbers are formatted without rounding. When set, it must be between
                // 0 and 28, or decimal.Round in FormatNumber throws.
                return (int?)ViewState[DecimalPositionKey];
            }
            set
            {
                ViewState[DecimalPositionKey] = value;
            }
        }
        [DefaultValue("0123456789.-"), WebCategory("Behavior"), WebDescription("Description_InputChars")]
        [Themeable(false)]
        public virtual string InputChars
        {
            get
            {
                // Sent to the plugin as its chars option after single quotes are escaped, so the
                // string can sit inside the quoted JavaScript literal.
                return (string)(ViewState[InputCharsKey] ?? "0123456789.-");
            }
            set
            {
                ViewState[InputCharsKey] = value;
            }
        }

        #endregion Properties

        #region Overrides (3)

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return System.Web.UI.HtmlTextWriterTag.Input;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Browser mode relies on the native number input, so neither the plugin assets nor the
            // init script are registered.
            if (RenderingMode == RenderingMode.Browser)
            {
                return;
            }

            StyleUtility.RegisterJQuerySpinedit();
            ClientScriptUtility.RegisterJQuerySpinedit();
            // Numeric options use invariant culture, so the JavaScript always gets '.' as the
            // decimal separator. For example, StepValue 0.5 and no MinimumValue give "stepValue:
            // 0.5" and "minValue: null". IsEnabled is read at this point, so the disabled state is
            // fixed into the script at pre-render.
            Page.ClientScript.RegisterClientScriptBlock(typeof(NumericBox), InitializeClientScriptBlockKey + UniqueID,
@"jQuery(document).ready(function($) {
    var $target = $('#" + ClientID + @"');
    $target.spinedit({
        disabled: " + (!IsEnabled ? "true" : "false") + @",
        showButton: " + (ShowSpinButton ? "true" : "false") + @",
        repeatWait: " + RepeatWait + @",
        repeatInterval: " + RepeatInterval + @",
        stepValue: " + StepValue.ToString(CultureInfo.InvariantCulture) + @",
        minValue: " + (MinimumValue.HasValue ? MinimumValue.Value.ToString(CultureInfo.InvariantCulture) : "null") + @",
        maxValue: " + (MaximumValue.HasValue ? MaximumValue.Value.ToString(CultureInfo.InvariantCulture) : "null") + @",
        decimalPosition: " + (DecimalPosition.HasValue ? DecimalPosition.Value.ToString(CultureInfo.InvariantCulture) : "null") + @",
        chars: '" + ClientScriptUtility.EscapeStringForSingleQuotes(InputChars) + @"'
    });
});
"
                , true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Base attributes, including type and value, are written first; the min, max and step
            // attributes below are added only in Browser mode.
            base.AddAttributesToRender(writer);

            var renderingMode = RenderingMode;
            if (renderingMode != RenderingMode.Browser)
            {
                return;
            }

            var decimalPosition = DecimalPosition;

            var min = MinimumValue;
            if (min.HasValue)
            {
                // Rounding uses DecimalPosition. For example, a minimum of 0.125 with
                // DecimalPosition 2 becomes decimal.Round(0.125m, 2) = 0.12, because decimal.Round
                // rounds midpoints to even, so min="0.12".
                writer.AddAttribute("min", FormatNumber(min.Value, decimalPosition, renderingMode));
            }

            var max = MaximumValue;
            if (max.HasValue)
            {
                writer.AddAttribute("max", FormatNumber(max.Value, decimalPosition, renderingMode));
            }

            var step = StepValue;
            // A step of 1 is the HTML number input default, so the attribute is left out.
            if (step != 1.0d)
            {
                writer.AddAttribute("step", FormatNumber(step, decimalPosition, renderingMode));
            }
        }

        #endregion Overrides

        #region Methods (1)

        private static string FormatNumber(double value, int? decimalPosition, RenderingMode renderingMode)
        {
            // The same culture choice is used when the value getters parse Text.
            var cultureInfo = renderingMode == RenderingMode.Browser ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
            if (!decimalPosition.HasValue)
            {
                return value.ToString(cultureInfo);
            }
            // Casting to decimal throws OverflowException for NaN, infinities or magnitudes beyond
            // decimal's range.
            return decimal.Round((decimal)value, decimalPosition.Value).ToString(cultureInfo);
        }

        #endregion Methods
    }
}
