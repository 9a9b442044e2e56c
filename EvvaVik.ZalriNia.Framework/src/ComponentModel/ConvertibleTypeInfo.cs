/*
 * Builds the configured member list for one target and other type pair, used by the base class to
 * convert and copy objects. The pair is looked up in the rule's type elements, and one descriptor
 * is created per configured member.
 */
using System;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework.Bean;
using EvvaVik.ZalriNia.Framework.ComponentModel.Configuration;

namespace EvvaVik.ZalriNia.Framework.ComponentModel
{
	/// <summary>
	/// 把计兵害name
	/// </summary>
	internal sealed class ConvertibleTypeInfo : PairedBeanInfoBase<ConvertibleMemberInfo>
	{
		#region ヘ计
		internal ConvertibleTypeInfo(Type targetType, Type otherType, RuleBaseTypeConverterRuleElement ruleElement)
			: base(targetType, otherType, GetMemberInfos(targetType, otherType, ruleElement))
		{ }
		#endregion

		#region pU
		private static IList<ConvertibleMemberInfo> GetMemberInfos(Type targetType, Type otherType, RuleBaseTypeConverterRuleElement ruleElement)
		{
			RuleBaseTypeConverterTypeElement typeElement;
			// A pair with no type element in the rule is rejected with an ArgumentException naming
			// both types.
			if (!ruleElement.Types.TryGetValue(new TypeConverterIdentity(targetType, otherType), out typeElement))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_ConvertibleTypeInfo_NoTypeDefine, targetType.FullName, otherType.FullName));
			}

			List<ConvertibleMemberInfo> result = new List<ConvertibleMemberInfo>();
			// Descriptors keep the configured member order, and the read-only result is stored as
			// is by the base class.
			foreach (RuleBaseTypeConverterMemberElement memberElement in typeElement.Members)
			{
				result.Add(ConvertibleMemberInfo.Create(targetType, otherType, ruleElement, memberElement));
			}
			return result.AsReadOnly();
		}
		#endregion
	}
}
