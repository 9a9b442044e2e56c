/*
 * Localized message whose resource text is formatted with the values of a ParameterCollection and
 * written either as is or HTML-encoded, depending on Mode. The collection is created on demand and
 * joins view-state tracking when it is created late. It is saved and restored as the second half
 * of a Pair, next to the base state. Data binding the control also binds the parameters, and
 * visibility is held in a plain field that starts false.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    using System;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Drawing.Design;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// LocalizedMessage のオブジェクトを支援するクラスです。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_LocalizedMessage")]
    [ParseChildren(true), PersistChildren(false), ToolboxData("<{0}:LocalizedMessage runat=\"server\" Text=\"message\"/>")]
    [ControlBuilder(typeof(ControlBuilder))]
    public class LocalizedMessage : Localize {

        /// <summary>
        /// Created on first access to TextParameters; while it is null, FormatText formats with no
        /// arguments.
        /// </summary>
        ParameterCollection textParameters;

        /// <summary>
        /// Backs Visible instead of the base storage, so visibility starts false for each instance.
        /// </summary>
        bool visible;

        #region コンストラクタ

        /// <summary>
        /// LocalizedMessage クラスの新しいインスタンスを初期化します。
        /// </summary>
        public LocalizedMessage() {
            ControlInitializer.ApplyProperties(this);
        }
        #endregion

        #region public property

        /// <summary>
        /// コントロールの表示状態を取得または設定します。
        /// </summary>
        [DefaultValue(false)]
        public override bool Visible {
            get { return this.visible; }
            set { this.visible = value; }
        }

        /// <summary>
        /// Text プロパティの書式設定に使用するパラメータのコレクションを取得します。
        /// </summary>
        [Themeable(false), DefaultValue(null)]
        [MergableProperty(false), PersistenceMode(PersistenceMode.InnerProperty)]
        [WebCategory("Appearance"), WebDescription("Description_LocalizedMessage_TextParameters")]
        [Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public ParameterCollection TextParameters {
            get {
                if (this.textParameters == null) {
                    this.textParameters = new ParameterCollection();
                    // A collection created after tracking began must start tracking too; otherwise
                    // its changes would not be saved in view state.
                    if (IsTrackingViewState) {
                        ((IStateManager) this.textParameters).TrackViewState();
                    }
                }
                return this.textParameters;
            }
        }
        #endregion

        #region protected

        /// <summary>
        /// 解析されたサブオブジェクトがコントロールの場合、子コントロールとして追加します。
        /// </summary>
        /// <param name="obj">コントロールに追加するオブジェクト。</param>
        protected override void AddParsedSubObject(object obj) {
            Control control = obj as Control;
            // Parsed objects that are not controls are ignored, and the base handling is bypassed.
            if (control != null) {
                this.Controls.Add(control);
            }
        }

        /// <summary>
        /// ViewState プロパティの変更追跡を開始します。
        /// </summary>
        protected override void TrackViewState() {
            base.TrackViewState();
            // Parameters created before tracking began are brought into tracking here.
            if (this.textParameters != null) {
                ((IStateManager) this.textParameters).TrackViewState();
            }
        }

        /// <summary>
        /// 保存された LocalizedMessage サーバーコントロールのビューステートを復元します。
        /// </summary>
        /// <param name="savedState">保存されたビューステートの値を表すオブジェクト。</param>
        protected override void LoadViewState(Object savedState) {
            if (savedState == null) {
                return;
            }
            // The state must be the Pair written by SaveViewState; any other type fails the cast
            // with InvalidCastException.
            Pair pair = (Pair) savedState;
            base.LoadViewState(pair.First);
            // Restoring parameter state goes through TextParameters, so it creates the collection
            // when needed.
            if (pair.Second != null) {
                ((IStateManager) this.TextParameters).LoadViewState(pair.Second);
            }
        }

        /// <summary>
        /// LocalizedMessage サーバーコントロールのビューステートを保存します。
        /// </summary>
        /// <returns>
        /// 保存するビューステート。格納する状態がない場合は null を返します。
        /// </returns>
        protected override object SaveViewState() {
            Pair vs = new Pair();
            // First holds the base state and Second the parameter state; null is returned when
            // both are empty.
            vs.First = base.SaveViewState();
            if (this.textParameters != null) {
                vs.Second = ((IStateManager) this.textParameters).SaveViewState();
            }
            return (vs.First == null && vs.Second == null) ? null : vs;
        }

        /// <summary>
        /// 子コントロールとテキストパラメータのデータ連結を行います。
        /// </summary>
        protected override void DataBindChildren() {
            base.DataBindChildren();

            // The parameters are bound against the page after the child controls.
            BoundParameter.DataBind(this.Page, this.textParameters);
        }

        /// <summary>
        /// 書式設定したテキストを、必要に応じてエンコードして出力します。
        /// </summary>
        /// <param name="writer">HTML ページの記述情報を表すライター。</param>
        protected override void Render(HtmlTextWriter writer) {
            string text = this.Text;
            // Empty text writes nothing, whatever the parameters are.
            if (string.IsNullOrEmpty(text)) {
                return;
            }
            // This override replaces Localize.Render, so AssociatedControlID adds no label element
            // here.
            text = this.FormatText(text);
            // Any mode other than Encode writes the formatted text as is; Encode HTML-encodes it
            // straight into the writer.
            if (this.Mode != LiteralMode.Encode) {
                writer.Write(text);
                return;
            }
            HttpUtility.HtmlEncode(text, writer);
        }

        /// <summary>
        /// テキストパラメータの値で文字列を書式設定します。
        /// </summary>
        /// <param name="value">書式設定する文字列。</param>
        /// <returns>書式設定した文字列。</returns>
        protected virtual string FormatText(string value) {
            object[] args;
            if (this.textParameters != null) {
                // Parameter values are evaluated against the current context and copied in
                // collection order, so the first parameter becomes argument 0 and the second
                // becomes argument 1.
                IOrderedDictionary parameters = this.textParameters.GetValues(this.Context, this);
                args = new object[this.textParameters.Count];
                parameters.Values.CopyTo(args, 0);
            } else {
                // Without parameters, the text still goes through Utility.Format with an empty
                // argument array.
                args = new object[0];
            }
            return Utility.Format(value, args);
        }
        #endregion
    }
}
