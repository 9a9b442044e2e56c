/*
 * Builds a paired member descriptor from attributes. PairedMemberAttribute on the target field or
 * property supplies the specified types and the optional other member name. PairedBeanAttribute on
 * the reflected type supplies the other bean type. GetOtherBeanType is passed as the resolver, so
 * member types that carry their own PairedBeanAttribute are mapped to their paired type.
 */
using System;
using EvvaVik.ZalriNia.Framework.Properties;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Bean
{
	/// <summary>
	/// PairedBeanAttribute 氦把计ずinfo
	/// 
	/// <para>^ PairedMemberAttribute </para>
	/// </summary>
	public sealed class PairedMemberInfo : PairedMemberInfoBase
	{
		#region ヘ计
		private PairedMemberInfo(MemberInfo memberInfo, PairedMemberAttribute memberAttribute, MemberValueAccessor otherAccessor) :
			base(memberInfo, memberAttribute.TargetType, memberAttribute.TargetCollectionType, otherAccessor, memberAttribute.OtherType, memberAttribute.OtherCollectionType, GetOtherBeanType)
		{ }
		#endregion

		#region pU
		/// <summary>
		/// 瓜矗骇o态W nPairedMemberAttribute 氦把计ずinfo
		/// </summary>
		/// <param name="memberInfo">ン匡家,啥col</param>
		/// <exception cref="ArgumentNullException">memberInfo 泊 accessor 撼Ε null</exception>   
		/// <exception cref="ArgumentException">memberInfo ぃ琌 FieldInfo , PropertyInfo</exception>    
		/// <exception cref="TypeDeclarationException">d霍 attribute 或钵嘿</exception>        
		internal static PairedMemberInfo Create(MemberInfo memberInfo)
		{
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");
			// Bitmask test: a member that is neither field nor property has neither bit set and is
			// rejected.
			if ((memberInfo.MemberType & (MemberTypes.Field | MemberTypes.Property)) == 0)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_MemberValueAccessor_InvalidMemberInfoType, memberInfo.Name), "memberInfo");
			}

			// PairedMemberAttribute
			PairedMemberAttribute memberAttribute = (PairedMemberAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(PairedMemberAttribute));
			if (memberAttribute == null) throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_PairedMemberInfo_PairedMemberAttributeNotFound, memberInfo.Name), memberInfo.DeclaringType);

			// PairedBeanAttribute
			PairedBeanAttribute beanAttribute = PairedBeanInfo.GetPairedBeanAttribute(memberInfo.ReflectedType);
			// The bean attribute is read from ReflectedType, so a member inherited by a subclass
			// uses the subclass's attribute.
			if (beanAttribute == null) throw new TypeDeclarationException(Resources.TypeDeclaration_PairedBeanAttributeNotFound, memberInfo.ReflectedType);
			// The other member defaults to the same name when OtherMemberName is null or empty.
			Type otherType = beanAttribute.OtherType;

			// otherType 害 MemberInfo
			MemberValueAccessor otherAccessor = MemberValueAccessor.GetInstance(GetMemberInfo(otherType, string.IsNullOrEmpty(memberAttribute.OtherMemberName) ? memberInfo.Name : memberAttribute.OtherMemberName));

			return new PairedMemberInfo(memberInfo, memberAttribute, otherAccessor);
		}
		#endregion

		#region echo
		/// <summary>
		/// 磅较w]t]腷 PairedBeanAttribute 害 BeanType A]琌传锣
		/// </summary>
		private static Type GetOtherBeanType(Type type)
		{
			// Returns null for types without PairedBeanAttribute, which makes MemberInfoConnector
			// fall back to declared or collection types.
			PairedBeanAttribute otherBeanAttribute = PairedBeanInfo.GetPairedBeanAttribute(type);
			if (otherBeanAttribute != null) return otherBeanAttribute.OtherType;
			return null;
		}
		#endregion
	}
}
