/*
 * Binds one field or property marked with JsonMemberAttribute to JSON. The constructor settles
 * everything that is fixed: the instance type (the attribute's Type overrides the accessor's
 * type), the JSON value kind, the element type, and converters for arrays and plain values. Save
 * reads the member and writes its name and value. SetValue converts an incoming value through
 * date-format, POSIX-time and TypeConverter paths before assigning it. CreateArray and
 * CreateObject, reached through IJsonStructureCreator, build the container for the member after
 * checking that its kind allows one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Json
{
	/// <summary>
	/// 保存Json属性的类。
	/// </summary>
	[DebuggerDisplay("\\{Name = {Name}\\}")]
	public class JsonMemberInfo : AttributeMemberInfo<JsonMemberAttribute>, IJsonMemberAccessor, IJsonStructureCreator
	{
		/// <summary>
		/// Allows CreateObject to use non-public instance constructors as well as public ones.
		/// </summary>
		private const BindingFlags InstanceInvokeBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private readonly JsonValueType valueType;
		private readonly Type instanceType;
		private readonly TypeConverter instanceTypeConverter;
		private readonly Type arrayCollectionType;
		private readonly TypeConverter arrayCollectionConverger;
		private readonly Type arrayMemberType;
		private readonly TypeConverter arrayMemberTypeConverter;
		/// <summary>
		/// True only for the Auto, Number and String kinds with a DateTime instance type; it gates
		/// the date paths in CreateValue.
		/// </summary>
		private readonly bool isDateTime;
		/// <summary>
		/// Served through IJsonStructureCreator.UnderlyingTypeCode.
		/// </summary>
		private readonly TypeCode underlyingTypeCode;

		#region Construction

		/// <summary>
		/// 初始化 <see cref="JsonMemberInfo"/> 类的新实例，该实例对应特定的反射成员。
		/// </summary>
		/// <param name="memberInfo">托管的反射成员。</param>
		protected internal JsonMemberInfo(MemberInfo memberInfo)
			: base(memberInfo)
		{
			// For example, a property declared as object with Type = typeof(Foo) gets the instance
			// type Foo.
			this.instanceType = this.MemberAttribute.Type ?? this.MemberValueAccessor.Type;
			// Also yields the array element type through the out parameter, which may be null.
			this.valueType = JsonUtility.ResolveRealValueType(instanceType, MemberAttribute.ElementType, MemberAttribute.ValueType, out this.arrayMemberType);
			switch (this.valueType)
			{
				case JsonValueType.Array:
					// The collection type and converter are set only for arrays and stay null
					// otherwise; CreateArray refuses other kinds before it reads them.
					JsonUtility.PrepareArrayCollectionType(instanceType, arrayMemberType, out arrayCollectionType, out arrayCollectionConverger);
					if (arrayMemberType != null)
					{
						arrayMemberTypeConverter = TypeExtendedDescriptor.GetConverter(arrayMemberType);
					}
					break;
				case JsonValueType.Auto:
				case JsonValueType.Number:
				case JsonValueType.String:
					// Type.GetTypeCode returns Object for DateTime?, so only a non-nullable
					// DateTime enables the date conversions.
					isDateTime = Type.GetTypeCode(instanceType) == TypeCode.DateTime;
					break;
				default:
					break;
			}

			// Used by CreateValue when an incoming value is not already of the instance type.
			this.instanceTypeConverter = TypeExtendedDescriptor.GetConverter(memberInfo, instanceType);
			var type = this.arrayMemberType ?? this.instanceType;
			// Prefers the element type and unwraps Nullable, so an element type of int? gives
			// Int32. If no type is known at all, Type.GetTypeCode(null) gives Empty.
			this.underlyingTypeCode = Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type ?? this.arrayMemberType);
		}

		#endregion

		#region Properties

		/// <summary>
		/// 获取对应值的名字。
		/// </summary>
		/// <value>值的名字。</value>
		public virtual string Name
		{
			get
			{
				// A null attribute name falls back to the reflected member name; the constructor
				// of the attribute rejects an empty one.
				return this.MemberAttribute.Name ?? this.MemberInfo.Name;
			}
		}

		#endregion

		/// <summary>
		/// 指示是否直接将 JSON 原始值写入输出。
		/// </summary>
		/// <seealso cref="JsonMemberAttribute.IsRawValue"/>
		public bool IsRawValue
		{
			get { return this.valueType == JsonValueType.Raw; }
		}

		TypeCode IJsonStructureCreator.UnderlyingTypeCode
		{
			get { return this.underlyingTypeCode; }
		}

		/// <summary>
		/// 保存对象的值到JSON输出。
		/// </summary>
		/// <param name="writer">作为 JSON 输出的 <see cref="JsonWriter"/>。</param>
		/// <param name="bean">JSOM 对象。</param>
		/// <exception cref="ArgumentException">若无法读取 <paramref name="bean"/> 的值。该成员是只写的，或成员类型错误。</exception>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 或 <paramref name="bean"/> 为 <c>null</c>。</exception>
		public virtual void Save(JsonWriter writer, object bean)
		{
			object value;
			try
			{
				// Any failure of the accessor, such as a write-only member, is rethrown as
				// ArgumentException with the original as its inner exception.
				value = this.MemberValueAccessor.GetValue(bean);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.Argument_JsonMemberInfo_CannotGetMembetValue, this.Name), "bean", ex);
			}

			var jsonMemberAttribute = this.MemberAttribute;
			// The property name is not written either, so the key is missing from the output
			// rather than set to null.
			if (jsonMemberAttribute.HideIfNull && value == null)
			{
				return;
			}

			// The name must precede the value, because JsonWriter writes them as a pair inside the
			// object.
			writer.WritePropertyName(this.Name);
			try
			{
				// The digit count is passed only when set explicitly, so an explicit 0 differs
				// from leaving it unset.
				JsonOperator.Write(writer, value, this.valueType, jsonMemberAttribute.Format, jsonMemberAttribute.IsPosixTimeDecimalDigitsSpecified ? new int?(jsonMemberAttribute.PosixTimeDecimalDigits) : null);
			}
			catch (InvalidCastException ex)
			{
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.Argument_JsonMemberInfo_InvalidMembetValueType, this.Name), "bean", ex);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		void IJsonMemberAccessor.SetValue(object bean, object value, CultureInfo culture)
		{
			this.SetValue(bean, value, culture);
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		JsonArray IJsonStructureCreator.CreateArray(object bean)
		{
			return this.CreateArray(bean);
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		object IJsonStructureCreator.CreateObject(object bean)
		{
			return this.CreateObject(bean);
		}

		/// <summary>
		/// 使用指定的值设置 JSON 对象值。
		/// </summary>
		/// <param name="bean">要设置的 JSON 对象。</param>
		/// <param name="value">要设置的值。</param>
		/// <param name="culture">要转换成当前成员类型的文化区信息。</param>
		/// <exception cref="ArgumentNullException"><paramref name="bean"/> 为 <c>null</c>。</exception>
		/// <exception cref="FormatException">无法将 <paramref name="value"/> 设置到该成员。</exception>
		internal void SetValue(object bean, object value, CultureInfo culture)
		{
			if (bean == null)
			{
				throw new ArgumentNullException("bean");
			}

			// A null value skips conversion and goes to the accessor as it is.
			if (value != null)
			{
				value = this.CreateValue(value, culture);
			}

			try
			{
				this.MemberValueAccessor.SetValue(bean, value);
			}
			catch (ArgumentException ex)
			{
				throw new FormatException(Utility.Format(Resources.Format_JsonMemberInfo_CannotSetMemberValue, value, bean.GetType().FullName, this.Name), ex);
			}
		}

		private object CreateValue(object value, CultureInfo culture)
		{
			if (this.isDateTime)
			{
				var format = this.MemberAttribute.Format;
				if (!String.IsNullOrEmpty(format) && instanceType.IsValueType)
				{
					DateTime result;
					var text = (value as string);
					// A failed parse or a non-string value falls through to the POSIX and
					// converter paths.
					if (text != null && DateTime.TryParseExact(text, format, culture, DateTimeStyles.None, out result))
					{
						return result;
					}
				}

				// Applies only to primitive values such as long or double; a string is not
				// primitive and skips this path.
				if (this.MemberAttribute.IsPosixTimeDecimalDigitsSpecified && value.GetType().IsPrimitive)
				{
					long time;
					var digits = this.MemberAttribute.PosixTimeDecimalDigits;
					// Whole units: the value times 10^(7-digits) gives ticks. For example, digits
					// 0 and value 2 give 20,000,000 ticks (2 s), and digits -1 and value 2 give
					// 200,000,000 ticks (20 s).
					if (digits <= 0)
					{
						time = Convert.ToInt64(value) * (long)Math.Pow(10, 7 - digits);
					}
					else
					{
						// Fractional input is rounded to the given digits. For example, digits 3
						// and value 1.5 give posix 1500, which becomes 1500 × 10^4 = 15,000,000
						// ticks.
						var posix = Convert.ToDouble(value) * (long)Math.Pow(10, digits);
						time = (long)Math.Round(posix) * (long)Math.Pow(10, 7 - digits);
					}

					// The tick offset is added to JsonUtility.EpochTicks, and the result is marked
					// UTC.
					return new DateTime(time + JsonUtility.EpochTicks, DateTimeKind.Utc);
				}
			}

			// Conversion is used only when the value is not already the instance type and the
			// converter accepts its source type; otherwise the value is returned as is and the
			// accessor decides.
			if (!instanceType.IsInstanceOfType(value) && instanceTypeConverter != null && instanceTypeConverter.CanConvertFrom(value.GetType()))
			{
				return instanceTypeConverter.ConvertFrom(null, culture, value);
			}

			return value;
		}

		private JsonArray CreateArray(object bean)
		{
			// Only members resolved to the Array kind may create arrays.
			if (this.valueType != JsonValueType.Array)
			{
				throw new FormatException(Utility.Format(Resources.Format_JsonMemberInfo_MemberIsNotArray, bean.GetType().FullName, this.Name));
			}

			return JsonUtility.CreateArray(this.Name, instanceType, this.arrayCollectionType, this.arrayCollectionConverger, this.arrayMemberType, this.arrayMemberTypeConverter);
		}

		private object CreateObject(object bean)
		{
			// Auto is accepted as well, so members whose kind was not settled can still get an
			// object.
			if (this.valueType != JsonValueType.Object && this.valueType != JsonValueType.Auto)
			{
				throw new FormatException(Utility.Format(Resources.Format_JsonMemberInfo_MemberIsNotObject, bean.GetType().FullName, this.Name));
			}

			// The instance type is created with no arguments, through a public or non-public
			// instance constructor.
			return InstanceCreator.Invoke<object>(instanceType, InstanceInvokeBindingFlags, null, null);
		}
	}
}
