/*
 * Extends the standard grid hyperlink field with text formatting flags, a collection of navigation
 * parameters, a navigation method and a dialog control ID, all stored in view state. When a data
 * cell holds a hyperlink, InitializeCell attaches handlers to that link's DataBinding and
 * PreRender events. During data binding, the parameters are either appended to the URL or
 * serialized to JSON and stored under the link's unique ID. At pre-render, if a dialog is named,
 * the resolved URL and the stored options are passed to that dialog's client-click registration.
 * The parameter collection's state is saved alongside the base state in a Pair.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Json;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>Web 服务器控件，允许控件插入到 ASP.NET 网页的 ASPX 文本中。</summary>
    [ControlInitializerTarget]
    [ParseChildren(true), PersistChildren(false)]
    [WebDescription("Description_HyperLinkField")]
    public class HyperLinkField : System.Web.UI.WebControls.HyperLinkField {
        /// <summary>与是否保持空格相关的属性键。</summary>
        private const string KeepSpaceKey = "KeepSpace";
        /// <summary>与是否保持换行相关的属性键。</summary>
        private const string KeepBreakKey = "KeepBreak";
        /// <summary>与是否编码 HTML 相关的属性键。</summary>
        private const string HtmlEncodeKey = "HtmlEncode";
        /// <summary>与发送方法相关的属性键。</summary>
        private const string NavigateMethodKey = "NavigateMethod";
        /// <summary>与对话框控件相关的属性键。</summary>
        private const string DialogControlKey = "DialogControl";
        /// <summary>请求参数的集合。</summary>
        private ParameterCollection navigateParameters;
        /// <summary>用指定属性初始化类的实例。</summary>
        public HyperLinkField() {
            // Runs on every new instance, including the clones produced through CreateField.
            ControlInitializer.ApplyProperties(this);
        }
        /// <summary>获取或设置用于保持空格的值。</summary>
        [Themeable(false), DefaultValue(false)]
        [WebCategory("Appearance"), WebDescription("Description_KeepSpace")]
        public virtual bool KeepSpace {
            // A missing view-state entry reads as false, which matches the DefaultValue attribute;
            // KeepBreak and HtmlEncode follow the same pattern.
            get { return (Boolean)(ViewState[KeepSpaceKey] ?? false); }
            set { ViewState[KeepSpaceKey] = value; }
        }

        /// <summary>获取或设置用于保持换行的值。</summary>
        [Themeable(false), DefaultValue(false)]
        [WebCategory("Appearance"), WebDescription("Description_KeepBreak")]
        public virtual bool KeepBreak {
            get { return (Boolean)(ViewState[KeepBreakKey] ?? false); }
            set { ViewState[KeepBreakKey] = value; }
        }

        /// <summary>获取或设置用于编码 HTML 的值。</summary>
        [Themeable(false), DefaultValue(false)]
        [WebCategory("Appearance"), WebDescription("Description_HtmlEncode")]
        public virtual bool HtmlEncode {
            // Encoding is off unless set; FormatDataTextValue reads this flag together with
            // KeepSpace and KeepBreak.
            get { return (Boolean)(ViewState[HtmlEncodeKey] ?? false); }
            set { ViewState[HtmlEncodeKey] = value; }
        }

        /// <summary>获取应用到字段列的动态值和参数的集合。</summary>
        [Themeable(false), MergableProperty(false), DefaultValue((string)null)]
        [PersistenceMode(PersistenceMode.InnerProperty), WebCategory("Behavior")]
        [Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [WebDescription("Description_NavigateParameters")]
        public ParameterCollection NavigateParameters {
            get {
                // The collection is created lazily, so a field that never touches its parameters
                // keeps the field null. InitializeCell, SaveViewState and the event handlers test
                // for null to skip parameter work.
                if (navigateParameters == null) {
                    navigateParameters = new ParameterCollection();
                    // A collection created after tracking has begun must start tracking itself, or
                    // changes made to it now would not be saved.
                    if (IsTrackingViewState) {
                        ((IStateManager)navigateParameters).TrackViewState();
                    }
                }
                return navigateParameters;
            }
        }

        /// <summary>获取或设置发送方式。</summary>
        [Themeable(false), DefaultValue("")]
        [WebCategory("Behavior"), WebDescription("Description_NavigateMethod")]
        public virtual string NavigateMethod {
            get { return (String)(ViewState[NavigateMethodKey] ?? string.Empty); }
            set {
                // Null is stored as an empty string, so the getter never returns null and the
                // handlers' empty checks treat unset and null alike.
                if (value == null) {
                    value = string.Empty;
                }
                ViewState[NavigateMethodKey] = value;
            }
        }

        /// <summary>获取或设置对话框的 ID。</summary>
        [Themeable(false), DefaultValue("")]
        [WebCategory("Behavior"), WebDescription("Description_DialogControl")]
        public virtual string DialogControl {
            get { return (String)(ViewState[DialogControlKey] ?? string.Empty); }
            set {
                // Same null-to-empty rule as NavigateMethod.
                if (value == null) {
                    value = string.Empty;
                }
                ViewState[DialogControlKey] = value;
            }
        }

        /// <summary>初始化单元格。</summary>
        /// <param name="cell">单元格。</param>
        /// <param name="cellType">单元格类型。</param>
        /// <param name="rowState">行状态。</param>
        /// <param name="rowIndex">行索引。</param>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex) {
            if (cell == null) {
                throw new ArgumentNullException("cell");
            }
            // The base class builds the cell's contents first; the hyperlink it creates is what
            // the handlers attach to below.
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            // Extra behaviour applies only to data cells of non-insert rows. The field must also
            // be visible, have a NavigateUrl and an existing parameter collection (which may be
            // empty), and not be in design mode.
            if (cellType != DataControlCellType.DataCell || (rowState & DataControlRowState.Insert) != 0 || !Visible || string.IsNullOrEmpty(NavigateUrl) || navigateParameters == null || DesignMode) {
                return;
            }
            // The cell's first control must be a HyperLink; any other layout ends in
            // NotSupportedException.
            if (cell.Controls.Count > 0) {
                HyperLink link = cell.Controls[0] as HyperLink;
                if (link != null) {
                    // DataBinding stores options or rewrites the URL, and PreRender later consumes
                    // them, so both handlers must be attached.
                    link.DataBinding += OnDataBindField;
                    link.PreRender += OnPreRenderField;
                    return;
                }
            }
            throw new NotSupportedException();
        }

        /// <summary>创建控件克隆副本的新实例。</summary>
        /// <returns>控件克隆副本。</returns>
        protected override DataControlField CreateField() {
            // Returns this subclass, so the base cloning path creates an instance that
            // CopyProperties can cast and fill.
            return new HyperLinkField();
        }

        /// <summary>将该类的属性复制到参数对象。</summary>
        /// <param name="newField">控件的克隆副本。</param>
        protected override void CopyProperties(DataControlField newField) {
            HyperLinkField field = (HyperLinkField)newField;
            field.KeepSpace = KeepSpace;
            field.KeepBreak = KeepBreak;
            field.HtmlEncode = HtmlEncode;
            field.NavigateMethod = NavigateMethod;
            field.DialogControl = DialogControl;

            // Assigned through the private field because NavigateParameters has no setter.
            field.navigateParameters = WebUtility.DeepClone(navigateParameters);
            base.CopyProperties(field);
        }

        /// <summary>保存已更改的 Web 控件状态值</summary>
        protected override void TrackViewState() {
            base.TrackViewState();
            // Only an existing collection is told to track here; one created later starts tracking
            // in the getter.
            if (navigateParameters != null) {
                ((IStateManager)navigateParameters).TrackViewState();
            }
        }

        /// <summary>将先前保存的视图状态信息加载回 Web 控件。</summary>
        /// <param name="savedState">要加载的先前保存的由全部状态足迹组成的对象。</param>
        protected override void LoadViewState(object savedState) {
            if (savedState == null) {
                return;
            }
            // The saved state is the Pair built by SaveViewState: First holds the base state and
            // Second holds the parameter collection's state.
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            // Reading NavigateParameters creates the collection on demand when parameter state was
            // saved but none exists yet.
            if (pair.Second != null) {
                ((IStateManager)NavigateParameters).LoadViewState(pair.Second);
            }
        }

        /// <summary>保存任何视图状态和控件状态的更改，这些更改自呈现页时开始。</summary>
        /// <returns>保存的视图状态。</returns>
        protected override object SaveViewState() {
            Pair viewState = new Pair {
                First = base.SaveViewState()
            };
            if (navigateParameters != null) {
                viewState.Second = ((IStateManager)navigateParameters).SaveViewState();
            }
            // Returns null when neither part has anything to save, and LoadViewState returns early
            // on null.
            if (viewState.First == null && viewState.Second == null) {
                return null;
            }
            return viewState;
        }

        /// <summary>按格式化字符串格式化 DataTextValue 属性的值。</summary>
        /// <param name="dataTextValue">DataTextValue 的值。</param>
        /// <returns>原始的 DataTextValue，使用格式化字符串设置格式。</returns>
        protected override string FormatDataTextValue(object dataTextValue) {
            string value = base.FormatDataTextValue(dataTextValue);
            // The base format string is applied first; the formatted text is then passed to
            // WebUtility.HtmlEncode with the three flags.
            return WebUtility.HtmlEncode(value, HtmlEncode, KeepSpace, KeepBreak);
        }

        /// <summary>当数据行绑定到数据源时出现。</summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void OnDataBindField(object sender, EventArgs e) {
            if (DesignMode) {
                return;
            }
            HyperLink link = (HyperLink)sender;
            // Parameter values are evaluated against the link's naming container, so a link
            // without one fails with an HttpException.
            Control owner = link.NamingContainer;
            if (owner == null) {
                throw new HttpException(Resources.Http_HyperLinkField_NoContainer);
            }
            string dialogControl = DialogControl;
            string navigateMethod = NavigateMethod;
            // With no dialog, no method, or a method of "GET" in any letter case, parameters go
            // into the URL and any options stored earlier for this link are removed. A dialog
            // "dlg" with method "post" takes the else branch instead.
            if (string.IsNullOrEmpty(dialogControl) || string.IsNullOrEmpty(navigateMethod) || string.Equals(navigateMethod, "GET", StringComparison.OrdinalIgnoreCase)) {
                SetNavigateOptions(link.UniqueID, null);
                if (navigateParameters != null && navigateParameters.Count > 0) {
                    // Only a non-empty collection rewrites the URL; an empty one leaves
                    // NavigateUrl unchanged.
                    link.NavigateUrl = WebUtility.CreateUrl(HttpContext.Current, owner, link.NavigateUrl, navigateParameters);
                }
            }
            else {
                // For other methods, the parameter values are serialized to JSON and kept in view
                // state under the link's unique ID for OnPreRenderField to read. An empty
                // collection passes null, which removes the entry.
                SetNavigateOptions(link.UniqueID, (navigateParameters != null && navigateParameters.Count > 0) ? JsonOperator.ToString(navigateParameters.GetValues(HttpContext.Current, owner)) : null);
            }
        }

        /// <summary>当数据行呈现在页之前出现。</summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void OnPreRenderField(object sender, EventArgs e) {
            string dialogControl = DialogControl;
            // Without a dialog, the link navigates normally and nothing is registered.
            if (string.IsNullOrEmpty(dialogControl)) {
                return;
            }
            HyperLink link = (HyperLink)sender;
            Control owner = link.NamingContainer;
            if (owner == null) {
                return;
            }
            string navigateMethod = NavigateMethod;
            string navigateUrl, navigateOptions;
            if (string.IsNullOrEmpty(navigateMethod) || string.Equals(navigateMethod, "GET", StringComparison.OrdinalIgnoreCase)) {
                navigateMethod = null;
                // When parameters exist, the URL was already rewritten during data binding and is
                // used unchanged; otherwise the raw NavigateUrl is resolved against the container.
                navigateUrl = (navigateParameters != null && navigateParameters.Count > 0) ? link.NavigateUrl : owner.ResolveClientUrl(link.NavigateUrl);
                navigateOptions = null;
            }
            else {
                // For other methods, the URL itself carries no parameters; they travel as the
                // stored options instead.
                navigateUrl = owner.ResolveClientUrl(link.NavigateUrl);
                navigateOptions = GetNavigateOptions(link.UniqueID);
            }
            // The dialog is looked up by ID relative to the link. For GET, the method is passed as
            // null and the options are null as well.
            WebUtility.FindControl<Dialog>(link, dialogControl).RegisterOnClientClick(link, navigateMethod, navigateUrl, navigateOptions);
        }

        /// <summary>与发送选项相关的属性键前缀。</summary>
        private const string NavigateOptionsKeyPrefix = "NavigateOptions:";
        /// <summary>获取发送选项。</summary>
        /// <param name="id">超链接的唯一 ID。</param>
        /// <returns>发送选项。</returns>
        private string GetNavigateOptions(string id) {
            // Each link's unique ID forms part of the key, so links in different rows keep
            // separate entries in this field's view state. Returns null when nothing is stored.
            return (string)ViewState[NavigateOptionsKeyPrefix + id];
        }

        /// <summary>设置发送选项。</summary>
        /// <param name="id">超链接的唯一 ID。</param>
        /// <param name="value">发送选项。</param>
        private void SetNavigateOptions(string id, string value) {
            // Null or empty removes the key rather than storing it, so GetNavigateOptions returns
            // null for it.
            if (string.IsNullOrEmpty(value)) {
                ViewState.Remove(NavigateOptionsKeyPrefix + id);
            }
            else {
                ViewState[NavigateOptionsKeyPrefix + id] = value;
            }
        }
    }
}
