using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>
    /// Represents a control that displays an editable field for the specified time.
    /// </summary>
    [ToolboxData("<{0}:TimeBox runat=\"server\" Text=\"00:00\"/>")]
    [ControlInitializerTarget]
    [WebDescription("Description_TimeBox")]
    public class TimeBox : TextBox {
        private const string DeclareClientScriptBlockKey = "Declare";
        private const string InitializeClientScriptBlockKey = "Initialize_";

        private const string RenderingModeKey       = "RenderingMode";
        private const string ShowSpinButtonKey      = "ShowSpinButton";
        private const string RepeatWaitKey          = "RepeatWait";
        private const string RepeatIntervalKey      = "RepeatInterval";
        private const string StepValueKey           = "StepValue";
        private const string MinimumValueKey        = "MinimumValue";
        private const string MaximumValueKey        = "MaximumValue";

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeBox"/> class.
        /// </summary>
        public TimeBox() {
            ControlInitializer.ApplyProperties(this);
        }

        /// <summary>
        /// Gets and sets the rendering mode for the controls.
        /// </summary>
        /// <value>The default value is the <see cref="RenderingMode.Default"/>.</value>
        [Themeable(false)]
        [WebCategory("Appearance")]
        [WebDescription("Description_RenderingMode")]
        [DefaultValue(RenderingMode.Default)]
        public virtual RenderingMode RenderingMode {
            // Rendering mode decides both the input type and how Value parses Text, so switching
            // it on a postback changes how an existing value is read.
            get { return (RenderingMode) (ViewState[RenderingModeKey] ?? RenderingMode.Default); }
            set { ViewState[RenderingModeKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating which type of text box will be generated.
        /// </summary>
        /// <value>
        /// <see cref="TextBoxMode.Time"/> when the rendering mode is <see cref="RenderingMode.Browser"/>; 
        /// otherwise, <see cref="TextBoxMode.SingleLine"/>.
        /// </value>
        /// <exception cref="ArgumentException">
        /// The value is neither <see cref="TextBoxMode.SingleLine"/> nor <see cref="TextBoxMode.Time"/>.
        /// </exception>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override TextBoxMode TextMode {
            // TextMode is derived from RenderingMode alone; the setter only validates and stores
            // into the base, and the getter ignores that stored value.
            get { return (RenderingMode != RenderingMode.Browser ? TextBoxMode.SingleLine : TextBoxMode.Time); }
            set {
                // Only single-line and the time input are accepted, since the client spinner and
                // the time parser both expect one line of "hh:mm" text.
                if (value != TextBoxMode.SingleLine && value != TextBoxMode.Time) {
                    throw new ArgumentException(Resources.Argument_TextBox_TextBoxModeIsNotSingleLine);
                }

                base.TextMode = value;
            }
        }

        /// <summary>
        /// Number of rows of text to display in the <see cref="TextBox"/> control.
        /// </summary>
        /// <value>The number of rows of text in the <see cref="TextBox"/> control. The default value is zero.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override int Rows {
            get { return base.Rows; }
            set { base.Rows = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text content wraps within a multiline 
        /// <see cref="TextBox"/> control.
        /// </summary>
        /// <value>
        /// <lang cref="true"/> if the text content wraps within a multiline <see cref="TextBox"/> control; 
        /// otherwise, <lang ref="false"/>. The default value is <lang cref="true"/>.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Wrap {
            get { return base.Wrap; }
            set { base.Wrap = value; }
        }

        /// <summary>
        /// Gets or sets the time in text box.
        /// </summary>
        /// <value>The type is number of minutes because non-browser type spinedit is based on time type.</value>
        [Themeable(false)]
        [WebCategory("Behavior")]
        [Bindable(true, BindingDirection.TwoWay)]
        [DefaultValue((string) null)]
        [WebDescription("Description_TimeBox_Value")]
        [TypeConverter(typeof(NullableExtendedConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int? Value {
            // The value is in whole minutes since midnight, for example "07:30" gives 450.
            get {
                string text = Text;
                if (string.IsNullOrEmpty(text)) {
                    return null;
                }

                TimeSpan timeSpan;
                // Browser time inputs post "HH:mm" in invariant form, while the spinner text
                // follows the current culture, so the parse culture follows the rendering mode.
                if (!TimeSpan.TryParse(text, 
                    RenderingMode == RenderingMode.Browser ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture,
                    out timeSpan)) {
                    // Text that does not parse gives null rather than an exception, so bound data
                    // sees an empty value.
                    return null;
                }

                // Seconds are truncated by the int cast, for example "01:02:45" gives 62.
                return (int) timeSpan.TotalMinutes;
            }
            // FormatTime does not wrap at a day, so 1500 minutes becomes "25:00" rather than
            // "01:00".
            set { Text = (value.HasValue ? FormatTime(value.Value) : string.Empty); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether enable incremental buttons to the text box.
        /// </summary>
        /// <value><lang cref="true"/> to show spin button to the text box; otherwise, <lang cref="false"/>.</value>
        [Themeable(false)]
        [WebCategory("Appearance")]
        [DefaultValue(true)]
        [WebDescription("Description_ShowSpinButton")]
        public virtual bool ShowSpinButton {
            get { return (bool) (ViewState[ShowSpinButtonKey] ?? true); }
            set { ViewState[ShowSpinButtonKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the interval between clicks.
        /// </summary>
        /// <value>The default value is 500.</value>
        [Themeable(false)]
        [WebCategory("Behavior")]
        [DefaultValue(500)]
        [WebDescription("Description_RepeatWait")]
        public virtual int RepeatWait {
            get { return (int) (ViewState[RepeatWaitKey] ?? 500); }
            set { ViewState[RepeatWaitKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value to the interval from the first auto-increment or 
        /// automatically decrement event to the next value increment or decrement event.
        /// </summary>
        /// <value>The default value is 100.</value>
        [Themeable(false)]
        [WebCategory("Behavior")]
        [DefaultValue(100)]
        [WebDescription("Description_RepeatInterval")]
        public virtual int RepeatInterval {
            get { return (int) (ViewState[RepeatIntervalKey] ?? 100); }
            set { ViewState[RepeatIntervalKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value to the increment/decrement amount in minutes.
        /// </summary>
        /// <value>The default value is 1.</value>
        [Themeable(false)]
        [WebCategory("Behavior")]
        [DefaultValue(1)]
        [WebDescription("Description_StepValue")]
        public virtual int StepValue {
            get { return (int) (ViewState[StepValueKey] ?? 1); }
            set { ViewState[StepValueKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value to the limit value to be changed in minutes.
        /// </summary>
        /// <value>The default value is <lang cref="null"/>.</value>
        [Themeable(false)]
        [WebCategory("Behavior")]
        [DefaultValue((string) null)]
        [WebDescription("Description_MinimumValue")]
        [TypeConverter(typeof(NullableExtendedConverter))]
        public virtual int? MinimumValue {
            // Null means no lower bound; a value is in minutes, for example 480 for "08:00".
            get { return (int?) ViewState[MinimumValueKey]; }
            set { ViewState[MinimumValueKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value to the limit value to be changed in minutes.
        /// </summary>
        /// <value>The default value is <lang cref="null"/>.</value>
        [Themeable(false)]
        [WebCategory("Behavior")]
        [DefaultValue((string) null)]
        [WebDescription("Description_MaximumValue")]
        [TypeConverter(typeof(NullableExtendedConverter))]
        public virtual int? MaximumValue {
            // Null means no upper bound; a value is in minutes, for example 1080 for "18:00".
            get { return (int?) ViewState[MaximumValueKey]; }
            set { ViewState[MaximumValueKey] = value; }
        }

        /// <summary>
        /// Gets a value that corresponds to a <see cref="HtmlTextWriterTag"/> enumeration value 
        /// that represents the <see cref="HtmlTextWriterTag.Input"/> tag.
        /// </summary>
        /// <value>The <see cref="HtmlTextWriterTag.Input"/> value. This property is read-only.</value>
        [SuppressMessage("Microsoft.Design", "CA1726:UsePreferredTerms", MessageId = "Tag", 
            Justification = "OverrideProperty")]
        protected override HtmlTextWriterTag TagKey {
            get { return HtmlTextWriterTag.Input; }
        }

        /// <summary>
        /// Raises the <see cref="Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);
            // The browser's own time input needs no script, so the spinner scripts are registered
            // only in the other modes.
            if (RenderingMode == RenderingMode.Browser) {
                return;
            }

            // Spinner styles and script go in before the blocks below, which call jQuery's
            // spinedit when the document is ready.
            StyleUtility.RegisterJQuerySpinedit();
            ClientScriptUtility.RegisterJQuerySpinedit();

            // The JavaScript function to change the value in text box.
            Page.ClientScript.RegisterClientScriptBlock(
                typeof(TimeBox), DeclareClientScriptBlockKey,
                    "function __EvvaVik_ZalriNia_Framework_Web_UI_WebControls_TimeBox(target, value, cursor, isUp) {\r\n" +
                    "    var minute = NaN;\r\n" +
                    "    if (value.length) {\r\n" +
                    "        var p = value.indexOf(':');\r\n" +
                    "        if (p == -1) {\r\n" +
                    "            minute = value - 0;\r\n" +
                    "        } else {\r\n" +
                    "            minute = (value.substr(0, p) * 60) + (value.substr(p + 1) - 0);\r\n" +
                    "        }\r\n" +
                    "    }\r\n" +
                    "    if (!isNaN(minute)) {\r\n" +
                    "        var stepValue = target.options.stepValue;\r\n" +
                    "        var adjustStep = (stepValue != 1);\r\n" +
                    "\r\n" +
                    "        if (stepValue < 60 && p != -1 && cursor != null && cursor >= value.length - p) {\r\n" +
                    "            stepValue = 60;\r\n" +
                    "            adjustStep = false;\r\n" +
                    "        }\r\n" +
                    "\r\n" +
                    "        minute += stepValue * (isUp ? 1 : -1);\r\n" +
                    "        if (minute < 0) {\r\n" +
                    "            minute += (60 * 24);\r\n" +
                    "        }\r\n" +
                    "        if (adjustStep) {\r\n" +
                    "            var oddValue = minute % stepValue;\r\n" +
                    "            if (oddValue != 0) {\r\n" +
                    "                minute += (isUp ? -oddValue : stepValue - oddValue);\r\n" +
                    "            }\r\n" +
                    "        }\r\n" +
                    "        if (isUp) {\r\n" +
                    "            var maxValue = target.options.maxValue;\r\n" +
                    "            if (maxValue != null && minute > maxValue) {\r\n" +
                    "                return value;\r\n" +
                    "            }\r\n" +
                    "        } else {\r\n" +
                    "            var minValue = target.options.minValue;\r\n" +
                    "            if (minValue != null && minute < minValue) {\r\n" +
                    "                return value;\r\n" +
                    "            }\r\n" +
                    "        }\r\n" +
                    "    } else {\r\n" +
                    "        minute = target._getDefaultValue();\r\n" +
                    "    }\r\n" +
                    "    var hour = Math.floor(minute / 60) % 24;\r\n" +
                    "    minute %= 60;\r\n" +
                    "    return (hour >= 10 ? hour : '0' + hour)\r\n" +
                    "        + ':' + (minute >= 10 ? minute : '0' + minute);\r\n" +
                    "}\r\n", true);

            // Create init arguments and initializes TimeBox control.
            Page.ClientScript.RegisterClientScriptBlock( typeof(TimeBox), InitializeClientScriptBlockKey + UniqueID,
                "jQuery(document).ready(function($) {\r\n" +
                "    var $target = $('#" + ClientID + "');\r\n" +
                "    $target.spinedit({\r\n" +
                "        disabled: " + (IsEnabled ? "false" : "true") + ",\r\n" +
                "        showButton: " + (ShowSpinButton ? "true" : "false") + ",\r\n" +
                "        repeatWait: " + RepeatWait + ",\r\n" +
                "        repeatInterval: " + RepeatInterval + ",\r\n" +
                "        stepValue: " + StepValue + ",\r\n" +
                "        minValue: " + (MinimumValue.HasValue ? MinimumValue.Value.ToString(CultureInfo.InvariantCulture) : "null") + ",\r\n" +
                "        maxValue: " + (MaximumValue.HasValue ? MaximumValue.Value.ToString(CultureInfo.InvariantCulture) : "null") + ",\r\n" +
                "        chars: '0123456789:',\r\n" +
                "        increment: function(target, value, cursor) {\r\n" +
                "            return __EvvaVik_ZalriNia_Framework_Web_UI_WebControls_TimeBox(target, value, cursor, true);\r\n" +
                "        },\r\n" +
                "        decrement: function(target, value, cursor) {\r\n" +
                "            return __EvvaVik_ZalriNia_Framework_Web_UI_WebControls_TimeBox(target, value, cursor, false);\r\n" +
                "        }\r\n" +
                "    });\r\n" +
                "});\r\n", true);
        }

        /// <summary>
        /// Adds HTML attributes and styles that need to be rendered to the specified <see cref="HtmlTextWriter"/>. 
        /// This method is used primarily by control developers.
        /// </summary>
        /// <param name="writer">
        /// A <see cref="HtmlTextWriter"/> that represents the output stream to render HTML content on the client.
        /// </param>
        protected override void AddAttributesToRender(HtmlTextWriter writer) {
            base.AddAttributesToRender(writer);
            if (RenderingMode != RenderingMode.Browser) {
                return;
            }

            int? time = MinimumValue;
            // Only 0..1439 is written for min, since a larger value would format past "23:59".
            if (time != null && 0 <= time.Value && time.Value < 1440) {
                writer.AddAttribute("min", FormatTime(time.Value));
            }

            time = MaximumValue;
            // Only 0..1439 is written for max, since a larger value would format past "23:59".
            if (time != null && 0 <= time.Value && time.Value < 1440) {
                writer.AddAttribute("max", FormatTime(time.Value));
            }

            int stepValue = StepValue;
            // The HTML step attribute is in seconds, so a step of 15 minutes is written as 900; a
            // step of 1 is the browser default and is omitted.
            if (stepValue > 1) {
                writer.AddAttribute("step", (stepValue * 60).ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Formats minutes as "hh:mm" with invariant digits, for example 75 gives "01:15".
        /// </summary>
        private static string FormatTime(int minutes) {
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}",  minutes / 60, minutes % 60);
        }
    }
}
