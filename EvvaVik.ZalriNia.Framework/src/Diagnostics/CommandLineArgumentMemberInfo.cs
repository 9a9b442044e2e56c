/*
 * Binds one reflected field or property to parsed command line entries and writes the converted
 * value into a target object. The constructor caches a type converter and the default-value,
 * name-label and description attributes once. InitializeTarget then collects every entry whose
 * name matches this member, enforces the required flag, and sends the entries to single-value or
 * array normalization. Both paths check each entry against the value specification option and
 * convert its string with the cached converter, falling back to a default value, or to true for a
 * bare Boolean switch. Conversion and setter failures surface as CommandLineArgumentException,
 * tagged with the offending entry or the argument label.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;

	using EvvaVik.ZalriNia.Framework;
	using EvvaVik.ZalriNia.Framework.ComponentModel;
	using EvvaVik.ZalriNia.Framework.Reflection;

	using EvvaVik.ZalriNia.Framework.Properties;

	/// <summary>
	/// Command line argument array member information.
	/// </summary>
	internal class CommandLineArgumentMemberInfo : AttributeMemberInfo<CommandLineArgumentMemberAttribute>
	{
		/// <summary>
		/// Converter chosen for attribute.Type when set, otherwise for the member type; it may be
		/// null, and every use checks for that.
		/// </summary>
		private readonly TypeConverter typeConverter;
		/// <summary>
		/// Read only when a value is not Required and the member attribute has no default of its
		/// own, so the member attribute's default always takes precedence.
		/// </summary>
		private readonly DefaultValueAttribute defaultValueAttribute;
		private readonly NameLabelAttribute nameLabelAttribute;
		private readonly DescriptionAttribute descriptionAttribute;

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineArgumentMemberInfo" /> class.
		/// </summary>
		internal CommandLineArgumentMemberInfo(MemberInfo memberInfo)
			: base(memberInfo)
		{
			CommandLineArgumentMemberAttribute attribute = this.MemberAttribute;

			this.typeConverter = GetTypeConverter(memberInfo, attribute.Type ?? this.MemberValueAccessor.Type);

			if (attribute.ValueSpecificationOption != ValueSpecificationOption.Required && !attribute.HasDefaultValue)
			{
				this.defaultValueAttribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DefaultValueAttribute));
			}

			this.nameLabelAttribute = (NameLabelAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(NameLabelAttribute));
			this.descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DescriptionAttribute));
		}

		/// <summary>
		/// Gets a value indicating whether the type of this instance is Boolean.
		/// </summary>
		internal bool IsBoolean
		{
			get
			{
				// Arrays are looked through to their element type and Nullable is unwrapped, so
				// bool, bool?, bool[] and bool?[] all count as Boolean.
				Type valueType = this.MemberValueAccessor.Type;
				if (valueType.IsArray)
				{
					valueType = valueType.GetElementType();
				}

				return (Nullable.GetUnderlyingType(valueType) ?? valueType) == typeof(bool);
			}
		}

		/// <summary>
		/// Gets the argument name label.
		/// </summary>
		internal string NameLabel
		{
			get
			{
				if (this.nameLabelAttribute == null)
				{
					return null;
				}

				return this.nameLabelAttribute.NameLabel;
			}
		}

		/// <summary>
		/// Gets the argument description.
		/// </summary>
		internal string Description
		{
			get
			{
				if (this.descriptionAttribute == null)
				{
					return null;
				}

				return this.descriptionAttribute.Description;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance requires argument for short form.
		/// </summary>
		internal bool NeedValueForShort
		{
			get
			{
				// With Allowed, a Boolean switch may stand alone while other types need a value;
				// NotAllowed and any other option need none.
				switch (this.MemberAttribute.ValueSpecificationOption)
				{
					case ValueSpecificationOption.Allowed:
						return !this.IsBoolean;
					case ValueSpecificationOption.Required:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Gets the long form of this argument.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Globalization",
			"CA1308:NormalizeStringsToUppercase",
			Justification = "OK, Use lower case.")]
		protected internal string ArgumentLongName
		{
			get
			{
				// With no explicit long name, the member name is run through Naming.Decamelize
				// with '-' as separator and lower-cased with the invariant culture.
				return this.MemberAttribute.ArgumentLongName ?? Naming.Decamelize(this.MemberValueAccessor.Name, "-", false).ToLowerInvariant();
			}
		}

		/// <summary>
		/// Gets the short form of this argument.
		/// </summary>
		protected internal string ArgumentShortName
		{
			get
			{
				return this.MemberAttribute.ArgumentShortName;
			}
		}

		/// <summary>
		/// Gets the label of this argument.
		/// </summary>
		private string ArgumentLabel
		{
			get
			{
				string longName = this.ArgumentLongName;

				// A non-empty long name gives "--name"; an empty one falls back to the name label,
				// then to an empty string.
				return longName.Length > 0 ? "--" + longName : this.NameLabel ?? string.Empty;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance contains default value attribute.
		/// </summary>
		private bool ExistsSpecifiedDefaultValue
		{
			get
			{
				return this.MemberAttribute.HasDefaultValue || this.defaultValueAttribute != null;
			}
		}

		/// <summary>
		/// Initializes target object using specified command line arguments.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		/// <param name="obj">Target object.</param>
		internal void InitializeTarget(IEnumerable<CommandLineArgumentEntry> arguments, object obj)
		{
			string namePart = this.ArgumentLongName;
			string shortNamePart = this.MemberAttribute.ArgumentShortName;
			IList<CommandLineArgumentEntry> targetArguments = null;

			foreach (var argument in arguments)
			{
				// Short entries match the short name and others match the long name, using
				// ordinal, case-sensitive string comparison.
				if (argument.Name != (argument.IsShort ? shortNamePart : namePart))
					continue;

				// The list is created lazily, so null later means no entry matched.
				if (targetArguments == null)
				{
					targetArguments = new List<CommandLineArgumentEntry>();
				}

				// Same name arguments are admissible: ex 'arrayvalue:a arrayvalue:b'.
				targetArguments.Add(argument);
			}

			if (targetArguments == null && this.MemberAttribute.IsRequired)
			{
				throw new CommandLineArgumentException(Resources.CommandLineArgument_ArgumentReuired, this.ArgumentLabel);
			}

			object memberValue;
			// When no entry matched, neither normalizer produces a value, so the member keeps
			// whatever it already holds.
			if (this.MemberValueAccessor.Type.IsArray ? this.NormalizeArgumentArrayValue(targetArguments, out memberValue) : this.NormalizeArgumentSingleValue(targetArguments, out memberValue))
			{
				try
				{
					this.MemberValueAccessor.SetValue(obj, memberValue);
				}
				catch (ArgumentException ex)
				{
					string message = Utility.Format(Resources.Argument_CannotSetMemberValue, new object[] { memberValue, this.MemberInfo.Name });
					// Array members and absent entries report the argument label; a single value
					// reports its last entry, which is the one whose value was used.
					throw new CommandLineArgumentException(message, this.MemberValueAccessor.Type.IsArray || targetArguments == null ? this.ArgumentLabel : targetArguments[targetArguments.Count - 1].ToString(), ex);
				}
			}
		}

		/// <summary>
		/// An explicit TypeConverterAttribute wins and is instantiated by type name. Otherwise, for
		/// arrays other than string[] whose own converter cannot take a string[], the element
		/// converter is used instead. Array normalization then converts element by element unless
		/// that converter accepts string[].
		/// </summary>
		private static TypeConverter GetTypeConverter(MemberInfo memberInfo, Type memberType)
		{
			TypeConverterAttribute attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(TypeConverterAttribute));
			if (attribute != null)
			{
				return InstanceCreator.Invoke<TypeConverter>(attribute.ConverterTypeName);
			}

			TypeConverter converter = TypeExtendedDescriptor.GetConverter(memberType);
			if (
				memberType.IsArray
				&& memberType != typeof(string[])
				&& converter != null
				&& !converter.CanConvertFrom(typeof(string[])))
			{
				converter = TypeExtendedDescriptor.GetConverter(memberType.GetElementType());
			}

			return converter;
		}

		private bool NormalizeArgumentSingleValue(IList<CommandLineArgumentEntry> targetArguments, out object memberValue)
		{
			if (targetArguments == null)
			{
				memberValue = null;
				return false;
			}

			// The last occurrence wins, so "--level 1 --level 2" yields 2; earlier entries are
			// neither validated nor converted.
			CommandLineArgumentEntry argument = targetArguments[targetArguments.Count - 1];
			this.ValidateValueSpecificationOption(argument);

			memberValue = this.ConvertValueType(argument, argument.Value);
			return true;
		}

		private bool NormalizeArgumentArrayValue(IList<CommandLineArgumentEntry> targetArguments, out object memberValue)
		{
			if (targetArguments == null)
			{
				memberValue = null;
				return false;
			}

			bool existsNoValueArgument;
			string[] stringValues = this.ConvertToArray(targetArguments, out existsNoValueArgument);

			// Whole-array handling is tried only when every entry had a value, or when no default
			// exists. Otherwise elements are converted one by one, so each gap can receive the
			// typed default.
			if (!existsNoValueArgument || !this.ExistsSpecifiedDefaultValue)
			{
				// A string[] member takes the strings directly; slots left empty by valueless
				// entries stay null.
				if (this.MemberValueAccessor.Type.IsInstanceOfType(stringValues))
				{
					memberValue = stringValues;
					return true;
				}

				if (this.typeConverter != null && this.typeConverter.CanConvertFrom(stringValues.GetType()))
				{
					memberValue = this.ConvertArrayByTypeConverter(stringValues);
					return true;
				}
			}

			// In the case of one more '--arrayvalue' argument.
			memberValue = this.ConvertArrayMember(targetArguments, stringValues);
			return true;
		}

		private string[] ConvertToArray(IList<CommandLineArgumentEntry> arguments, out bool existsNoValueArgument)
		{
			existsNoValueArgument = false;

			// The result has one slot per entry, so its indexes line up with targetArguments in
			// ConvertArrayMember.
			string[] stringValues = new string[arguments.Count];
			for (int i = 0; i < arguments.Count; i++)
			{
				CommandLineArgumentEntry argument = arguments[i];
				this.ValidateValueSpecificationOption(argument);

				string argumentValue = argument.Value;
				// For a valueless entry, a string default fills the slot. A member-attribute
				// default of null also counts as found and leaves the slot null without raising
				// the flag. With no default, or a non-string one, the slot stays null and the flag
				// is set.
				if (argumentValue == null && !this.TryGetDefaultValueIfString(out argumentValue))
				{
					existsNoValueArgument = true;
					continue;
				}

				stringValues[i] = argumentValue;
			}

			return stringValues;
		}

		private void ValidateValueSpecificationOption(CommandLineArgumentEntry argument)
		{
			// Required rejects a null or empty value; NotAllowed rejects any value, even an empty
			// one; Allowed checks nothing.
			switch (this.MemberAttribute.ValueSpecificationOption)
			{
				case ValueSpecificationOption.Required:
					if (string.IsNullOrEmpty(argument.Value))
					{
						throw new CommandLineArgumentException(Resources.CommandLineArgument_ArgumentValueReuired, argument.ToString());
					}

					break;
				case ValueSpecificationOption.NotAllowed:
					if (argument.Value != null)
					{
						throw new CommandLineArgumentException(Resources.CommandLineArgument_ArgumentValueNotAllowed, argument.ToString());
					}

					break;
			}
		}

		private object ConvertArrayByTypeConverter(string[] stringValues)
		{
			try
			{
				return this.typeConverter.ConvertFrom(stringValues);
			}
			catch (Exception ex)
			{
				// The message joins all values with commas, and null slots appear as empty
				// strings.
				throw new CommandLineArgumentException(
					Utility.Format(Resources.CommandLineArgument_InvalidArgumentValue, new object[] { string.Join(",", stringValues) }),
					this.ArgumentLabel,
					ex);
			}
		}

		private object ConvertArrayMember(IList<CommandLineArgumentEntry> targetArguments, string[] stringValues)
		{
			Array array = Array.CreateInstance(this.MemberValueAccessor.Type.GetElementType(), stringValues.Length);

			for (int i = 0; i < stringValues.Length; i++)
			{
				array.SetValue(this.ConvertValueType(targetArguments[i], stringValues[i]), i);
			}

			return array;
		}

		/// <summary>
		/// Wraps any conversion failure with the entry's text so the error names the argument as
		/// given.
		/// </summary>
		private object ConvertValueType(CommandLineArgumentEntry argument, object value)
		{
			try
			{
				return this.ConvertValueType(value);
			}
			catch (Exception ex)
			{
				throw new CommandLineArgumentException(
					Utility.Format(Resources.CommandLineArgument_InvalidArgumentValue, new object[] { value }),
					argument.ToString(),
					ex);
			}
		}

		private object ConvertValueType(object value)
		{
			if (value == null)
			{
				// A missing value takes the default when one exists. A Boolean member with no
				// default becomes true, so a bare switch sets it. A default of null yields null.
				if (!this.TryGetDefaultValue(out value) && this.IsBoolean)
				{
					return true;
				}

				if (value == null)
				{
					return null;
				}
			}

			// The converter runs only when the value is not already assignable to the member type.
			// For array members that check is against the array type, so each element string is
			// converted.
			if (!this.MemberValueAccessor.Type.IsInstanceOfType(value) && this.typeConverter != null && this.typeConverter.CanConvertFrom(value.GetType()))
			{
				value = this.typeConverter.ConvertFrom(value);
			}

			return value;
		}

		private bool TryGetDefaultValue(out object defaultValue)
		{
			// The member attribute's default is checked before DefaultValueAttribute.
			if (this.MemberAttribute.HasDefaultValue)
			{
				defaultValue = this.MemberAttribute.DefaultValue;
				return true;
			}

			if (this.defaultValueAttribute != null)
			{
				defaultValue = this.defaultValueAttribute.Value;
				return true;
			}

			defaultValue = null;
			return false;
		}

		/// <summary>
		/// Unlike TryGetDefaultValue, a non-string default reports not found, so the entry is
		/// marked valueless. The array is then converted per element, where ConvertValueType
		/// supplies the typed default.
		/// </summary>
		private bool TryGetDefaultValueIfString(out string defaultValue)
		{
			if (this.MemberAttribute.HasDefaultValue)
			{
				object value = this.MemberAttribute.DefaultValue;
				if (value == null)
				{
					defaultValue = null;
					return true;
				}

				defaultValue = value as string;
				return defaultValue != null;
			}

			if (this.defaultValueAttribute != null)
			{
				defaultValue = this.defaultValueAttribute.Value as string;
				return defaultValue != null;
			}

			defaultValue = null;
			return false;
		}
	}
}
