using System;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
	/// <summary>
	/// Wraps one field behind the shared member-accessor shape; reads and writes go straight to the
	/// reflected field.
	/// </summary>
	internal class FieldValueAccessor : MemberValueAccessor
	{
		private readonly FieldInfo fieldInfo;

		internal FieldValueAccessor(FieldInfo fieldInfo)
		{
			this.fieldInfo = fieldInfo;
		}

		/// <summary>
		/// 成员名称。
		/// </summary>
		public override string Name
		{
			get
			{
				return fieldInfo.Name;
			}
		}

		/// <summary>
		/// 值类型。
		/// </summary>
		public override Type Type
		{
			get
			{
				return fieldInfo.FieldType;
			}
		}

		/// <summary>
		/// 成员是否可读取数据。
		/// </summary>
		public override bool CanRead
		{
			get
			{
				// A field always has storage to read, unlike a property that may lack a getter.
				return true;
			}
		}

		/// <summary>
		/// 成员是否可写入数据。
		/// </summary>
		public override bool CanWrite
		{
			get
			{
				// Reported writable even for readonly fields; callers needing that distinction
				// must check the field info.
				return true;
			}
		}

		/// <summary>
		/// 获取字段信息。
		/// </summary>
		public FieldInfo FieldInfo
		{
			get
			{
				return this.fieldInfo;
			}
		}

		/// <summary>
		/// 获取值。
		/// </summary>
		/// <param name="obj">值对应的对象。</param>
		public override object GetValue(object obj)
		{
			return fieldInfo.GetValue(obj);
		}

		/// <summary>
		/// 设置值。
		/// </summary>
		/// <param name="obj">值对应的对象。</param>
		/// <param name="value">值。</param>
		public override void SetValue(object obj, object value)
		{
			fieldInfo.SetValue(obj, value);
		}
	}
}
