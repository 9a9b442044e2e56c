/*
 * Paired member descriptor driven by configuration elements rather than attributes. The member
 * element supplies the names, specified types and collection types. Conversion first tries a
 * RuleBaseTypeConverter built for the target type from the rule element and falls back to the base
 * TypeConverter. No resolver is passed, so collection handling depends only on the specified types
 * and the declared member types.
 */
using System;
using EvvaVik.ZalriNia.Framework.Reflection;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Bean;
using EvvaVik.ZalriNia.Framework.ComponentModel.Configuration;

namespace EvvaVik.ZalriNia.Framework.ComponentModel
{
	/// <summary>
	/// pTm对|d琢骇ンjmstader_map
	/// </summary>
	internal sealed class ConvertibleMemberInfo : PairedMemberInfoBase
	{
		private readonly RuleBaseTypeConverter typeConverter;

		#region ヘ计
		private ConvertibleMemberInfo(MemberInfo memberInfo, RuleBaseTypeConverterMemberElement memberElement, MemberValueAccessor otherAccessor, RuleBaseTypeConverterRuleElement ruleElement)
			: base(memberInfo, memberElement.TargetType, memberElement.TargetCollectionType, otherAccessor, memberElement.OtherType, memberElement.OtherCollectionType, null)
		{
			this.typeConverter = new RuleBaseTypeConverter(TargetType, ruleElement);
		}
		#endregion

		#region pU
		internal static ConvertibleMemberInfo Create(Type targetType, Type otherType, RuleBaseTypeConverterRuleElement ruleElement, RuleBaseTypeConverterMemberElement memberElement)
		{
			MemberInfo targetMemberInfo = GetMemberInfo(targetType, memberElement.TargetName);
			// The other member name defaults to the target name when it is null or empty.
			MemberValueAccessor otherAccessor = MemberValueAccessor.GetInstance(GetMemberInfo(otherType, string.IsNullOrEmpty(memberElement.OtherName) ? memberElement.TargetName : memberElement.OtherName));
			return new ConvertibleMemberInfo(targetMemberInfo, memberElement, otherAccessor, ruleElement);
		}
		#endregion

		#region 禼param
		protected override object ConvertValueFromOther(object value)
		{
			if (value == null) return null;
			Type fromType = value.GetType();
			// Order of preference: exact type match unchanged, then the rule-based converter, then
			// the base class converter.
			if (TargetType == fromType) return value;
			if (typeConverter.CanConvertFrom(fromType)) return typeConverter.ConvertFrom(value);
			return base.ConvertValueFromOther(value);
		}

		protected override object ConvertValueToOther(object value)
		{
			// Same preference order toward OtherType.
			if (value == null || OtherType == value.GetType()) return value;
			if (typeConverter.CanConvertTo(OtherType)) return typeConverter.ConvertTo(value, OtherType);
			return base.ConvertValueToOther(value);
		}
		#endregion
	}
}
