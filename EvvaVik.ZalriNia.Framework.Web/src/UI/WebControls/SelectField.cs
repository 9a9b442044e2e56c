/*
 * Renders a grid column of per-row check boxes (MultiSelect) or radio buttons, with an optional
 * select-all check box in the header and footer. InitializeCell routes each cell by type; data
 * cells get one control whose DataBinding handler reads DataField from the row and sets Checked.
 * Check boxes all get a CSS class built from DataField, and the select-all box's client onclick
 * script uses jQuery to set every box with that class inside its grid element. In single-select
 * mode, reflection on non-public RadioButton members rewrites each button's group name, so buttons
 * in different rows share one group.
 */
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Web;
using System.Text.RegularExpressions;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTargetAttribute]
    [WebDescription("Description_SelectField")]
    public class SelectField : DataControlField
    {
        private const string MultiSelectKey = "MultiSelect";
        private const string HeaderSelectKey = "HeaderSelect";
        private const string FooterSelectKey = "FooterSelect";
        private const string DataFieldKey = "DataField";
        private const string TextKey = "Text";
        private const string ValueAttributeName = "value";
        /// <summary>
        /// Resolved once when the type is first used; null when RadioButton has no non-public
        /// instance member of that name and type. That also applies to the next two fields.
        /// </summary>
        private static readonly MemberValueAccessor RadioButtonIdSeparatorAccessor = InitializeRadioButtonIdSeparatorAccessor();
        private static readonly MemberValueAccessor RadioButtonUniqueGroupNameFieldAccessor = InitializeRadioButtonUniqueGroupNameFieldAccessor();
        private static readonly MemberValueAccessor RadioButtonUniqueGroupNamePropertyAccessor = InitializeRadioButtonUniqueGroupNamePropertyAccessor();

        /// <summary>
        /// Passed by reference on every GetValue call, so whatever BoundFieldUtility stores here
        /// stays for later rows.
        /// </summary>
        private PropertyDescriptor boundFieldDescriptor;

        public SelectField()
        {
            ControlInitializer.ApplyProperties(this);
        }

        [WebCategory("Behavior")]
        [WebDescription("Description_MultiSelect")]
        [DefaultValue(true)]
        [Themeable(false)]
        public bool MultiSelect {
            // An unset key yields true, matching DefaultValue(true). The same holds for
            // HeaderSelect and FooterSelect.
            get { return (bool?)this.ViewState[MultiSelectKey] ?? true; }
            set { this.ViewState[MultiSelectKey] = value; }
        }

        [WebCategory("Behavior")]
        [WebDescription("Description_HeaderSelect")]
        [DefaultValue(true)]
        [Themeable(false)]
        public bool HeaderSelect {
            get { return (bool?)this.ViewState[HeaderSelectKey] ?? true; }
            set { this.ViewState[HeaderSelectKey] = value; }
        }

        [WebCategory("Behavior")]
        [WebDescription("Description_FooterSelect")]
        [DefaultValue(true)]
        [Themeable(false)]
        public bool FooterSelect {
            get { return (bool?)this.ViewState[FooterSelectKey] ?? true; }
            set { this.ViewState[FooterSelectKey] = value; }
        }

        [WebCategory("Data")]
        [WebDescription("Description_DataField")]
        [DefaultValue("")]
        [TypeConverter("System.Web.UI.Design.DataSourceViewSchemaConverter, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [Themeable(false)]
        public virtual string DataField {
            get { return (string)(this.ViewState[DataFieldKey] ?? string.Empty); }
            set {
                // Assigning the current value returns early, so OnFieldChanged fires only on a
                // real change.
                if (Equals(value, this.ViewState[DataFieldKey])) {
                    return;
                }

                this.ViewState[DataFieldKey] = value;
                this.OnFieldChanged();
            }
        }

        [WebCategory("Appearance")]
        [WebDescription("Description_Text")]
        [DefaultValue("")]
        [Localizable(true)]
        public virtual string Text {
            get { return (string)(this.ViewState[TextKey] ?? string.Empty); }
            set {
                if (Equals(value, this.ViewState[TextKey])) {
                    return;
                }

                this.ViewState[TextKey] = value;
                this.OnFieldChanged();
            }
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);

            switch (cellType) {
                case DataControlCellType.Header:
                    this.InitializeHeaderCell(cell, rowState);
                    break;
                case DataControlCellType.DataCell:
                    this.InitializeDataCell(cell, rowState);
                    break;
                case DataControlCellType.Footer:
                    this.InitializeFooterCell(cell, rowState);
                    break;
            }
        }

        /// <summary>
        /// Returns null for an empty cell or when the first child is not a check box or radio
        /// button. In a header that holds only a text Literal, the `as` cast yields null.
        /// </summary>
        internal static ICheckBoxControl GetCheckBoxControl(DataControlFieldCell cell)
        {
            if (cell.Controls.Count == 0) {
                return null;
            }
            return cell.Controls[0] as ICheckBoxControl;
        }

        /// <summary>
        /// Returning this subclass means a cloned field keeps its type and runs ApplyProperties.
        /// CopyProperties then fills in the values.
        /// </summary>
        protected override DataControlField CreateField()
        {
            return new SelectField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            ((SelectField)newField).MultiSelect = this.MultiSelect;
            ((SelectField)newField).HeaderSelect = this.HeaderSelect;
            ((SelectField)newField).FooterSelect = this.FooterSelect;
            ((SelectField)newField).DataField = this.DataField;
            ((SelectField)newField).Text = this.Text;

            base.CopyProperties(newField);
        }

        protected virtual void InitializeHeaderCell(DataControlFieldCell cell, DataControlRowState rowState)
        {
            this.InitializeHeaderOrFooterCell(cell, this.HeaderSelect, this.HeaderText);
        }

        protected virtual void InitializeFooterCell(DataControlFieldCell cell, DataControlRowState rowState)
        {
            this.InitializeHeaderOrFooterCell(cell, this.FooterSelect, this.FooterText);
        }

        /// <summary>
        /// Adds exactly one control per data cell, so GetCheckBoxControl can find it at index 0.
        /// </summary>
        protected virtual void InitializeDataCell(DataControlFieldCell cell, DataControlRowState rowState)
        {
            Control target;
            if (this.MultiSelect) {
                var checkbox = new CheckBox {
                    Text = this.Text
                };
                checkbox.PreRender += this.DataRowCheckBoxOnPreRender;
                target = checkbox;
            }
            else {
                var radioButton = new RadioButton {
                    Text = this.Text
                };
                target = radioButton;

                // If any of the three reflected members is missing, no Init handler is attached
                // and the radio buttons keep their default per-row grouping.
                if (RadioButtonIdSeparatorAccessor != null &&
                    RadioButtonUniqueGroupNameFieldAccessor != null &&
                    RadioButtonUniqueGroupNamePropertyAccessor != null) {
                    // DataBound에서 Attributes 에 인덱스값을 걸기 때문에
                    // UniqueID가 변하기 전에 이벤트를 등록해야 한다.
                    radioButton.Init += RadioButtonOnInit;
                }
            }
            cell.Controls.Add(target);
            // Binding is deferred to the control's DataBinding event, which gives OnDataBindField
            // the row through NamingContainer.
            target.DataBinding += this.OnDataBindField;
        }

        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            // An empty DataField leaves the control visible and unchecked, so the user sets the
            // selection.
            if (string.IsNullOrEmpty(this.DataField)) {
                return;
            }

            var checkbox = sender as ICheckBoxControl;
            if (checkbox == null) {
                return;
            }

            var control = (Control)sender;
            var container = control.NamingContainer;

            var value = this.GetValue(container);
            // A null or DBNull field value hides the control for that row instead of showing it
            // unchecked.
            if (value == null || value == DBNull.Value) {
                control.Visible = false;
                return;
            }

            control.Visible = true;

            bool isChecked;
            if (value is bool) {
                isChecked = (bool)value;
            }
            else {
                // Non-bool values go through bool.TryParse of their string form. "True" or "false"
                // parse, but "1" does not and returns with Checked left as it was, while the
                // control stays visible.
                if (!bool.TryParse(value.ToString(), out isChecked)) {
                    return;
                }
            }
            checkbox.Checked = isChecked;
        }

        protected virtual object GetValue(Control controlContainer)
        {
            return BoundFieldUtility.GetValue(controlContainer, this.DataField, ref this.boundFieldDescriptor, this.DesignMode, this.GetDesignTimeValue);
        }

        protected virtual object GetDesignTimeValue()
        {
            return Resources.Sample_Databound_Text;
        }

        /// <summary>
        /// Check boxes are added only in multi-select mode, so this select-all box never sits
        /// beside radio buttons.
        /// </summary>
        protected virtual Control CreateAllSelectCheckBox()
        {
            var allSelectCheckBox = new CheckBox();
            allSelectCheckBox.PreRender += this.AllSelectCheckBoxOnPreRender;
            return allSelectCheckBox;
        }

        private static MemberValueAccessor InitializeRadioButtonIdSeparatorAccessor()
        {
            var property = MemberFinder.GetProperty(typeof(RadioButton), "IdSeparator", BindingFlags.Instance | BindingFlags.NonPublic, typeof(char));
            return (property != null) ? MemberValueAccessor.GetInstance(property) : null;
        }

        private static MemberValueAccessor InitializeRadioButtonUniqueGroupNameFieldAccessor()
        {
            var field = MemberFinder.GetField(typeof(RadioButton), "_uniqueGroupName", BindingFlags.Instance | BindingFlags.NonPublic, typeof(string));
            return (field != null) ? MemberValueAccessor.GetInstance(field) : null;
        }

        private static MemberValueAccessor InitializeRadioButtonUniqueGroupNamePropertyAccessor()
        {
            var property = MemberFinder.GetProperty(typeof(RadioButton), "UniqueGroupName", BindingFlags.Instance | BindingFlags.NonPublic, typeof(string));
            return (property != null) ? MemberValueAccessor.GetInstance(property) : null;
        }

        private static void RadioButtonOnInit(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;

            // radioButton UniqueID를 강제로 지정하여 클라이언트에서 접근시에도 문제 없도록 변경한다.
            radioButton.Attributes[ValueAttributeName] = radioButton.UniqueID;

            // The property read gives the computed group name; the rewritten value is written back
            // to the private field, so later reads of the property return it.
            string uniqueGroupName = (string)RadioButtonUniqueGroupNamePropertyAccessor.GetValue(sender);
            if (uniqueGroupName == null) {
                return;
            }
            string escapeIdSeparator = Regex.Escape(RadioButtonIdSeparatorAccessor.GetValue(sender).ToString());
            // Removes the second-to-last segment of the separator-delimited name. With separator
            // '$', "Grid$ctl02$ctl00" becomes "Grid$ctl00". Rows whose names differ only in that
            // segment then share one group, so only one radio button across them can be selected.
            // A name with fewer than three segments does not match and is unchanged.
            uniqueGroupName = Regex.Replace(uniqueGroupName, escapeIdSeparator + "[^" + escapeIdSeparator + "]+(?<value>" + escapeIdSeparator + "[^" + escapeIdSeparator + "]+)$", "${value}");
            RadioButtonUniqueGroupNameFieldAccessor.SetValue(sender, uniqueGroupName);
        }

        private void InitializeHeaderOrFooterCell(DataControlFieldCell cell, bool showCheckBox, string text)
        {
            // The select-all check box is added only in multi-select mode when the header or
            // footer flag is on. Any text follows it as a Literal, and empty text adds nothing.
            if (this.MultiSelect) {
                if (showCheckBox) {
                    cell.Controls.Add(this.CreateAllSelectCheckBox());
                }
            }

            if (string.IsNullOrEmpty(text)) {
                return;
            }

            var literal = new Literal {
                Text = text
            };
            cell.Controls.Add(literal);
        }

        private void DataRowCheckBoxOnPreRender(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Set at PreRender, so the class reflects the DataField in effect at render time. It
            // matches the select-all selector built from the same method.
            checkBox.InputAttributes["class"] = this.GetTargetCheckBoxStyleName();
        }

        private void AllSelectCheckBoxOnPreRender(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            checkBox.InputAttributes["class"] = this.GetTargetCheckBoxStyleName();

            // Without a Page, the box gets only its class and no jQuery registration or onclick
            // script.
            if (checkBox.Page == null) {
                return;
            }

            ClientScriptUtility.RegisterJQuery();

            // The selector searches inside the element whose id is the client ID of the check
            // box's naming container's naming container. It sets every check box with this field's
            // class to the clicked box's state, and returning true lets the click proceed.
            checkBox.InputAttributes["onclick"] = "return (function($, element) { $('#" + checkBox.NamingContainer.NamingContainer.ClientID + " input:checkbox." + this.GetTargetCheckBoxStyleName() + "').prop('checked', element.checked); return true; })(jQuery, this);";
        }

        private string GetTargetCheckBoxStyleName()
        {
            // Fields that share a DataField value share this class, so one field's select-all also
            // reaches the other field's check boxes within the same element.
            return "SFF-SelectField-" + this.DataField;
        }
    }
}
