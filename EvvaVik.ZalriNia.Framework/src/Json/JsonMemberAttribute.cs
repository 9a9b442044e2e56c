using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Json
{
	/// <summary>
	/// 表示JSON值对象属性。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	[DebuggerDisplay("\\{Name = {name}\\}")]
	public sealed class JsonMemberAttribute : Attribute
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string name;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private JsonValueType valueType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string format;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int posixTimeDecimalDigits;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isPosixTimeDecimalDigitsSpecified;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Type type;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Type elementType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool hideIfNull;

		#region Construction

		/// <summary>
		/// 初始化 <see cref="JsonMemberAttribute"/> 类的新实例。
		/// </summary>
		public JsonMemberAttribute()
		{
		}

		/// <summary>
		/// 根据特定的值名字初始化 <see cref="JsonMemberAttribute"/> 类的新实例。
		/// </summary>
		/// <param name="name">值名字，如果为 <c>null</c>，则使用反射的成员名字。</param>
		/// <exception cref="ArgumentException"><paramref name="name"/> 长度为零。</exception>
		public JsonMemberAttribute(string name)
		{
			// Null is allowed and means the reflected member name is used; only an empty string is
			// rejected.
			if ((name != null) && (name.Length == 0))
			{
				throw new ArgumentException(Resources.Argument_EmptyElementName, "name");
			}

			this.name = name;
		}

		#endregion

		#region Properties

		/// <summary>
		/// 获取值名字。
		/// </summary>
		/// <value>值名字，如果为 <c>null</c>，则使用反射的成员名字。</value>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// 获取或设置成员类型。
		/// </summary>
		/// <value>成员类型，如果没有标记（如 <c>Item</c>），则为 <see cref="JsonValueType">Auto</see>。</value>
		public JsonValueType ValueType
		{
			get { return this.valueType; }
			set { this.valueType = value; }
		}

		/// <summary>
		/// 获取或设置日期或时间类型的格式化说明符。
		/// </summary>
		/// <value>使格式化说明符，如果为 <c>null</c>，则不转换成 <see cref="DateTime"/> 类型。默认为 <c>null</c>，</value>
		/// <remarks>参阅 <see cref="DateTimeFormatInfo"/> 类的文档获取格式化说明符信息。</remarks>
		/// <seealso cref="CultureInfo.CurrentCulture"/>
		public string Format
		{
			get { return this.format; }
			set { this.format = value; }
		}

		/// <summary>
		/// 获取或设置 posix 时间的小数点后的位数。设置此属性，若原始对象为数值类型，则将从 posix 时间转换为 <see cref="DateTime"/> 类型。
		/// </summary>
		/// <value>posix 时间的小数点后的位数，范围从 7 - (29 + Year)，如果小于 0，则按 10 的倍数增大。</value>
		/// <remarks>
		///		<para>例如，当小数点为 0, posix = 1234567890123456700，则时间精度为到秒；</para>
		///		<para>当小数点为 -1, posix = 123456789012345670，则时间精度为到十秒；</para>
		///		<para>当小数点为 1, posix = 12345678901234567000，则时间精度为百毫秒。</para>
		/// </remarks>
		public int PosixTimeDecimalDigits
		{
			get { return this.posixTimeDecimalDigits; }
			set
			{
				// The flag records that the value was set at all, since zero is both the default
				// and a valid digit count meaning whole seconds.
				this.isPosixTimeDecimalDigitsSpecified = true;
				this.posixTimeDecimalDigits = value;
			}
		}

		/// <summary>
		/// 获取或设置一个值，该值使用 JSON 原始值。此属性已经过时。
		/// </summary>
		/// <value>标记的成员对象是否直接写入流。该成员只能使用 <see cref="JsonMemberAttribute.Type"/> 或 <c>override</c> 操作。默认为 <c>false</c>。</value>
		/// <exception cref="ArgumentException"><see cref="JsonMemberAttribute.IsCollection"/> 为 <c>true</c>。</exception>
		[Obsolete("use ValueType = JsonValueType.Raw")]
		public bool IsRawValue
		{
			get { return this.valueType == JsonValueType.Raw; }
			set
			{
				// Raw and Array share one valueType field, so setting one of the obsolete flags
				// while the other holds would silently overwrite it; the check refuses instead.
				if (value && (this.valueType == JsonValueType.Array))
				{
					throw new ArgumentException(Resources.Argument_JsonMemberAttribute_CannotSetRawValue, "value");
				}

				if (value)
				{
					this.valueType = JsonValueType.Raw;
				}
				else if (this.valueType == JsonValueType.Raw)
				{
					this.valueType = default(JsonValueType);
				}
			}
		}

		/// <summary>
		/// 获得或设置 JSON 成员实例的类型。
		/// </summary>
		/// <value>成员类型。</value>
		/// <remarks>如果此属性被设置，则值访问器的类型将被忽略。</remarks>
		/// <seealso cref="AttributeMemberInfo{T}.MemberValueAccessor"/>
		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
		public Type Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// 获取或设置 JSON 成员是否为数组。此属性已经过时。
		/// </summary>
		/// <value>标记的成员对象是否是一个对象数组。默认为 <c>false</c>。</value>
		/// <exception cref="ArgumentException">如果 <see cref="JsonMemberAttribute.IsRawValue"/> 为 <c>true</c>。</exception>
		[Obsolete("use ValueType = JsonValueType.Array")]
		public bool IsCollection
		{
			get { return this.valueType == JsonValueType.Array; }
			set
			{
				// Same rule as IsRawValue in reverse: a member already marked Raw cannot become an
				// array.
				if (value && (this.valueType == JsonValueType.Raw))
				{
					throw new ArgumentException(Resources.Argument_JsonMemberAttribute_CannotCollection, "value");
				}

				if (value)
				{
					this.valueType = JsonValueType.Array;
				}
				else if (this.valueType == JsonValueType.Array)
				{
					this.valueType = default(JsonValueType);
				}
			}
		}

		/// <summary>
		/// 获得或设置 JSON 成员元素的类型。
		/// </summary>
		/// <value>JSON 成员元素的类型。默认为 <c>null</c>。</value>
		public Type ElementType
		{
			get { return this.elementType; }
			set { this.elementType = value; }
		}

		/// <summary>
		/// 获取或设置一个值，该值指示输出是否隐藏 <c>null</c> 值。
		/// </summary>
		/// <value>如果隐藏 <c>null</c> 值，则为 <c>true</c>；否则为 <c>false</c>。默认为 <c>false</c>。</value>
		public bool HideIfNull
		{
			get { return this.hideIfNull; }
			set { this.hideIfNull = value; }
		}

		/// <summary>
		/// Readers use this to tell an explicit zero from an unset value when deciding whether to
		/// convert a Unix timestamp.
		/// </summary>
		internal bool IsPosixTimeDecimalDigitsSpecified
		{
			get { return this.isPosixTimeDecimalDigitsSpecified; }
		}

		#endregion
	}
}
