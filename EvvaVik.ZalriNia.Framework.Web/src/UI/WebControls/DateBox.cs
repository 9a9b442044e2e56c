/*
 * Renders a single-line text box for dates in one of two ways. With RenderingMode.Browser it
 * becomes a native date input whose value, min and max use the ISO yyyy-MM-dd form. In any other
 * mode it stays a plain text input, and OnPreRender attaches a jQuery UI datepicker to it through
 * a per-control script. The text is the only store of the date: Value parses Text with the formats
 * from CreateDateFormats and writes dates back through FormatDate, so the two must agree for the
 * current culture and mode. The static regexes rewrite the culture's short date pattern into the
 * datepicker format, a validation pattern for DateBoxValidator, and a default MaxLength.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;

using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget]
    [WebDescription("Description_DateBox")]
    public class DateBox : TextBox
    {
        #region Fields

        /// <summary>
        /// OnPreRender adds UniqueID to this prefix, so each DateBox registers its own script
        /// block, and a repeat registration for the same control under this type and key is
        /// ignored.
        /// </summary>
        private const string InitializeClientScriptBlockKey = "Initialize_";

        // Legacy IE DOES NOT SUPPORT input[type='date']
        private const string RenderingModeKey = "RenderingMode";

        private const string ImageUrlKey = "ImageUrl";

        private const string ImageToolTipKey = "ImageToolTip";

        private const string ButtonTextKey = "ButtonText";

        private const string MaxLengthKey = "MaxLength";

        /// <summary>
        /// Both values are read back with a direct cast to DateTime?, so an unset key yields null
        /// rather than a default date.
        /// </summary>
        private const string MinimumValueKey = "MinimumValue";
        private const string MaximumValueKey = "MaximumValue";

        /// <summary>
        /// The native date input needs this ISO form. Browser mode parses with it alone, and script
        /// mode keeps it as the last fallback format.
        /// </summary>
        private static readonly string[] BrowserDateFormats = {"yyyy-MM-dd"};
        /// <summary>
        /// The word boundaries keep a short token from matching inside a longer one: \byy\b does
        /// not hit the yyyy in M/d/yyyy, and \bM\b does not hit MM.
        /// </summary>
        private static readonly Regex ShortYearRegex = new Regex(@"\byy\b", RegexOptions.None), LongYearRegex = new Regex(@"\byyyy\b", RegexOptions.None);
        /// <summary>
        /// MonthRegex and DayRegex match either width and are used to replace a whole token. The
        /// Short and Long variants each match exactly one width, for CreateDateFormats.
        /// </summary>
        private static readonly Regex MonthRegex = new Regex(@"\bMM?\b", RegexOptions.None), ShortMonthRegex = new Regex(@"\bM\b", RegexOptions.None), LongMonthRegex = new Regex(@"\bMM\b", RegexOptions.None);
        private static readonly Regex DayRegex = new Regex(@"\bdd?\b", RegexOptions.None), ShortDayRegex = new Regex(@"\bd\b", RegexOptions.None), LongDayRegex = new Regex(@"\bdd\b", RegexOptions.None);

        /// <summary>
        /// ValidationExpression builds this once per instance on its first read, from the mode and
        /// culture at that moment. Changes to either after that are not reflected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string validationExpression;

        #endregion Fields

        #region Constructors

        public DateBox()
        {
            ControlInitializer.ApplyProperties(this);
        }

        #endregion Constructors

        #region Properties

        [WebDescription("Description_RenderingMode")]
        [WebCategory("Appearance")]
        [Themeable(false)]
        [DefaultValue(RenderingMode.Default)]
        public virtual RenderingMode RenderingMode
        {
            // An unset mode reads as RenderingMode.Default. Every mode check in this class
            // compares only against Browser, so any other value takes the datepicker path.
            get { return (RenderingMode) (ViewState[RenderingModeKey] ?? RenderingMode.Default); }
            set { ViewState[RenderingModeKey] = value; }
        }

        // Legacy IE DOES NOT SUPPORT input[type='date']
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override TextBoxMode TextMode
        {
            get
            {
                // The getter ignores the stored base value and derives the mode from
                // RenderingMode: Browser renders a date input, and anything else a single-line
                // box.
                return RenderingMode == RenderingMode.Browser ? TextBoxMode.Date : TextBoxMode.SingleLine;
            }

            set
            {
                // Only SingleLine is accepted, which leaves RenderingMode as the only way to
                // switch to a date input.
                if (value != TextBoxMode.SingleLine) throw new ArgumentException(Resources.Argument_TextBox_TextBoxModeIsNotSingleLine);
                base.TextMode = value;
            }
        }

        /// <summary>
        /// These pass-through overrides exist only for their attributes, which hide the multi-line
        /// settings from designers and serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override int Rows
        {
            get { return base.Rows; }
            set { base.Rows = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override bool Wrap
        {
            get { return base.Wrap; }
            set { base.Wrap = value; }
        }

        [WebCategory("Appearance")]
        [DefaultValue("")]
        [WebDescription("Description_KeepStaticItems")]
        [Editor("System.Web.UI.Design.ImageUrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [UrlProperty]
        public virtual string ImageUrl
        {
            get { return (string) (ViewState[ImageUrlKey] ?? String.Empty); }
            set { ViewState[ImageUrlKey] = value; }
        }

        [DefaultValue("")]
        [WebDescription("Description_ImageToolTip")]
        [Localizable(true)]
        [WebCategory("Behavior")]
        public virtual string ImageToolTip
        {
            get { return (string) (ViewState[ImageToolTipKey] ?? String.Empty); }
            set { ViewState[ImageToolTipKey] = value; }
        }

        [Localizable(true)]
        [WebDescription("Description_ButtonText")]
        [DefaultValue("")]
        [WebCategory("Behavior")]
        public virtual string ButtonText
        {
            get { return (string) (ViewState[ButtonTextKey] ?? String.Empty); }
            set { ViewState[ButtonTextKey] = value; }
        }

        [TypeConverter(typeof (NullableExtendedConverter))]
        [DefaultValue(null)]
        [Bindable(true, BindingDirection.TwoWay)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // Using [DesignerSerializationVisibility] is not reliable, the property may still get serialized
        [WebCategory("Behavior")]
        [WebDescription("Description_DateBox_Value")]
        [Themeable(false)]
        public virtual DateTime? Value
        {
            get
            {
                // Empty text and text that matches none of the formats both read as null.
                // DateBoxValidator tells the two apart by checking the raw text itself.
                string text = Text;
                DateTime date;
                // Whitespace is tolerated anywhere, so padded input with a leading or trailing
                // space still parses.
                var dateStyles = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                                 DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal;
                return !String.IsNullOrEmpty(text) &&
                       DateTime.TryParseExact(text, CreateDateFormats(RenderingMode), CultureInfo.CurrentCulture, dateStyles, out date)
                          ? date : default(DateTime?);
            }
            set
            {
                // FormatDate's output for the current mode is one of the formats the getter
                // accepts, so a set value reads back as the same calendar date. Any time of day is
                // dropped.
                Text = value != null ? FormatDate(value.Value, RenderingMode) : String.Empty;
            }
        }

        [DefaultValue(null)]
        [WebDescription("Description_MinimumValue")]
        [WebCategory("Behavior")]
        [Themeable(false)]
        [TypeConverter(typeof (NullableExtendedConverter))]
        public virtual DateTime? MinimumValue
        {
            get { return (DateTime?) ViewState[MinimumValueKey]; }
            set { ViewState[MinimumValueKey] = value; }
        }

        [Themeable(false)]
        [TypeConverter(typeof (NullableExtendedConverter))]
        [WebDescription("Description_MaximumValue")]
        [DefaultValue(null)]
        [WebCategory("Behavior")]
        public virtual DateTime? MaximumValue
        {
            get { return (DateTime?) ViewState[MaximumValueKey]; }
            set { ViewState[MaximumValueKey] = value; }
        }

        public string ValidationExpression
        {
            get
            {
                // Tokens of the short date pattern are replaced in order: four-digit year,
                // two-digit year, month, then day. For yyyy-MM-dd this gives
                // [0-9]{4}-(1[0-2]|0?[1-9])-(3[0-1]|[12][0-9]|0?[1-9]). None of the inserted
                // fragments contains a letter that a later step looks for.
                if (validationExpression == null)
                {
                    string shortFormat = RenderingMode == RenderingMode.Browser ? BrowserDateFormats[0] : Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    try
                    {
                        validationExpression = DayRegex.Replace(
                            MonthRegex.Replace(
                                ShortYearRegex.Replace(
                                    LongYearRegex.Replace(shortFormat, "[0-9]{4}"), "[0-9]{2}"), "(1[0-2]|0?[1-9])"), "(3[0-1]|[12][0-9]|0?[1-9])");
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        // A timeout caches an empty string, so the replacement is not retried on
                        // later reads.
                        validationExpression = String.Empty;
                    }
                }
                return validationExpression;
            }
        }

        // There is a limited (if any) merit in limiting the length of the input value
        public override int MaxLength
        {
            get
            {
                // An explicit value, including 0, takes precedence over the derived length.
                object value = ViewState[MaxLengthKey];
                if (value != null) return (int) value;

                // Without an explicit value, the limit is the length of the short pattern after
                // padding month and day to two digits: M/d/yyyy becomes MM/dd/yyyy, length 10.
                string format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                try
                {
                    format = DayRegex.Replace(MonthRegex.Replace(format, "MM"), "dd");
                    return format.Length;
                }
                catch (RegexMatchTimeoutException)
                {
                    // On a timeout this returns 0, which the base text box treats as no limit.
                    return 0;
                }                
            }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                ViewState[MaxLengthKey] = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            // This pins the element to input. With TextMode limited to SingleLine or Date, the
            // control never needs a textarea.
            get { return HtmlTextWriterTag.Input; }
        }

        #endregion Properties

        #region Methods

        protected override void OnPreRender(EventArgs e)
        {
            // In browser mode nothing more is needed here, because min and max go out as
            // attributes in AddAttributesToRender.
            base.OnPreRender(e);
            if (RenderingMode == RenderingMode.Browser) return; // Legacy IE DOES NOT SUPPORT input[type='date']

            // The library scripts and styles are registered before the block that calls datepicker
            // on this control.
            ClientScriptUtility.RegisterJQueryUI();
            ClientScriptUtility.RegisterFireEvent();
            StyleUtility.RegisterJQueryUI();

            string imageUrl = ImageUrl, imageToolTip = ImageToolTip, buttonText = ButtonText;
            // An empty URL becomes null, so the script gets a null buttonImage and the button is
            // labelled with ButtonText instead of the tooltip.
            if (String.IsNullOrEmpty(imageUrl)) imageUrl = null;

            DateTime? minimumValue = MinimumValue, maximumValue = MaximumValue;

            // The URL is emitted as a string literal, the label is escaped for single quotes, and
            // the dates come from FormatDateScript. The picker shows only the image when
            // ButtonText is empty. On selection it fires the change event, so client handlers see
            // the picked date. When the control is not enabled, the picker is disabled right after
            // creation. The final true wraps the block in script tags.
            Page.ClientScript.RegisterClientScriptBlock(typeof (DateBox), InitializeClientScriptBlockKey + UniqueID, @"jQuery(document).ready(function($) {
    var $target = $('#" + ClientID + @"');
    $target.datepicker({
        showAnim: 'fadeIn',
        duration: 'fast',
        dateFormat: '" + GetDatePickerDateFormat() + @"',
        showOn: 'button',
        buttonImage: " + ClientScriptUtility.CreateStringLiteral(imageUrl != null ? ResolveClientUrl(imageUrl) : null) + @",
        buttonImageOnly: " + (String.IsNullOrEmpty(buttonText) ? "true" : "false") + @",
        buttonText: '" + ClientScriptUtility.EscapeStringForSingleQuotes(imageUrl != null ? imageToolTip : buttonText) + @"',
        minDate: " + FormatDateScript(minimumValue) + @",
        maxDate: " + FormatDateScript(maximumValue) + @",
        gotoCurrent: true,
        onSelect: function(dateText) { " + ClientScriptUtility.FireEventReference("this", "change") + @"; }
    });" + (IsEnabled ? String.Empty : @"
    $.datepicker._disableDatepicker($target[0]);") + @"
});
", true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Base attributes are written first. Only browser mode adds min and max, in the same
            // yyyy-MM-dd form as the value.
            base.AddAttributesToRender(writer);
            if (RenderingMode != RenderingMode.Browser) return; // Legacy IE DOES NOT SUPPORT input[type='date']

            RenderingMode renderingMode = RenderingMode;
            DateTime? minimumValue = MinimumValue;
            if (minimumValue != null) writer.AddAttribute("min", FormatDate(minimumValue.Value, renderingMode));
            DateTime? maximumValue = MaximumValue;
            if (maximumValue != null) writer.AddAttribute("max", FormatDate(maximumValue.Value, renderingMode));
        }

        private static string FormatDateScript(DateTime? date)
        {
            if (date == null) return "null";
            // JavaScript counts months from zero, so month 12 becomes 11. Invariant formatting
            // keeps the numbers as plain digits in any culture.
            return String.Format(CultureInfo.InvariantCulture, "new Date({0}, {1}, {2})", date.Value.Year, date.Value.Month - 1, date.Value.Day);
        }

        private static string FormatDate(DateTime date, RenderingMode renderingMode)
        {
            // Browser mode needs the ISO form for the input's value. Otherwise the culture's short
            // date is used, which matches the "d" entry in CreateDateFormats.
            return date.ToString(renderingMode == RenderingMode.Browser ? "yyyy-MM-dd" : "d", CultureInfo.CurrentCulture);
        }

        private static string[] CreateDateFormats(RenderingMode renderingMode)
        {
            if (renderingMode == RenderingMode.Browser) return BrowserDateFormats; // Legacy IE DOES NOT SUPPORT input[type='date']

            // For a pattern such as M/d/yyyy, the list accepts six formats. These are the
            // culture's short date, the pattern with MM and dd shrunk to M and d (unchanged here),
            // and the long date. The rest are the month-day pattern, the pattern with M and d
            // padded and the separator removed (MMddyyyy), and ISO yyyy-MM-dd.
            DateTimeFormatInfo dateTimeFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
            string shortFormat = dateTimeFormat.ShortDatePattern;
            string longMonth = LongDayRegex.Replace(LongMonthRegex.Replace(shortFormat, "M"), "d");
            string shortMonth = ShortDayRegex.Replace(ShortMonthRegex.Replace(shortFormat, "MM"), "dd");
            // The separator is removed twice, first whole and then trimmed. This also drops a
            // separator such as a dot with a trailing space when it appears without its space.
            return new[]
                       {
                           "d", longMonth, "D",
                           "M", shortMonth.Replace(dateTimeFormat.DateSeparator, String.Empty).Replace(dateTimeFormat.DateSeparator.Trim(), String.Empty),
                           "yyyy-MM-dd"
                       };
        }

        private static string GetDatePickerDateFormat()
        {
            // jQuery UI uses lowercase tokens, with yy for a four-digit year and y for a two-digit
            // year. After lowercasing, yy shrinks to y first and only then does yyyy become yy. So
            // M/d/yyyy gives m/d/yy and dd.MM.yy gives dd.mm.y; the reverse order would shrink the
            // new yy again.
            string format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            return LongYearRegex.Replace(ShortYearRegex.Replace(format.ToLowerInvariant(), "y"), "yy");
        }

        #endregion Methods
    }
}
