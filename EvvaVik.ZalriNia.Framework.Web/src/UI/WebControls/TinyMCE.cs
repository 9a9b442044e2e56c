using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Json;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using Pair = System.Web.UI.Pair;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>
    /// Represents a <see cref="TextBox"/> control that contains a rich text editor setup to edit the HTML contents in the source area.
    /// </summary>
    [ControlInitializerTarget]
    [DefaultProperty("Text")]
    [PersistChildren(false)]
    [ValidationProperty("Text")]
    [SupportsEventValidation]
    [DefaultEvent("TextChanged")]
    [ControlValueProperty("Text")]
    [WebDescription("Description_TinyMCE")]
    [ControlBuilder(typeof(TextBoxControlBuilder))]
    [Designer("System.Web.UI.Design.WebControls.PreviewControlDesigner, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DataBindingHandler("System.Web.UI.Design.TextDataBindingHandler, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public class TinyMCE : WebControl, IPostBackDataHandler, IEditableTextControl {
        private const string InitializeClientScriptBlockKey = "Initialize";
        private const string InitializeStartupScriptKey = "Initialize_";

        /// <summary>
        /// Used when Columns is 0, so the textarea always gets a cols attribute.
        /// </summary>
        private const int DefaultMultiLineColumns = 20;
        /// <summary>
        /// Used when Rows is 0, so the textarea always gets a rows attribute.
        /// </summary>
        private const int DefaultMultiLineRows = 2;

        private const string TextKey            = "Text";
        private const string ColumnsKey         = "Columns";
        private const string RowsKey            = "Rows";
        private const string WrapKey            = "Wrap";
        private const string ReadOnlyKey        = "ReadOnly";
        private const string LanguagesKey       = "Languages";

        private static readonly object EventTextChangedKey = new object();
        /// <summary>
        /// Language codes may be separated by whitespace, commas or vertical bars, in any mix.
        /// </summary>
        private static readonly Regex LanguagesSeparatorRegex = 
            new Regex(@"[\s,|]+", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

        /// <summary>
        /// Created on first access so that view state holds nothing for it until parameters are
        /// used.
        /// </summary>
        private ParameterCollection initializeParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="TinyMCE"/> class.
        /// </summary>
        public TinyMCE() {
            // Applies configured defaults before markup or code sets any property, so explicit
            // values win.
            ControlInitializer.ApplyProperties(this);
        }

        /// <summary>
        /// Occurs when the content of the text box changes between posts to the server.
        /// </summary>
        [WebCategory("Action")]
        [WebDescription("Description_TextChanged")]
        public event EventHandler TextChanged {
            add { Events.AddHandler(EventTextChangedKey, value); }
            remove { Events.RemoveHandler(EventTextChangedKey, value); }
        }

        /// <summary>
        /// Gets or sets the text displayed in the editable control.
        /// </summary>
        /// <value>The text. The default value is <lang cref="string.Empty"/>.</value>
        [Bindable(true)]
        [Localizable(true)]
        [Themeable(false)]
        [MergableProperty(false)]
        [DefaultValue((string) null)]
        [WebCategory("Appearance")]
        [WebDescription("Description_Text")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public virtual string Text {
            // A missing value reads as an empty string, so Text is never null for callers; it can
            // still be set to null.
            get { return (string) (ViewState[TextKey] ?? string.Empty); }
            set { ViewState[TextKey] = value; }
        }

        /// <summary>
        /// Gets or sets the width of the text box in average number of characters per line, 
        /// where the average is based on the width of the lowercase letter "x" and the capital letter "X".
        /// </summary>
        /// <value>
        /// The number of columns. The default value is 0. The value must be greater than or equal to 0.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">The value is negative.</exception>
        [Themeable(false)]
        [DefaultValue(0)]
        [WebCategory("Appearance")]
        [WebDescription("Description_Columns")]
        public virtual int Columns {
            get { return (int) (ViewState[ColumnsKey] ?? 0); }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value", Resources.ArgumentOutOfRange_InvalidColumns);
                }

                ViewState[ColumnsKey] = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of rows displayed in a text box.
        /// </summary>
        /// <value>The number of rows. The default value is 0.</value>
        /// <exception cref="ArgumentOutOfRangeException">The value is negative.</exception>
        [Themeable(false)]
        [DefaultValue(0)]
        [WebCategory("Behavior")]
        [WebDescription("Description_Rows")]
        public virtual int Rows {
            get { return (int) (ViewState[RowsKey] ?? 0); }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value", Resources.ArgumentOutOfRange_NeedNonNegNum);
                }

                ViewState[RowsKey] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text content wraps within a multiline 
        /// <see cref="TextBox"/> control.
        /// </summary>
        /// <value>
        /// <lang cref="true"/> if the text content wraps within a multiline <see cref="TextBox"/> control; 
        /// otherwise, <lang ref="false"/>. The default value is <lang cref="true"/>.
        /// </value>
        [DefaultValue(true)]
        [WebCategory("Layout")]
        [WebDescription("Description_Wrap")]
        public virtual bool Wrap {
            get { return (bool) (ViewState[WrapKey] ?? true); }
            set { ViewState[WrapKey] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text displayed in the <see cref="TextBox"/> control can be changed.
        /// </summary>
        /// <value>
        /// <lang cref="true"/> if the text control is read-only; otherwise, <lang cref="false"/>. 
        /// The default is <lang cref="false"/>.
        /// </value>
        [Bindable(true)]
        [Themeable(false)]
        [DefaultValue(false)]
        [WebCategory("Behavior")]
        [WebDescription("Description_ReadOnly")]
        public virtual bool ReadOnly {
            get { return (bool) (ViewState[ReadOnlyKey] ?? false); }
            set { ViewState[ReadOnlyKey] = value; }
        }

        /// <summary>
        /// Gets or sets localization languages for text box control.
        /// </summary>
        /// <value>The default value is <lang cref="string.Empty"/>.</value>
        [Bindable(true)]
        [Themeable(false)]
        [DefaultValue((string) null)]
        [WebCategory("Appearance")]
        [WebDescription("Description_Languages")]
        public virtual string Languages {
            get { return (string) (ViewState[LanguagesKey] ?? string.Empty); }
            set { ViewState[LanguagesKey] = value; }
        }

        /// <summary>
        /// Gets the collection of <see cref="Parameter"/> objects for declarative initialize.
        /// </summary>
        /// <value>The collection of <see cref="Parameter"/> objects for declarative initialize.</value>
        [Themeable(false)]
        [MergableProperty(false)]
        [DefaultValue((string) null)]
        [WebCategory("Behavior")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [WebDescription("Description_InitializeParameters")]
        [Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public ParameterCollection InitializeParameters {
            get {
                // A collection made after tracking has begun must start tracking too, or its
                // changes would not reach view state.
                if (initializeParameters == null) {
                    initializeParameters = new ParameterCollection();
                    if (IsTrackingViewState) {
                        ((IStateManager) initializeParameters).TrackViewState();
                    }
                }

                return initializeParameters;
            }
        }

        /// <summary>
        /// Gets a value that identifies the textbox tag of an HTML textbox.
        /// </summary>
        /// <value>The <see cref="HtmlTextWriterTag.Textarea"/> value. This property is read-only.</value>
        [SuppressMessage("Microsoft.Design", "CA1726:UsePreferredTerms", MessageId = "Tag", 
            Justification = "OverrideProperty")]
        protected override HtmlTextWriterTag TagKey {
            get { return HtmlTextWriterTag.Textarea; }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection) {
            return LoadPostData(postDataKey, postCollection);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() {
            RaisePostDataChangedEvent();
        }

        /// <summary>
        /// Marks the beginning of tracking state changes.
        /// </summary>
        protected override void TrackViewState() {
            base.TrackViewState();
            if (initializeParameters != null) {
                ((IStateManager) initializeParameters).TrackViewState();
            }
        }

        /// <summary>
        /// Restores view-state information that was saved in a previous request.
        /// </summary>
        /// <param name="savedState">The object that contains the saved state of the HTML element.</param>
        protected override void LoadViewState(object savedState) {
            if (savedState == null) {
                return;
            }

            // The saved state is a Pair of the base state and the parameter state, matching
            // SaveViewState.
            Pair p = (Pair) savedState;
            base.LoadViewState(p.First);
            // Reading InitializeParameters here creates the collection only when parameter state
            // was saved.
            if (p.Second != null) {
                ((IStateManager) InitializeParameters).LoadViewState(p.Second);
            }
        }

        /// <summary>
        /// Saves any state that has occurred since the last page postback.
        /// </summary>
        /// <returns>
        /// Returns the HTML markup <see cref="Object"/> that represents the state of the control.
        /// </returns>
        protected override object SaveViewState() {
            Pair save = new Pair() { First = base.SaveViewState() };
            if (initializeParameters != null) {
                save.Second = ((IStateManager) initializeParameters).SaveViewState();
            }

            // Null is returned when neither part has state, which keeps the page's view state
            // smaller.
            return (save.First != null || save.Second != null ? save : null);
        }

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// </summary>
        protected override void DataBindChildren() {
            base.DataBindChildren();
            // Parameters are bound after the children so they can read values bound earlier in the
            // same pass.
            BoundParameter.DataBind(Page, initializeParameters);
        }

        /// <summary>
        /// When implemented by a class, processes postback data for an ASP.NET server control.
        /// </summary>
        /// <param name="postDataKey">The key identifier for the control.</param>
        /// <param name="postCollection">The collection of all incoming name values.</param>
        /// <returns><lang cref="true"/> if the server control's state changes as a result of the postback; 
        /// otherwise, <lang cref="false"/>.</returns>
        protected virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection) {
            if (Page != null) {
                // The posted key must match the one registered while rendering, or event
                // validation rejects the postback.
                Page.ClientScript.ValidateEvent(postDataKey, string.Empty);
            }

            string text = Text;
            string postData = postCollection[postDataKey];
            // A read-only or disabled editor keeps its server text, so a forged post cannot change
            // it.
            if (!ReadOnly && IsEnabled && !ComparePostData(text, postData)) {
                Text = postData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// When implemented by a class, signals the server control to notify the ASP.NET application 
        /// that the state of the control has changed.
        /// </summary>
        protected virtual void RaisePostDataChangedEvent() {
            OnTextChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="TextChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected virtual void OnTextChanged(EventArgs e) {
            EventHandler handler = (EventHandler) Events[EventTextChangedKey];
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);
            System.Web.UI.Page page = Page;
            if (page == null) {
                return;
            }

            ClientScriptUtility.RegisterTinyMCE();
            // Wraps the postback helper so editor content is copied into the textarea before the
            // form posts; the key is fixed, so the wrapper is installed once per page.
            page.ClientScript.RegisterClientScriptBlock(typeof(TinyMCE), InitializeClientScriptBlockKey,
                    "(function() {\r\n" +
                    "    var doPostBackWithOptions = WebForm_DoPostBackWithOptions;\r\n" +
                    "    if (doPostBackWithOptions) {\r\n" +
                    "        WebForm_DoPostBackWithOptions = function(options) {\r\n" +
                    "            tinyMCE.triggerSave(false, true);\r\n" +
                    "            doPostBackWithOptions(options);\r\n" +
                    "        };\r\n" +
                    "    }\r\n" +
                    "})();\r\n", true);
        }

        /// <summary>
        /// Overrides the <see cref="WebControl.AddAttributesToRender"/> method.
        /// This method is used primarily by control developers.
        /// </summary>
        /// <param name="writer">
        /// A <see cref="HtmlTextWriter"/> that represents the output stream to render HTML content on the client.
        /// </param>
        protected override void AddAttributesToRender(HtmlTextWriter writer) {
            System.Web.UI.Page page = Page;
            if (page != null) {
                // Throws unless the control sits inside a server form, since LoadPostData relies
                // on the posted field.
                page.VerifyRenderingInServerForm(this);
            }

            string uniqueID = UniqueID;
            if (!string.IsNullOrEmpty(uniqueID)) {
                writer.AddAttribute(HtmlTextWriterAttribute.Name, uniqueID);
            }

            int columns = Columns;
            writer.AddAttribute(HtmlTextWriterAttribute.Cols, 
                (columns > 0 ? columns : DefaultMultiLineColumns).ToString(NumberFormatInfo.InvariantInfo));

            int rows = Rows;
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, 
                (rows > 0 ? rows : DefaultMultiLineRows).ToString(NumberFormatInfo.InvariantInfo));

            if (!Wrap) {
                writer.AddAttribute(HtmlTextWriterAttribute.Wrap, "off");
            }

            if (ReadOnly) {
                writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            }

            // Only when the control is enabled itself but a parent is disabled; the base call
            // handles its own disabled state.
            if (Enabled && !IsEnabled) {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }

            if (page != null) {
                // Pairs with ValidateEvent in LoadPostData, using the same UniqueID and empty
                // argument.
                page.ClientScript.RegisterForEventValidation(uniqueID, string.Empty);
            }

            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// Renders the control to the specified <see cref="HtmlTextWriter"/>.
        /// </summary>
        /// <param name="writer">
        /// The <see cref="HtmlTextWriter"/> that receives the rendered HTML output.
        /// </param>
        protected override void Render(HtmlTextWriter writer) {
            RenderBeginTag(writer);
            // Text is HTML-encoded into the textarea body, and the editor reads the markup back
            // from there.
            WebUtility.HtmlEncode(Text, true, false, false, writer);
            RenderEndTag(writer);

            // register a script block
            System.Web.UI.Page page = Page;
            if (page == null) {
                return;
            }

            // A startup script runs after the textarea exists, and the UniqueID key gives one
            // editor init per instance.
            page.ClientScript.RegisterStartupScript(typeof(TinyMCE), InitializeStartupScriptKey + UniqueID,
                "tinyMCE.init(" + JsonOperator.ToString(CreateInitializeArguments()) + ");\r\n", true);
        }

        private static bool ComparePostData(string current, string postData) {
            // The textarea parser drops a leading line break, so a stored value beginning with
            // "\r\n" is equal to the same post without it.
            return current.Equals(postData, StringComparison.Ordinal) ||
                current.StartsWith("\r\n") && current.Substring(2).Equals(postData, StringComparison.Ordinal);
        }

        private Dictionary<string, object> CreateInitializeArguments() {
            // These fixed settings take precedence: a declarative parameter with the same key is
            // skipped below.
            Dictionary<string, object> dic = new Dictionary<string, object>() {
                { "mode", "exact" },
                { "elements", ClientID },
                { "language", GetLanguage() },
                { "nowrap", !Wrap },
                { "readonly", ReadOnly || !IsEnabled },
                { "add_form_submit_trigger", !ReadOnly && IsEnabled },
                { "add_unload_trigger", !ReadOnly && IsEnabled },
            };

            string cacheSuffix = ClientScriptUtility.GetTinyMCESuffix();
            if (!string.IsNullOrEmpty(cacheSuffix)) {
                dic.Add("cache_suffix", cacheSuffix);
            }

            if (!Width.IsEmpty) {
                dic.Add("width", Width);
            }
            if (!Height.IsEmpty) {
                dic.Add("height", Height);
            }

            // Parameters are not evaluated at design time, as there is no request context to read
            // from.
            if (initializeParameters != null && initializeParameters.Count > 0 && !DesignMode) {
                foreach (DictionaryEntry entry in initializeParameters.GetValues(Context, this)) {
                    string key = entry.Key.ToString();
                    if (dic.ContainsKey(key)) {
                        continue;
                    }

                    Parameter parameter = initializeParameters[key];
                    object value = entry.Value;
                    if (parameter != null && value != null) {
                        switch (parameter.Type) {
                        case TypeCode.Boolean:
                            // An empty string becomes null; text that is not a boolean is passed
                            // on unchanged as a string.
                            string text = value.ToString();
                            if (text.Length == 0) {
                                value = null;
                            } else {
                                bool booleanValue;
                                if (bool.TryParse(text, out booleanValue)) {
                                    value = booleanValue;
                                }
                            }
                            break;
                        case TypeCode.SByte:
                        case TypeCode.Byte:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            text = value.ToString();
                            if (text.Length == 0) {
                                value = null;
                            } else {
                                decimal decimalValue;
                                // Every numeric type code is sent as a decimal parsed with the
                                // invariant culture, for example "1.5" and "1e3" both parse.
                                if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, 
                                    out decimalValue)) {
                                    value = decimalValue;
                                }
                            }
                            break;
                        case TypeCode.Object:
                            // Object-typed values are emitted raw into the JSON, so they can hold
                            // script such as a callback.
                            value = (JsonRawValue) value.ToString();
                            break;
                        }
                    }

                    dic[key] = value;
                }
            }

            return dic;
        }

        /// <summary>
        /// Picks the first configured language matching the UI culture or one of its parents, for
        /// example "de-AT" then "de"; with no match the first listed language is used.
        /// </summary>
        private string GetLanguage() {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string languages = Languages;
            if (string.IsNullOrEmpty(languages)) {
                // With no languages configured, the two-letter code of the UI culture is used, for
                // example "fr".
                return culture.TwoLetterISOLanguageName;
            }

            string[] languageArray = LanguagesSeparatorRegex.Split(languages);
            if (languageArray.Length == 0) {
                return culture.TwoLetterISOLanguageName;
            }

            // Case-insensitive, so "EN-us" matches "en-US" but is returned as written in
            // Languages.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string language in languageArray) {
                dic[language] = language;
            }

            while (true) {
                string language;
                if (dic.TryGetValue(culture.Name, out language)) {
                    return language;
                }

                CultureInfo parent = culture.Parent;
                culture = parent;
                // Stops at the invariant culture, whose name is empty, so the loop cannot run
                // forever.
                if (string.IsNullOrEmpty(parent.Name)) {
                    break;
                }
            }

            // A leading separator gives an empty first element, in which case an empty language is
            // returned.
            return languageArray[0];
        }
    }
}
