/*
 * Maps one field or property of a target type onto a member of another type and converts values
 * between the two in both directions. The constructor sorts each side into an array, a collection
 * or a single value. It fixes the item type for each side, and for collections it also fixes a
 * concrete collection type and an Add method. It throws if only one side holds many values.
 * ConvertFromOther and ConvertToOther then rebuild arrays or collections item by item, passing
 * each item through the overridable ConvertValueFromOther and ConvertValueToOther. Those use one
 * TypeConverter chosen at construction. All state is readonly and set once in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Reflection;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Bean
{
	/// <summary>
	/// ICLR保DtB[在
	/// </summary>
	public abstract class MemberInfoConnector
	{
		private readonly MemberInfo memberInfo;
		private readonly MemberValueAccessor targetAccessor;

		/// <summary>
		/// Item type when the target side is an array or collection, otherwise the member type or a
		/// specified assignable subtype.
		/// </summary>
		private readonly Type targetType;
		private readonly Type otherType;
		/// <summary>
		/// Null when the target side is a single value; a non-null value switches ConvertFromOther
		/// onto its array or collection path.
		/// </summary>
		private readonly Type targetCollectionType;
		private readonly Type otherCollectionType;
		/// <summary>
		/// Null for arrays and single values, so in ConvertFromOther a null value here with a
		/// collection type set means build an array.
		/// </summary>
		private readonly MethodInfo targetAddMethod;
		private readonly MethodInfo otherAddMethod;

		/// <summary>
		/// Taken from a TypeConverterAttribute on the member if present, else from targetType, and
		/// used for both directions.
		/// </summary>
		private readonly TypeConverter typeConverter;

		#region ヘ计

		/// <summary>
		/// 飑lて MemberInfoConnector iン拘ㄒ
		/// </summary>
		/// <param name="otherMemberType">玭M onㄇX</param>
		/// <param name="otherTypeResolver">DtB[ㄑ〔ゼнD方法</param>
		/// <exception cref="ArgumentNullException">memberInfo 泊 otherMemberType 撼Ε null</exception>  
		protected MemberInfoConnector(MemberInfo memberInfo,
			Type targetSpecifyType, Type targetSpecifyCollectionType, Type otherMemberType, Type otherSpecifyType, Type otherSpecifyCollectionType, 
			Resolver<Type, Type> otherTypeResolver)
		{
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");
			if (otherMemberType == null) throw new ArgumentNullException("otherMemberType");

			this.memberInfo = memberInfo;
			this.targetAccessor = MemberValueAccessor.GetInstance(memberInfo);

			// Arrays are checked first, so an array member never goes down the collection path.
			if (IsArray(targetAccessor.Type))
			{
				GetMemberArrayType(targetSpecifyType, targetAccessor.Type, out this.targetType, out this.targetCollectionType);
			}
			else if (targetSpecifyCollectionType != null || ((otherTypeResolver == null || otherTypeResolver(targetAccessor.Type) == null) && IsCollection(targetAccessor.Type)))
			{
				// Reached when a collection type is specified, or when the member type is a
				// collection and the resolver is absent or returns null for it; a collection type
				// that the resolver maps is kept as a single value.
				GetMemberCollectionType(targetSpecifyType, targetSpecifyCollectionType, targetAccessor.Type, out this.targetType, out this.targetCollectionType, out this.targetAddMethod);
			}
			else
			{
				this.targetType = GetMemberType(targetSpecifyType, targetAccessor.Type);
			}

			// d摸onㄇX
			if (IsArray(otherMemberType))
			{
				GetMemberArrayType(otherSpecifyType, otherMemberType, out this.otherType, out this.otherCollectionType);
			}
			else if (otherSpecifyCollectionType != null || (targetCollectionType != null && IsCollection(otherMemberType)))
			{
				// The other side becomes a collection only if a collection type is specified, or
				// if the target side already turned out multi-valued and the other member type is
				// a collection; its item type falls back to the resolver's mapping of the target
				// item type.
				GetMemberCollectionType(otherSpecifyType ?? (otherTypeResolver != null ? otherTypeResolver(targetType) : null), otherSpecifyCollectionType, otherMemberType, out this.otherType, out this.otherCollectionType, out this.otherAddMethod);
			}
			else
			{
				// With no specified type, the resolver may map targetType to a paired type; a null
				// result leaves the other member's declared type.
				this.otherType = GetMemberType(otherSpecifyType ?? (otherTypeResolver != null ? otherTypeResolver(targetType) : null), otherMemberType);
			}

			// Both sides must be multi-valued or both single-valued; a mismatch is rejected at
			// construction rather than at conversion time.
			if ((targetCollectionType == null) != (otherCollectionType == null))
			{
				throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MemberInfoConnector_MemberTypeIsNotSame, memberInfo.Name), memberInfo.DeclaringType);
			}

			// TypeConverter
			this.typeConverter = GetTypeConverter(memberInfo, targetType);
		}
		#endregion

		#region ノ

		/// <summary>
		/// MemberInfo tkN reflection ぇ MemberInfo
		/// </summary>
		public virtual MemberInfo MemberInfo
		{
			get
			{
				return memberInfo;
			}
		}

		/// <summary>
		/// DtB[欷家
		/// </summary>
		internal Type TargetType
		{
			get
			{
				return targetType;
			}
		}

		/// <summary>
		/// onㄇX欷家
		/// </summary>
		internal Type OtherType
		{
			get
			{
				return otherType;
			}
		}

		/// <summary>
		/// DtB[笆ヨ玭
		/// </summary>
		protected virtual MemberValueAccessor TargetAccessor
		{
			get
			{
				return targetAccessor;
			}
		}
		#endregion

		#region RR
		/// <summary>
		/// Converts a value read from the other member into the target member's shape; null stays
		/// null and single values skip the enumeration below.
		/// </summary>
		protected object ConvertFromOther(object value)
		{
			if (value == null) return null;
			if (targetCollectionType == null) return ConvertValueFromOther(value);

			IEnumerable otherValues = value as IEnumerable;
			if (otherValues == null)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_PairedBeanInfo_ValuseIsNotEnumerable, memberInfo.Name), "value");
			}

			// No Add method means the target is an array: converted items go into a temporary
			// ArrayList, then into a new targetType array of exactly that length, so three other
			// items give a targetType[3].
			if (targetAddMethod == null)
			{
				IList list = new ArrayList();
				foreach (object otherItem in otherValues)
				{
					list.Add(ConvertValueFromOther(otherItem));
				}

				Array result = Array.CreateInstance(targetType, list.Count);
				list.CopyTo(result, 0);

				return result;
			}
			else
			{
				// Otherwise a fresh concrete collection is created and each converted item is
				// added through the resolved Add method in enumeration order.
				object result = InstanceCreator.Invoke<object>(targetCollectionType);
				foreach (object otherItem in otherValues)
				{
					object targetItem = ConvertValueFromOther(otherItem);
					targetAddMethod.Invoke(result, new object[] { targetItem });
				}
				return result;
			}
		}

		/// <summary>
		/// Mirror of ConvertFromOther, shaping the result by otherCollectionType, otherAddMethod
		/// and otherType.
		/// </summary>
		protected object ConvertToOther(object value)
		{
			if (value == null) return null;
			if (otherCollectionType == null) return ConvertValueToOther(value);

			IEnumerable targetValues = value as IEnumerable;
			if (targetValues == null)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_PairedBeanInfo_ValuseIsNotEnumerable, memberInfo.Name), "value");
			}

			if (otherAddMethod == null)
			{
				IList list = new ArrayList();
				foreach (object targetItem in targetValues)
				{
					list.Add(ConvertValueToOther(targetItem));
				}

				Array result = Array.CreateInstance(otherType, list.Count);
				list.CopyTo(result, 0);

				return result;
			}
			else
			{
				object result = InstanceCreator.Invoke<object>(otherCollectionType);
				foreach (object targetItem in targetValues)
				{
					object otherItem = ConvertValueToOther(targetItem);
					otherAddMethod.Invoke(result, new object[] { otherItem });
				}
				return result;
			}
		}

		protected virtual object ConvertValueFromOther(object value)
		{
			if (value == null) return null;
			Type type = value.GetType();
			// A value already of exactly targetType, or one the converter cannot read, is returned
			// unchanged and left to the member setter to accept or reject.
			if (targetType == type || !typeConverter.CanConvertFrom(type)) return value;
			return typeConverter.ConvertFrom(value);
		}

		protected virtual object ConvertValueToOther(object value)
		{
			// The converter belongs to the target type, so ConvertTo turns a target value into
			// otherType; exact matches and unsupported targets pass through unchanged.
			if (value == null || otherType == value.GetType() || !typeConverter.CanConvertTo(otherType)) return value;
			return typeConverter.ConvertTo(value, otherType);
		}
		#endregion

		#region pU欷家睿uk
		/// <summary>
		/// 搬瞅type琌_家穿家TitemA
		/// </summary>
		private static bool IsArray(Type type)
		{
			return type.IsArray;
		}

		/// <summary>
		/// 搬瞅type琌_家穿家TitemA
		/// </summary>
		private static bool IsCollection(Type type)
		{
			// A type counts as a collection if it implements non-generic ICollection, or if
			// FindInterface reports exactly one ICollection<> match.
			if (typeof(ICollection).IsAssignableFrom(type)) return true;
			if (TypeFinder.FindInterface(type, typeof(ICollection<>)).Length == 1) return true;
			return false;
		}

		private static TypeConverter GetTypeConverter(MemberInfo memberInfo, Type memberType)
		{
			// TypeConverterAttribute ぅnArㄓ
			TypeConverterAttribute attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(TypeConverterAttribute));
			if (attribute != null)
			{
				// The attribute's converter is instantiated from its type name.
				return InstanceCreator.Invoke<TypeConverter>(attribute.ConverterTypeName);
			}

			return TypeExtendedDescriptor.GetConverter(memberType);
		}

		/// <summary>
		/// 穿家target=包秆滩鸭兵害type
		/// </summary>
		private Type GetMemberType(Type specifyType, Type memberType)
		{
			// A specified type must be assignable to the member type: an object property may
			// specify string, but a string property cannot specify object.
			if (specifyType != null)
			{
				if (!memberType.IsAssignableFrom(specifyType))
				{
					throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MemberInfoConnector_CannotAssignMember, memberInfo.Name, specifyType.FullName, memberType.FullName), memberInfo.DeclaringType);
				}
				return specifyType;
			}

			return memberType;
		}

		/// <summary>
		/// 眔tkt茆兵担]辉 array
		/// </summary>
		private void GetMemberArrayType(Type specifyType, Type memberType, out Type resultItemType, out Type resultCollectionType)
		{
			// With a specified item type, its one-dimensional array type must fit the member
			// array, so string fits an object[] member through array covariance.
			if (specifyType != null)
			{
				resultItemType = specifyType;
				resultCollectionType = specifyType.MakeArrayType();

				if (!memberType.IsAssignableFrom(resultCollectionType))
				{
					throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MemberInfoConnector_CannotAssignMember, memberInfo.Name, resultItemType.FullName, memberType.GetElementType().FullName), memberInfo.DeclaringType);
				}
			}
			else
			{
				// Without a specified type only single-dimensional arrays are accepted; an int[,]
				// member has rank 2 and is rejected.
				if (memberType.GetArrayRank() != 1)
				{
					throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MemberInfoConnector_ArrayRnakMsutOne, memberInfo.Name), memberInfo.DeclaringType);
				}

				resultItemType = memberType.GetElementType();
				resultCollectionType = memberType;
			}
		}

		/// <summary>
		/// 眔 member 兵у block 家,collection block 家
		/// </summary>
		private void GetMemberCollectionType(Type specifyType, Type specifyCollectionType, Type memberType, out Type resultItemType, out Type resultCollectionType, out MethodInfo resultAddMethod)
		{
			if (specifyCollectionType != null)
			{
				resultCollectionType = specifyCollectionType;

				if (!memberType.IsAssignableFrom(resultCollectionType))
				{
					throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MemberInfoConnector_CannotAssignMember, memberInfo.Name, resultCollectionType.FullName, memberType.FullName), memberInfo.DeclaringType);
				}
			}
			else
			{
				resultCollectionType = memberType;

				// Interface types cannot be instantiated, so IList<T> becomes List<T>,
				// IDictionary<K,V> becomes Dictionary<K,V>, IList becomes ArrayList and
				// IDictionary becomes Hashtable; other interfaces stay as they are.
				if (resultCollectionType.IsInterface)
				{
					if (resultCollectionType.IsGenericType && !resultCollectionType.IsGenericTypeDefinition)
					{
						Type definition = resultCollectionType.GetGenericTypeDefinition();
						if (definition == typeof(IList<>))
						{
							// List<T>
							resultCollectionType = typeof(List<>).MakeGenericType(resultCollectionType.GetGenericArguments());
						}
						else if (definition == typeof(IDictionary<,>))
						{
							// Dictionary<T1, T2>
							resultCollectionType = typeof(Dictionary<,>).MakeGenericType(resultCollectionType.GetGenericArguments());
						}
					}
					else if (resultCollectionType == typeof(IList))
					{
						resultCollectionType = typeof(ArrayList);
					}
					else if (resultCollectionType == typeof(IDictionary))
					{
						resultCollectionType = typeof(Hashtable);
					}
				}
			}

			// A specified item type wins; otherwise the item type is derived from the concrete
			// collection type.
			resultItemType = specifyType ?? TypeFinder.GetGenericCollectionMemberType(resultCollectionType);

			resultAddMethod = MemberFinder.FindAddMethod(resultCollectionType, resultItemType);

			// The Add method's first parameter must accept the item type, otherwise construction
			// fails with the member name in the message.
			Type addParameterType = resultAddMethod.GetParameters()[0].ParameterType;
			if (!addParameterType.IsAssignableFrom(resultItemType))
			{
				throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MemberInfoConnector_CannotAssignMember, memberInfo.Name, resultItemType.FullName, addParameterType.FullName), memberInfo.DeclaringType);
			}
		}
		#endregion
	}
}
