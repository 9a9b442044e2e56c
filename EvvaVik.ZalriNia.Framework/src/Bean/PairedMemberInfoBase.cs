/*
 * Adds the other side's accessor to MemberInfoConnector and moves a single member value between
 * two objects. Each transfer reads through one accessor, converts through the base class, and
 * writes through the other accessor. The other member's type comes from the accessor passed to the
 * constructor.
 */
using System;
using EvvaVik.ZalriNia.Framework.Reflection;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Bean
{
	/// <summary>
	/// 把计ずinfo榨w]t target 家情M on家情
	/// </summary>
	public abstract class PairedMemberInfoBase : MemberInfoConnector
	{
		private readonly MemberValueAccessor otherAccessor;

		internal PairedMemberInfoBase(MemberInfo memberInfo, Type targetSpecifyType, Type targetSpecifyCollectionType, MemberValueAccessor otherAccessor, Type otherSpecifyType, Type otherSpecifyCollectionType, Resolver<Type, Type> otherTypeResolver)
			: base(memberInfo, targetSpecifyType, targetSpecifyCollectionType, otherAccessor.Type, otherSpecifyType, otherSpecifyCollectionType, otherTypeResolver)
		{
			this.otherAccessor = otherAccessor;
		}

		#region i
		/// <summary>
		/// Both objects are required; the value read may be null, and it stays null through
		/// conversion.
		/// </summary>
		public void SetValueFromOther(object sourceOther, object destinationTarget)
		{
			if (sourceOther == null) throw new ArgumentNullException("sourceOther");
			if (destinationTarget == null) throw new ArgumentNullException("destinationTarget");

			// 眔X欷
			object otherValue = otherAccessor.GetValue(sourceOther);

			// ㄑX欷
			SetValue(TargetAccessor, destinationTarget, ConvertFromOther(otherValue));
		}

		public void SetValueToOther(object sourceTarget, object destinationOther)
		{
			if (sourceTarget == null) throw new ArgumentNullException("sourceTarget");
			if (destinationOther == null) throw new ArgumentNullException("destinationOther");

			// 眔DtB[欷
			object targetValue = TargetAccessor.GetValue(sourceTarget);

			// ㄑdX欷
			SetValue(otherAccessor, destinationOther, ConvertToOther(targetValue));
		}
		#endregion

		#region RuTz
		internal static MemberInfo GetMemberInfo(Type type, string name)
		{
			MemberInfo[] result = MemberFinder.FindAllByName(type, name, MemberTypes.Field | MemberTypes.Property);
			if (result.Length == 0) throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_PairedMemberInfoBase_CannotFindMember, name), type);
			// When several fields or properties match the name, the last element of the result is
			// used; no match raises TypeDeclarationException.
			return result[result.Length - 1];
		}

		private void SetValue(MemberValueAccessor accessor, object bean, object value)
		{
			try
			{
				// An ArgumentException from the setter is rethrown naming the value and the
				// member, with the original as inner exception.
				accessor.SetValue(bean, value);
			}
			catch (ArgumentException ex)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, value, MemberInfo.Name), "bean", ex);
			}
		}
		#endregion
	}
}
