using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 样式控件字段。
	/// </summary>
	/// <remarks>
	/// <see cref="DataField"/> 属性为 <c>Boolean</c> 类型。若该属性值为 <c>true</c>，则对应的表格行施加样式，若为 <c>false</c>，则不施加样式。
	/// 通过本类可以对数据表格中特定行施加特定的样式。
	/// </remarks>
	[WebDescription("Description_SelectField")]
	[ControlInitializerTarget]
	public class RowStyleField : DataControlField
	{
		#region 构造方法

		/// <summary>
		/// 初始化字段的新实例。
		/// </summary>
		public RowStyleField()
		{
			// 应用已使用 ControlInitializerTargetAttribute 修饰的控件中的外观
			ControlInitializer.ApplyProperties(this);
		}

		#endregion

		#region 属性

		private const string DataFieldKey = "DataField";

		/// <summary>
		/// 获取或设置一个 <c>RowStyleField</c> 对象应绑定到的数据源中字段的名称。
		/// 若 <see cref="DataField"/> 属性指定的字段值为 <c>true</c>，样式将应用到对应的行；否则，不应用样式。
		/// </summary>
		/// <value>要绑定到 <c>RowStyleField</c> 的数据源中字段的名称。</value>
		/// <remarks>默认值为 <see cref="String.Empty"/>。</remarks>
		[WebCategory("Data")]
		[DefaultValue("")]
		[System.ComponentModel.TypeConverter("System.Web.UI.Design.DataSourceViewSchemaConverter, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[WebDescription("Description_DataField")]
		[Themeable(false)]
		public virtual string DataField
		{
			get
			{
				return (string)(ViewState[DataFieldKey] ?? string.Empty);
			}
			set
			{
				if (Equals(value, ViewState[DataFieldKey]))
				{
					return;
				}
				ViewState[DataFieldKey] = value;
				OnFieldChanged();
			}
		}
		private const string MergeCssClassKey = "MergeCssClass";
		/// <summary>
		/// 获取或设置一个值，该值指示是否将当前绑定字段的样式合并至表格的样式。如果是，那么应用的样式与数据表格样式共同发生作用。
		/// </summary>
		/// <value>
		/// <c>true</c> 表示合并。
		/// <c>false</c> 表示不合并。
		/// 缺省为false。
		/// </value>
		[WebDescription("Description_MergeCssClass")]
		[DefaultValue("")]
		[WebCategory("Appearance")]
		[Themeable(false)]
		public virtual bool MergeCssClass
		{
			get
			{
				// Defaults to false: the field's ItemStyle is merged into the row, but its class
				// is not combined with the grid's row class.
				return (bool)(ViewState[MergeCssClassKey] ?? (object)false);
			}
			set
			{
				ViewState[MergeCssClassKey] = (object)value;
			}
		}

		#region 被阻碍的属性

		/// <summary>
		/// 获取或设置一个值。
		/// 该值指示是否为选择列显示列标题。
		/// 被阻碍的属性。
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		// ReSharper disable InconsistentNaming
		private new bool ShowHeader
			// ReSharper restore InconsistentNaming
		{
			get { return base.ShowHeader; }
			set { base.ShowHeader = value; }
		}


		/// <summary>
		/// 获取或设置列标题文本。
		/// 被阻碍的属性。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		// ReSharper disable InconsistentNaming
		private new string HeaderText
			// ReSharper restore InconsistentNaming
		{
			get { return base.HeaderText; }
			set { base.HeaderText = value; }
		}


		/// <summary>
		/// 获取或设置为控件内的列标题图像指定卷 URL。
		/// 被阻碍的属性。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		// ReSharper disable InconsistentNaming
		private new string HeaderImageUrl
			// ReSharper restore InconsistentNaming
		{
			get { return base.HeaderImageUrl; }
			set { base.HeaderImageUrl = value; }
		}


		/// <summary>
		/// 获取或设置一个短说明，该说明可以与页面一起呈现给不能使用图形显示的客户端设备用户。
		/// 被阻碍的属性。
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		// ReSharper disable InconsistentNaming
		private new string AccessibleHeaderText
			// ReSharper restore InconsistentNaming
		{
			get { return base.AccessibleHeaderText; }
			set { base.AccessibleHeaderText = value; }
		}


		/// <summary>
		/// 获取或设置呈现在控件的表脚内的文本。
		/// 被阻碍的属性。
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		// ReSharper disable InconsistentNaming
		private new string FooterText
			// ReSharper restore InconsistentNaming
		{
			get { return base.FooterText; }
			set { base.FooterText = value; }
		}


		/// <summary>
		/// 获取或设置一个值。
		/// 该值指示控件是否显示插入列。
		/// 被阻碍的属性。
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		// ReSharper disable InconsistentNaming
		private new bool InsertVisible
			// ReSharper restore InconsistentNaming
		{
			get { return base.InsertVisible; }
			set { base.InsertVisible = value; }
		}


		/// <summary>
		/// 获取或设置排序表达式。
		/// 该值指示用于按升序或按降序对绑定列进行排序的表达式。
		/// 被阻碍的属性。
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		// ReSharper disable InconsistentNaming
		private new string SortExpression
			// ReSharper restore InconsistentNaming
		{
			get { return base.SortExpression; }
			set { base.SortExpression = value; }
		}


		/// <summary>
		/// 获取为控件的表头部分的单元格提供外观属性的对象。
		/// 被阻碍的属性。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		// ReSharper disable InconsistentNaming
		private new TableItemStyle HeaderStyle
			// ReSharper restore InconsistentNaming
		{
			get { return base.HeaderStyle; }
		}


		/// <summary>
		/// 获取为控件的页脚部分的单元格提供外观属性的对象。
		/// 被阻碍的属性。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		// ReSharper disable InconsistentNaming
		private new TableItemStyle FooterStyle
			// ReSharper restore InconsistentNaming
		{
			get { return base.FooterStyle; }
		}


		/// <summary>
		/// 获取样式属性集合。
		/// 被阻碍的属性。
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		// ReSharper disable InconsistentNaming
		private new Style ControlStyle
			// ReSharper restore InconsistentNaming
		{
			get { return base.ControlStyle; }
		}

		#endregion

		#endregion

		#region 重写的方法

		/// <summary>
		/// 初始化字段中的单元格。
		/// </summary>
		/// <param name="cell">要初始化的单元格。</param>
		/// <param name="cellType">一个值，指示单元格的类型。</param>
		/// <param name="rowState">一个位组合值，指示行的状态。</param>
		/// <param name="rowIndex">行的索引。</param>
		public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
		{
			base.InitializeCell(cell, cellType, rowState, rowIndex);
			// This column's own cells are hidden in every row type. The field only affects the row
			// that contains it.
			cell.Visible = false;
			if (cellType == DataControlCellType.DataCell)
			{
				// Only data cells bind, so header and footer rows are never styled.
				cell.DataBinding += OnDataBindField;
			}
		}

		#endregion

		#region 保护的方法

		/// <summary>
		/// 创建 <c>RowStyleField</c> 列的新实例。
		/// </summary>
		/// <returns>
		/// 一个新的 <c>RowStyleField</c> 对象。
		/// </returns>
		protected override DataControlField CreateField()
		{
			return new RowStyleField();
		}

		/// <summary>
		/// 将当前绑定字段的属性复制到指定的对象。
		/// 该方法用于复制属性集合。
		/// 该方法用于实现对象克隆机制。
		/// </summary>
		/// <param name="newField">要将属性复制到的绑定字段。</param>
		protected override void CopyProperties(DataControlField newField)
		{
			((RowStyleField)newField).DataField = DataField;
			
			base.CopyProperties(newField);
		}

		/// <summary>
		/// 将该字段绑定到控制容器内的一个数据源字段，并呈现指定的字段需要的单元格样式。
		/// </summary>
		/// <param name="sender">事件的源。</param>
		/// <param name="e">包含事件数据的 <see cref="System.EventArgs"/> 对象。</param>
		protected virtual void OnDataBindField(object sender, EventArgs e)
		{
			// An unset DataField or a hidden field leaves every row unstyled.
			if (string.IsNullOrEmpty(DataField) || (!Visible))
			{
				return;
			}
			DataControlFieldCell cell = sender as DataControlFieldCell;
			if (cell == null)
			{
				return;
			}
			WebControl row = cell.Parent as WebControl; //这里写GridViewRow是不正确的
			if (row == null)
			{
				return;
			}

			object dataValue = GetValue(((Control)sender).NamingContainer);
			// Null and DBNull count as not flagged.
			if ((dataValue == null) || (dataValue == DBNull.Value))
			{
				return;
			}
			bool boolValue;
			if (dataValue is bool)
			{
				boolValue = (bool)dataValue;
			}
			else
			{
				// Other values are parsed from their text. "True" or "false" in any letter case
				// work, while 1, "yes" or unparsable text leave the row unstyled.
				if (!bool.TryParse(dataValue.ToString(), out boolValue))
				{
					return;
				}
			}
			if (!boolValue)
			{
				return;
			}

			string newCssClass = null;
			if (MergeCssClass)
			{
				string cssClass = ItemStyle.CssClass;
				if (!string.IsNullOrWhiteSpace(cssClass))
				{
					GridViewRow gridViewRow = row as GridViewRow;
					if (gridViewRow != null)
					{
						// The row's parent is the grid's inner table, whose parent is the
						// GridView.
						GridView gridView = gridViewRow.Parent.Parent as GridView;
						string gridViewCssClass = null;
						// Odd row indexes use the alternating row class. If that class is empty,
						// the plain row class is used.
						if ((gridViewRow.RowIndex % 2) != 0)
						{
							gridViewCssClass = gridView.AlternatingRowStyle.CssClass;
						}
						if (String.IsNullOrEmpty(gridViewCssClass))
						{
							gridViewCssClass = gridView.RowStyle.CssClass;
						}
						// Example: grid class "row" and field class "flagged" give "row flagged".
						// If the grid has no class, nothing is combined and the class from
						// MergeStyle stands.
						newCssClass = (!string.IsNullOrWhiteSpace(gridViewCssClass))? (gridViewCssClass + " " + cssClass) : null;
					}
				}
			}
			// MergeStyle fills only style values the row has not set. The combined class, when
			// built, is assigned afterwards and replaces what MergeStyle wrote.
			row.MergeStyle(ItemStyle);
			// ReSharper disable once AssignNullToNotNullAttribute
			if (newCssClass != null)
			{
				row.CssClass = newCssClass;
			}
		}

		/// <summary>
		/// 由 <see cref="OnDataBindField"/> 方法调用，以返回字段的值。
		/// 如果该方法是被设计器调用，则必须返回一个非 <c>null</c> 的值；
		/// 否则，将导致数据绑定检验警告。
		/// </summary>
		/// <param name="controlContainer">包含了要绑定的字段的控件。</param>
		/// <returns>绑定字段的值。</returns>
		protected virtual object GetValue(Control controlContainer)
		{
			// The descriptor field is passed by reference so the helper can keep the looked-up
			// descriptor for later rows.
			return BoundFieldUtility.GetValue(controlContainer, DataField, ref _boundFieldDescriptor, DesignMode, GetDesignTimeValue);
		}

		/// <summary>
		/// 由 <see cref="GetValue"/> 方法调用。
		/// 返回用于在设计时绑定的默认字符串。
		/// </summary>
		/// <returns>设计时使用的示例数据绑定文本。</returns>
		protected virtual object GetDesignTimeValue()
		{
			return Resources.Sample_Databound_Text;
		}

		#endregion

		#region 私有的字段

		[NonSerialized]
		private PropertyDescriptor _boundFieldDescriptor;

		#endregion
	}
}
