/*
 * List box that exposes the selection as one string when SelectionMode is Multiple: the selected
 * item values joined by MultiValueSeparator, a tab by default. In other modes the string is simply
 * SelectedValue. A value set through SelectedMultiValue is also kept in cachedSelectedMultiValue
 * and applied again after the next data binding, so it still takes effect when it was set before
 * the items were bound. Changing the selection through SelectedIndex, SelectedValue or
 * ClearSelection drops that pending value, so it cannot overwrite the newer choice.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// リストボックスのオブジェクトを支援するクラスです。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_ListBox")]
    public class ListBox : System.Web.UI.WebControls.ListBox {

        /// <summary>
        /// ViewState key under which a separator other than the default is stored.
        /// </summary>
        const string MultiValueSeparatorKey = "MultiValueSeparator";

        /// <summary>
        /// Pending multi-value selection from the SelectedMultiValue setter, reapplied after data
        /// binding; null means nothing is pending.
        /// </summary>
        string cachedSelectedMultiValue;

        #region コンストラクタ
        /// <summary>
        /// ListBox クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ListBox()
            : base() {
            ControlInitializer.ApplyProperties(this);
        }
        #endregion

        #region public property
        /// <summary>
        /// 選択された項目の値を連結する区切り文字を取得または設定します。
        /// </summary>
        [WebCategory("Data"), DefaultValue("\t"), Themeable(false), WebDescription("Description_MultiValueSeparator")]
        public string MultiValueSeparator {
            get {
                // An unset separator reads as a tab, so setting null restores the tab.
                return (string) (this.ViewState[MultiValueSeparatorKey] ?? "\t");
            }
            set {
                this.ViewState[MultiValueSeparatorKey] = value;
            }
        }

        /// <summary>
        /// 選択された項目の値を区切り文字で連結した文字列を取得または設定します。
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay), DefaultValue(""), Themeable(false)]
        [WebCategory("Behavior"), WebDescription("Description_SelectedMultiValue")]
        public string SelectedMultiValue {
            get {
                // In any mode other than Multiple, the property mirrors SelectedValue.
                if (this.SelectionMode != ListSelectionMode.Multiple) {
                    return this.SelectedValue;
                }
                string separator = this.MultiValueSeparator;
                StringBuilder builder = new StringBuilder();
                // Selected values are joined in item order. For example, items A, B and C with A
                // and C selected and a tab separator give "A\tC"; with no selection the result is
                // an empty string.
                foreach (ListItem item in this.Items) {
                    if (item.Selected) {
                        if (builder.Length > 0) {
                            builder.Append(separator);
                        }
                        builder.Append(item.Value);
                    }
                }
                return builder.ToString();
            }
            set {
                if (this.SelectionMode != ListSelectionMode.Multiple) {
                    this.SelectedValue = value;
                    return;
                }
                // The selection is applied to the current items and also cached, so a later data
                // binding that replaces the items applies it again. Null is cached as an empty
                // string, which clears the selection at that point.
                this.SelectListItems(value);
                this.cachedSelectedMultiValue = (value != null) ? value : String.Empty;
            }
        }

        /// <summary>
        /// 選択された項目のインデックスを取得または設定します。
        /// </summary>
        public override int SelectedIndex {
            get { return base.SelectedIndex; }
            set {
                // Selecting by index discards the pending multi-value, so the next data binding
                // does not override this choice.
                this.cachedSelectedMultiValue = null;
                base.SelectedIndex = value;
            }
        }

        /// <summary>
        /// 選択された項目の値を取得または設定します。
        /// </summary>
        public override string SelectedValue {
            get { return base.SelectedValue; }
            set {
                this.cachedSelectedMultiValue = null;
                base.SelectedValue = value;
            }
        }
        #endregion

        /// <summary>
        /// リストボックスのすべての項目の選択を解除します。
        /// </summary>
        public override void ClearSelection() {
            base.ClearSelection();
            this.cachedSelectedMultiValue = null;
        }

        /// <summary>
        /// 項目を指定したデータソースに結合し、保留中の選択値を適用します。
        /// </summary>
        /// <param name="dataSource">データを結合するデータソース。</param>
        protected override void PerformDataBinding(IEnumerable dataSource) {
            base.PerformDataBinding(dataSource);
            // After binding, the pending value is applied once to the new items and then dropped.
            if (this.cachedSelectedMultiValue == null) {
                return;
            }

            this.SelectListItems(this.cachedSelectedMultiValue);
            this.cachedSelectedMultiValue = null;
        }

        void SelectListItems(string multiValue) {
            // With no items nothing changes, and the cached value stays for the next data binding.
            if (this.Items.Count == 0) {
                return;
            }

            if (string.IsNullOrEmpty(multiValue)) {
                this.ClearSelection();
                return;
            }

            // Empty pieces are dropped and duplicates collapse into one key; for example,
            // "A\t\tA\tC" selects A and C. Every item whose value is not listed is deselected.
            string[] valueList = multiValue.Split(new string[] { this.MultiValueSeparator }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, object> valueSet = new Dictionary<string, object>(valueList.Length);
            foreach (string value in valueList) {
                valueSet[value] = null;
            }

            foreach (ListItem item in this.Items) {
                item.Selected = valueSet.ContainsKey(item.Value);
            }
        }
    }
}
