using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 提供数据控件字段读取绑定值的方法。
	/// </summary>
	internal static class BoundFieldUtility
	{
		/// <summary>
		/// The data field name that stands for the data item itself, as in BoundField.
		/// </summary>
		private const string ThisExpression = "!";

		/// <summary>
		/// 返回容器当前数据项中指定字段的值。
		/// </summary>
		/// <param name="controlContainer">包含了要绑定的字段的控件。</param>
		/// <param name="dataField">数据字段的名称。</param>
		/// <param name="boundFieldDescriptor">缓存的字段描述符；首次找到字段时设置，之后的行直接使用。</param>
		/// <param name="designMode">指示是否处于设计模式。</param>
		/// <param name="getDesignTimeValue">在设计模式下返回示例值的方法。</param>
		/// <returns>绑定字段的值；没有数据项时为 <c>null</c>。</returns>
		internal static object GetValue(Control controlContainer, string dataField, ref PropertyDescriptor boundFieldDescriptor, bool designMode, Func<object> getDesignTimeValue)
		{
			if (controlContainer == null)
			{
				throw new ArgumentNullException("controlContainer");
			}
			object dataItem = DataBinder.GetDataItem(controlContainer);
			if (dataItem == null)
			{
				return designMode ? getDesignTimeValue() : null;
			}
			if (dataField == ThisExpression)
			{
				return dataItem;
			}
			// The descriptor found for the first row is reused for the later rows, which carry
			// items of the same type.
			if (boundFieldDescriptor == null)
			{
				boundFieldDescriptor = TypeDescriptor.GetProperties(dataItem).Find(dataField, true);
				if (boundFieldDescriptor == null)
				{
					if (designMode)
					{
						return getDesignTimeValue();
					}
					throw new HttpException(Utility.Format(Resources.MissingField_FieldNotFound, dataItem.GetType().FullName, dataField));
				}
			}
			return boundFieldDescriptor.GetValue(dataItem);
		}
	}
}
