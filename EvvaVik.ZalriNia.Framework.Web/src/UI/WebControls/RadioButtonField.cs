/*
 * A grid column that shows one radio button per row, checked when the row's bound value equals
 * ValueToCompare converted to that value's type. InitializeDataCell adds the button to the cell.
 * In edit or insert rows, or when AlwaysEdit is set, the button is enabled and grouped; otherwise
 * it is disabled. InitializeDataCell also hooks the button's DataBinding to OnDataBindField, which
 * sets Checked, Text, GroupName and InnerValue. ExtractValuesFromCell later writes a checked
 * button's InnerValue back under DataField. The inherited formatting properties throw
 * NotSupportedException except while CopyProperties raises suppressPropertyThrows for the base
 * copy.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.ComponentModel;
using iWebRadioButton = EvvaVik.ZalriNia.Framework.Web.UI.WebControls.RadioButton;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Text;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 单选按钮控件字段。
	/// </summary>
	[WebDescription("Description_RadioButtonField")]
	[ControlInitializerTarget]
	public class RadioButtonField : BoundField
	{
		#region 构造函数

		/// <summary>
		/// 初始化 <see cref="RadioButtonField"/> 类的新实例。
		/// </summary>
		public RadioButtonField()
		{
			// 应用已使用 ControlInitializerTargetAttribute 修饰的控件中的外观
			ControlInitializer.ApplyProperties(this);
		}

		#endregion

		#region 属性

		private const string TextKey = "Text";
		/// <summary>
		/// 获取或设置与单选按钮控件相关的文本标签。
		/// </summary>
		/// <value>与单选按钮控件相关的文本标签。</value>
		[Themeable(false)]
		[DefaultValue("")]
		[WebCategory("Appearance")]
		[WebDescription("Description_Text")]
		[Localizable(true)]
		public virtual string Text
		{
			get
			{
				// An unset entry and a stored null both read back as an empty string.
				return (string)(ViewState[TextKey] ?? string.Empty);
			}
			set
			{
				// The comparison is against the raw stored value, not the getter's default. So
				// setting "" on an unset property still stores it and raises OnFieldChanged; only
				// a truly repeated value returns early.
				if (Equals(value, ViewState[TextKey]))
				{
					return;
				}
				ViewState[TextKey] = value;
				OnFieldChanged();
			}
		}

		private const string ValueToCompareKey = "ValueToCompare";
		/// <summary>
		/// 获取或设置要比较的值。
		/// </summary>
		/// <value>要比较的值。</value>
		[DefaultValue("True")]
		[WebCategory("Appearance")]
		[Themeable(false)]
		[Localizable(false)]
		[WebDescription("Description_ValueToCompare")]
		public virtual string ValueToCompare
		{
			get
			{
				// When unset this yields "True", matching the DefaultValue attribute, so a plain
				// bool column checks its true rows with no configuration.
				return (string)(ViewState[ValueToCompareKey] ?? "True");
			}
			set
			{
				if (Equals(value, ViewState[ValueToCompareKey]))
				{
					return;
				}
				ViewState[ValueToCompareKey] = value;
				OnFieldChanged();
			}
		}

		private const string GroupNameKey = "GroupName";
		/// <summary>
		/// 单选按钮控件所属的组。
		/// </summary>
		/// <value>单选按钮控件所属的组。</value>
		[WebCategory("Behavior")]
		[DefaultValue("")]
		[WebDescription("Description_GroupName")]
		[Themeable(false)]
		public virtual string GroupName
		{
			get
			{
				// Unlike Text and ValueToCompare, the setter below stores without comparing and
				// raises no OnFieldChanged.
				return (string)ViewState[GroupNameKey] ?? string.Empty;
			}
			set
			{
				ViewState[GroupNameKey] = value;
			}
		}

		private const string AlwaysEditKey = "AlwaysEdit";
		/// <summary>
		/// 获取或设置一个值，该值指示字段在所有模式下始终保持可编辑。
		/// </summary>
		/// <value>如果字段在所有模式下都始终保持可编辑，则为 <c>true</c>，否则为 <c>false</c>。预设为 <c>false</c>。</value>
		[WebDescription("Description_AlwaysEdit")]
		[DefaultValue(false)]
		[WebCategory("Behavior")]
		[Themeable(false)]
		public virtual bool AlwaysEdit
		{
			get
			{
				// Reads as false until a value is stored.
				return (bool)(ViewState[AlwaysEditKey] ?? (object)false);
			}
			set
			{
				ViewState[AlwaysEditKey] = (object)value;
			}
		}

		/// <summary>
		/// Set only during CopyProperties, on both the source and the clone, so the base copy can
		/// read and write the blocked properties. While it is set, the getters return fixed
		/// defaults and the setters discard their values.
		/// </summary>
		private bool suppressPropertyThrows;

		/// <summary>
		/// 获取或设置 <c>RadioButtonField</c> 对象内的字段是否设置为应用格式并显示单元格。
		/// </summary>
		/// <value>如果该字段被应用格式，则为 <c>true</c>；否则为 <c>false</c>。默认值为 <c>false</c>。</value>
		/// <exception cref="System.NotSupportedException">总是引发公开异常。</exception>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ApplyFormatInEditMode
		{
			get
			{
				// The same guard appears in every blocked property below: outside a copy, both
				// reading and writing throw.
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "ApplyFormatInEditMode" }));
				}
				return false;
			}
			set
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "ApplyFormatInEditMode" }));
				}
			}
		}

		/// <summary>
		/// 获取或设置用于显示绑定字段的文本的格式化字符串，值为 <see cref="String.Empty"/>。
		/// </summary>
		/// <value>一个格式化字符串，用于显示绑定字段并决定绑定字段的格式。默认值为 <see cref="String.Empty"/>。</value>
		/// <exception cref="System.NotSupportedException">总是引发公开异常。</exception>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string DataFormatString
		{
			get
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "DataFormatString" }));
				}
				return string.Empty;
			}
			set
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "DataFormatString" }));
				}
			}
		}

		/// <summary>
		/// 获取或设置一个值，该值指示绑定字段的值在显示前是否对该值进行 HTML 编码。
		/// </summary>
		/// <value>如果字段的值要在显示之前进行编码，则为 true；否则为 false。默认为 <c>false</c>。</value>
		/// <exception cref="System.NotSupportedException">总是引发公开异常。</exception>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override bool HtmlEncode
		{
			get
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "HtmlEncode" }));
				}
				return false;
			}
			set
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "HtmlEncode" }));
				}
			}
		}

		/// <summary>
		/// 获取或设置一个值，该值指示是否对 <see cref="BoundField.DataFormatString"/> 属性所指定的格式字符串进行 HTML 编码。
		/// </summary>
		/// <value><c>true</c> 表示应在格式化输出文本时对 <see cref="BoundField.DataFormatString"/> 属性所指定的格式字符串进行编码；否则为 <c>false</c>。默认为 <c>false</c>。</value>
		/// <exception cref="System.NotSupportedException">总是引发公开异常。</exception>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool HtmlEncodeFormatString
		{
			get
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "HtmlEncodeFormatString" }));
				}
				return false;
			}
			set
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "HtmlEncodeFormatString" }));
				}
			}
		}

		/// <summary>
		/// 获取或设置当数据源中的值为空引用时在控件中显示的文本。
		/// </summary>
		/// <value>在绑定字段值为 <see langword="null"/> 时绑定的字段中显示的文本。默认值为 <see cref="String.Empty"/>。</value>
		/// <exception cref="System.NotSupportedException">总是引发公开异常。</exception>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string NullDisplayText
		{
			get
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "NullDisplayText" }));
				}
				return string.Empty;
			}
			set
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "NullDisplayText" }));
				}
			}
		}

		/// <summary>
		/// 获取或设置一个值，该值指示是否将来自数据库的值转换为 <c>null</c>。
		/// </summary>
		/// <value>如果字段要把来自数据库的值转换为 <c>null</c> 则为 <c>true</c>，否则为 <c>false</c>。默认值为 <c>false</c>。</value>
		/// <exception cref="System.NotSupportedException">总是引发公开异常。</exception>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public override bool ConvertEmptyStringToNull
		{
			get
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "ConvertEmptyStringToNull" }));
				}
				return false;
			}
			set
			{
				if (!suppressPropertyThrows)
				{
					throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.NotSupported_Property, new object[] { "RadioButtonField", "ConvertEmptyStringToNull" }));
				}
			}
		}

		/// <summary>
		/// 获取一个值，该值指示是否对文本进行 HTML 编码。
		/// </summary>
		/// <value>是否对文本进行 HTML 编码。</value>
		/// <remarks>
		/// <para>当该方法返回 <c>true</c> 时，<see cref="BoundField.HtmlEncode"/> 属性可用于控制绑定值是否进行 HTML 编码。
		/// 当该方法返回 <c>false</c>，表示不管 <see cref="BoundField.HtmlEncode"/> 属性如何，绑定值均不进行 HTML 编码。</para>
		/// <para>如果该属性为 <c>false</c>，那么如果设置了 <see cref="BoundField.HtmlEncode"/> 为 <c>true</c>，则将引发异常。</para>
		/// </remarks>
		protected override bool SupportsHtmlEncode
		{
			get
			{
				// Returning false tells BoundField that HTML encoding does not apply to this
				// field.
				return false;
			}
		}

		#endregion

		#region 重写的方法

		/// <summary>
		/// 从数据控件字段的单元格中提取值。
		/// </summary>
		/// <param name="dictionary">用于存放提取出的字段值的集合。</param>
		/// <param name="cell">包含单选按钮控件的单元格。</param>
		/// <param name="rowState">行的状态。</param>
		/// <param name="includeReadOnly">是否包含只读（禁用）控件的值。</param>
		public override void ExtractValuesFromCell(IOrderedDictionary dictionary, DataControlFieldCell cell,
			DataControlRowState rowState, bool includeReadOnly)
		{
			// The cell must hold the radio button as its first control; otherwise the dictionary
			// is left untouched.
			if (cell.Controls.Count == 0)
			{
				return;
			}
			iWebRadioButton radioButton = cell.Controls[0] as iWebRadioButton;
			if (radioButton == null)
			{
				return;
			}

			// Disabled buttons are skipped unless includeReadOnly is set. A button is disabled in
			// display rows and in rows whose row control is disabled.
			if (!includeReadOnly && !radioButton.Enabled)
			{
				return;
			}

			// Unchecked buttons add nothing, so any existing entry for DataField is kept as it is.
			if (!radioButton.Checked)
			{
				return;
			}

			// InnerValue holds the compare value converted at binding time. Example: an int column
			// with ValueToCompare "1" stores the int 1. It is null when the bound value was null
			// or DBNull, and then the raw ValueToCompare string is stored instead.
			object newValue = radioButton.InnerValue ?? ValueToCompare;
			string dataField = DataField;
			// Existing keys are overwritten through the indexer, because Add would reject a
			// duplicate key.
			if (dictionary.Contains(dataField))
			{
				dictionary[dataField] = newValue;
			}
			else
			{
				dictionary.Add(dataField, newValue);
			}
		}

		/// <summary>
		/// 复制 <c>RadioButtonField</c> 对象的属性，改变了当前字段。
		/// </summary>
		/// <param name="newField">要将属性复制到的字段。</param>
		protected override void CopyProperties(DataControlField newField)
		{
			// The cast assumes newField is a RadioButtonField; CreateField supplies one on the
			// clone path.
			RadioButtonField field = (RadioButtonField)newField;

			field.Text = Text;
			field.ValueToCompare = ValueToCompare;
			field.GroupName = GroupName;
			field.AlwaysEdit = AlwaysEdit;

			// Both flags are needed because the base copy reads the blocked properties from this
			// field and writes them to the new one.
			suppressPropertyThrows = true;
			field.suppressPropertyThrows = true;

			try
			{
				base.CopyProperties(newField);
			}
			finally
			{
				// The finally block restores the throwing behaviour even when the base copy fails.
				suppressPropertyThrows = false;
				field.suppressPropertyThrows = false;
			}
		}

		/// <summary>
		/// 创建一个空的 <c>RadioButtonField</c> 对象。
		/// </summary>
		/// <returns>一个与 <c>RadioButtonField</c> 类相似的对象。</returns>
		protected override DataControlField CreateField()
		{
			return new RadioButtonField();
		}

		/// <summary>
		/// 获取要在数据绑定到模板时显示的值。
		/// </summary>
		/// <returns>要在数据绑定到模板时显示的对象。</returns>
		protected override object GetDesignTimeValue()
		{
			// With the default ValueToCompare, GetState converts "True" to the bool true, so the
			// design-time button appears checked.
			return true;
		}

		/// <summary>
		/// 初始化单元格中的控件并将其数据绑定到数据源中的字段。
		/// </summary>
		/// <param name="cell">要初始化的单元格。</param>
		/// <param name="rowState">行的状态。</param>
		protected override void InitializeDataCell(DataControlFieldCell cell, DataControlRowState rowState)
		{
			iWebRadioButton radioButton;
			bool bindData = false;
			// Example: an Edit row on a ReadOnly field without AlwaysEdit is not edited, so it
			// takes the disabled display branch.
			bool edit = AlwaysEdit || ((((rowState & DataControlRowState.Edit) != 0) && !ReadOnly) || ((rowState & DataControlRowState.Insert) != 0));
			if (edit)
			{
				radioButton = new iWebRadioButton()
				{
					ToolTip = HeaderText,
					GroupName = GetGroupName()
				};
				// Insert rows get a button but are not bound, unless AlwaysEdit is set; edit rows
				// bind only when DataField is non-empty.
				if ((DataField.Length > 0) && (AlwaysEdit || ((rowState & DataControlRowState.Edit) != 0)))
				{
					bindData = true;
				}
			}
			else if (DataField.Length > 0)
			{
				// This display button is disabled, so ExtractValuesFromCell ignores it unless
				// includeReadOnly is set. Its GroupName is assigned later, in OnDataBindField.
				radioButton = new iWebRadioButton()
				{
					Text = Text,
					Enabled = false,
				};
				bindData = true;
			}
			else
			{
				// A display row without a DataField leaves the cell empty.
				return;
			}

			cell.Controls.Add(radioButton);
			// An invisible field still adds the button but never binds it, so the button keeps its
			// unchecked defaults.
			if (bindData && Visible)
			{
				radioButton.DataBinding += OnDataBindField;
			}
		}

		/// <summary>
		/// 将数据绑定到单选按钮控件。
		/// </summary>
		/// <param name="sender">事件的源。</param>
		/// <param name="e">包含事件数据的对象。</param>
		/// <exception cref="System.Web.HttpException">数据源的类型与目标的类型不兼容。</exception>
		protected override void OnDataBindField(object sender, EventArgs e)
		{
			// Mono's BoundField binds the cell as well; the button binds through its own event.
			if (sender is DataControlFieldCell)
			{
				return;
			}
			Control control = (Control)sender;
			// Any other control type reaching this handler is reported with an HttpException that
			// names DataField.
			if (!(control is iWebRadioButton))
			{
				throw new HttpException(string.Format(CultureInfo.CurrentCulture, Resources.Http_RadioButtonField_WrongControlType, new object[] { DataField }));
			}
			iWebRadioButton radioButton = (iWebRadioButton)control;
			// An enabled button is disabled when the row control holding its cell is disabled.
			// This assumes the button sits directly in the cell and the cell directly in the row.
			if (radioButton.Enabled)
			{
				DataControlFieldCell cell = control.Parent as DataControlFieldCell;
				if (cell != null)
				{
					WebControl row = cell.Parent as WebControl;
					if ((row != null) && !row.Enabled)
					{
						radioButton.Enabled = false;
					}
				}
			}
			object dataValue;
			// The value is read from the naming container, the row. GetState decides the checked
			// state and yields the converted compare value.
			radioButton.Checked = GetState(GetValue(control.NamingContainer), out dataValue);
			radioButton.Text = Text;
			radioButton.GroupName = GetGroupName();
			// Stored so that ExtractValuesFromCell can post back a value of the column's own type.
			radioButton.InnerValue = dataValue;
		}

		#endregion

		#region 私有方法

		private string GetGroupName()
		{
			// Falls back to DataField when TextUtility.GetNotEmpty returns null. By default, the
			// buttons of one field then share a single group across rows.
			return TextUtility.GetNotEmpty(GroupName) ?? DataField;
		}

		private bool GetState(object value, out object valueToCompare)
		{
			// Null and DBNull never check the button, and the compare value stays null.
			if ((value == null) || Convert.IsDBNull(value))
			{
				valueToCompare = null;
				return false;
			}
			// String values are compared with the raw ValueToCompare through Equals, which is
			// case-sensitive. Example: "true" against the default "True" stays unchecked.
			if (value is string)
			{
				valueToCompare = ValueToCompare;
			}
			else
			{
				// Other types need a converter for the value's runtime type that accepts strings;
				// otherwise an HttpException names the field and type. Example: an int row value 5
				// with ValueToCompare "5" converts to 5 and matches.
				TypeConverter converter = TypeDescriptor.GetConverter(value);
				if (!converter.CanConvertFrom(typeof(string)))
				{
					throw new HttpException(string.Format(CultureInfo.CurrentCulture, Resources.Http_RadioButtonField_CannotConvertFromString, DataField, value.GetType().Name));
				}
				try
				{
					valueToCompare = converter.ConvertFrom(ValueToCompare);
				}
				catch (FormatException ex)
				{
					// Only FormatException is wrapped here; any other exception from ConvertFrom
					// propagates unchanged.
					throw new HttpException(string.Format(CultureInfo.CurrentCulture, Resources.Http_RadioButtonField_CannotConvertValueToCompare, DataField, value.GetType().Name, ValueToCompare), ex);
				}
			}
			// Object.Equals compares the boxed values. Converting with the value's own converter
			// keeps both sides the same type, which matters because a boxed long never equals a
			// boxed int.
			return Equals(value, valueToCompare);
		}

		#endregion
	}
}
