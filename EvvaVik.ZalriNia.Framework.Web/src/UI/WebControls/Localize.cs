/*
 * Localize control that loads its Text from a resource keyed by ResourceKey, or by "<ID>.Text"
 * when no key is set. It can also render inside a label element tied to another control. The
 * requiresText flag marks the text as stale: it starts true and is set again whenever ResourceKey
 * changes. EnsureText rebuilds the text only while the flag is set, which happens at OnInit, at
 * OnPreRender, and immediately on a key change after PreRender.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using WebProperties = EvvaVik.ZalriNia.Framework.Web.Properties;

    /// <summary>
    /// 国際化のオブジェクトを支援するクラスです。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_Localize")]
    public class Localize : System.Web.UI.WebControls.Localize {

        const string ResourceKeyKey = "ResourceKey";

        const string AssociatedControlIDKey = "AssociatedControlID";

        /// <summary>
        /// Set in OnPreRender; after that, a ResourceKey change rebuilds the text at once instead
        /// of waiting for a later EnsureText call.
        /// </summary>
        bool preRendered = false;

        /// <summary>
        /// Starts true, so the text is built at OnInit; BuildText clears it.
        /// </summary>
        bool requiresText = true;

        #region コンストラクタ

        /// <summary>
        /// Localize クラスの新しいインスタンスを初期化します。
        /// </summary>
        public Localize() {
            ControlInitializer.ApplyProperties(this);
        }
        #endregion

        #region public property

        /// <summary>
        /// ローカライズする為に使用するリソースキーを取得または設定します。
        /// </summary>
        [WebCategory("Appearance"), DefaultValue(""), Themeable(false), WebDescription("Description_ResourceKey")]
        public string ResourceKey {
            get { return (string) (this.ViewState[ResourceKeyKey] ?? string.Empty); }
            set {
                // Assigning the current key again is ignored, so it does not force a rebuild.
                if (ResourceKey == value) {
                    return;
                }
                this.ViewState[ResourceKeyKey] = value;
                this.RequiresText = true;
            }
        }

        /// <summary>
        /// このコントロールに関連付けるコントロールの ID を取得または設定します。
        /// </summary>
        [DefaultValue(""), TypeConverter(typeof(AssociatedControlConverter)), IDReferenceProperty, Themeable(false)]
        [WebCategory("Accessibility"), WebDescription("Description_AssociatedControlID")]
        public virtual string AssociatedControlID {
            get { return (string) (this.ViewState[AssociatedControlIDKey] ?? string.Empty); }
            set {
                if (AssociatedControlID == value) {
                    return;
                }
                this.ViewState[AssociatedControlIDKey] = value;
            }
        }
        #endregion

        #region protected

        /// <summary>
        /// テキストの生成が必要かどうかを取得または設定します。
        /// </summary>
        protected virtual bool RequiresText {
            get { return requiresText; }
            set {
                this.requiresText = value;
                // The immediate rebuild happens only after PreRender and never during a callback.
                // Before PreRender, the EnsureText call in OnPreRender picks up the change.
                if (value && this.preRendered && this.Page != null && !this.Page.IsCallback) {
                    EnsureText();
                }
            }
        }

        /// <summary>
        /// ページ初期化工程で発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            // Builds the text as soon as the control initializes, using the ResourceKey or ID
            // known at that point.
            EnsureText();
        }

        /// <summary>
        /// ページ描画の準備工程で発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnPreRender(EventArgs e) {
            this.preRendered = true;
            // Builds again if the key changed after OnInit or if the first build was skipped for
            // lack of an ID.
            EnsureText();
            base.OnPreRender(e);
        }

        /// <summary>
        /// コントロールを出力します。
        /// AssociatedControlID が指定されている場合は、関連付けたコントロールを対象とする
        /// label 要素で囲んで出力します。
        /// </summary>
        /// <param name="writer">サーバーコントロールの内容を記述するライター。</param>
        protected override void Render(HtmlTextWriter writer) {
            string controlID = this.AssociatedControlID;
            // Without an associated control, the plain text is rendered with no label element.
            if (string.IsNullOrEmpty(controlID)) {
                base.Render(writer);
                return;
            }
            Control control = this.FindControl(controlID);
            if (control == null) {
                // An unresolved ID throws at run time; in design mode, the label is rendered
                // without a for attribute.
                if (!this.DesignMode) {
                    throw new HttpException(Utility.Format(WebProperties.Resources.Http_Localize_ForNotFound, controlID, this.ID));
                }
            } else {
                // The for attribute uses the target's ClientID, the id that control renders in the
                // page.
                writer.AddAttribute(HtmlTextWriterAttribute.For, control.ClientID);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Label);
            base.Render(writer);
            writer.RenderEndTag();
        }

        /// <summary>
        /// 必要な場合にテキストを生成します。
        /// </summary>
        protected virtual void EnsureText() {
            if (!this.RequiresText) {
                return;
            }
            this.BuildText();
        }

        /// <summary>
        /// リソースからテキストを生成します。
        /// </summary>
        protected virtual void BuildText() {
            string key = this.ResourceKey;
            if (string.IsNullOrEmpty(key)) {
                string id = this.ID;
                // With neither a key nor an ID there is nothing to look up. RequiresText stays
                // true, so a later call can try again.
                if (id == null) {
                    return;
                }
                // For example, ID "Title" gives the key "Title.Text".
                key = string.Format(CultureInfo.InvariantCulture, "{0}.Text", id);
            }
            TemplateControl templateControl = this.TemplateControl;
            // Looked up for the current UI culture, passing the containing template's app-relative
            // path, or null when there is no template.
            string resource = ResourceUtility.GetResourceObject(key, CultureInfo.CurrentUICulture, (templateControl != null) ? templateControl.AppRelativeVirtualPath : null) as string;
            // A missing or non-string resource leaves Text unchanged, yet the text is still marked
            // as built. No retry happens until ResourceKey changes.
            if (resource != null) {
                this.Text = resource;
            }
            this.RequiresText = false;
        }
        #endregion
    }
}
