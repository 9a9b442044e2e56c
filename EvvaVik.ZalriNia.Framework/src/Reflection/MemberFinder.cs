/*
 * Searches types by reflection: members by exact name or by an applied attribute, optionally
 * walking up the base-class chain. It also finds the method that implements an interface method,
 * identified by name, return type and parameter types, including generic interfaces whose
 * parameters are written in terms of the interface's own type parameters. Thin wrappers fetch a
 * field, property or method and return null when its type differs. An internal lookup finds a
 * collection's Add method, trying ICollection<T> for a given item type before IList, and routes
 * each request through an ObjectCacheManager keyed by the collection and item type pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
	/// <summary>
	/// 成员查找器。
	/// </summary>
	public static class MemberFinder
	{
		#region FindAllByName

		/// <summary>
		/// DeclaredOnly makes each type in the walk report only its own members, so the loop in
		/// FindAllByName does not collect inherited members twice.
		/// </summary>
		private const BindingFlags FindAllByNameBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		/// <summary>
		/// 查找名称匹配的成员。
		/// </summary>
		/// <param name="type">成员的类型。</param>
		/// <param name="name">名称。</param>
		/// <param name="memberTypes">特性类型。</param>
		/// <returns>成员。</returns>
		public static MemberInfo[] FindAllByName(Type type, string name, MemberTypes memberTypes)
		{
			return FindAllByName(type, null, name, memberTypes);
		}

		/// <summary>
		/// 查找名称匹配的成员。
		/// </summary>
		/// <param name="type">成员的类型。</param>
		/// <param name="findTopType">指示最高可以查找到哪一个类型为止。</param>
		/// <param name="name">名称。</param>
		/// <param name="memberTypes">特性类型。</param>
		/// <returns>成员。</returns>
		public static MemberInfo[] FindAllByName(Type type, Type findTopType, string name, MemberTypes memberTypes)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			List<MemberInfo> memberBag = null;
			// Walks from the given type toward object and inserts each level's matches at the
			// front, so base-type members come first. For B : A with a method M on each, the
			// result is A.M then B.M.
			while(type != null)
			{
				MemberInfo[] members = MemberFinder.FindByName(type, name, memberTypes, FindAllByNameBindingFlags);
				if(members != null && members.Length > 0)
				{
					if(memberBag == null)
					{
						memberBag = new List<MemberInfo>();
					}
					memberBag.InsertRange(0, members);
				}

				// findTopType is searched and then ends the walk. When it is null or not in the
				// chain, the walk continues until BaseType returns null.
				if(findTopType != null && findTopType == type)
				{
					break;
				}
				type = type.BaseType;
			}

			// Returns an empty array, never null, when nothing matched.
			return (memberBag == null ? new MemberInfo[] { } : memberBag.ToArray());
		}

		/// <summary>
		/// 查找名称匹配的成员。
		/// </summary>
		/// <param name="type">成员的类型。</param>
		/// <param name="name">名称。</param>
		/// <param name="memberTypes">成员的类型。</param>
		/// <param name="bindingFlags">范围设置。</param>
		/// <returns>成员。</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static MemberInfo[] FindByName(Type type, string name, MemberTypes memberTypes, BindingFlags bindingFlags)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			// The name comparison is ordinal and case-sensitive, and the filter ignores its
			// criteria argument.
			return type.FindMembers(memberTypes, bindingFlags, (m, filterCriteria) => (String.CompareOrdinal(name, m.Name) == 0), null);
		}

		#endregion

		#region FindAllByAttribute

		private const BindingFlags FindAllByAttributeBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		/// <summary>
		/// 查找特性类型匹配，并且标注了特性的成员。
		/// </summary>
		/// <param name="type">开始查找的类型。</param>
		/// <param name="attributeType">特性类型。</param>
		/// <param name="memberTypes">成员的类型。</param>
		/// <returns>每次遍历的成员。</returns>
		public static MemberInfo[] FindAllByAttribute(Type type, Type attributeType, MemberTypes memberTypes)
		{
			return FindAllByAttribute(type, null, attributeType, memberTypes);
		}

		/// <summary>
		/// 查找特性类型匹配，并且标注了特性的成员。
		/// </summary>
		/// <param name="type">开始查找的类型。</param>
		/// <param name="findTopType">最高可以查找到哪一个类型为止。</param>
		/// <param name="attributeType">特性类型。</param>
		/// <param name="memberTypes">成员的类型。</param>
		/// <returns>每次遍历的成员。</returns>
		public static MemberInfo[] FindAllByAttribute(Type type, Type findTopType, Type attributeType, MemberTypes memberTypes)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}
			if(attributeType == null)
			{
				throw new ArgumentNullException("attributeType");
			}

			List<MemberInfo> memberBag = null;
			// Uses the same base-first walk and stop rule as FindAllByName.
			while(type != null)
			{
				MemberInfo[] members = MemberFinder.FindByAttribute(type, attributeType, memberTypes, FindAllByAttributeBindingFlags);
				if(members != null && members.Length > 0)
				{
					if(memberBag == null)
					{
						memberBag = new List<MemberInfo>();
					}
					memberBag.InsertRange(0, members);
				}

				if(findTopType != null && findTopType == type)
				{
					break;
				}
				type = type.BaseType;
			}

			return (memberBag == null ? new MemberInfo[] { } : memberBag.ToArray());
		}

		/// <summary>
		/// 查找特性类型匹配，并且标注了特性的成员。
		/// </summary>
		/// <param name="type">类型。</param>
		/// <param name="attributeType">特性类型。</param>
		/// <param name="memberTypes">成员的类型。</param>
		/// <param name="bindingFlags">范围设置。</param>
		/// <returns>成员。</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static MemberInfo[] FindByAttribute(Type type, Type attributeType, MemberTypes memberTypes, BindingFlags bindingFlags)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}
			if(attributeType == null)
			{
				throw new ArgumentNullException("attributeType");
			}

			// IsDefined also matches attributes whose type derives from attributeType.
			return type.FindMembers(memberTypes, bindingFlags, (m, filterCriteria) => m.IsDefined(attributeType, true), null);
		}

		#endregion

		#region FindInterfaceMethod

		/// <summary>
		/// Used only when the searched type is itself an interface. For classes and structs the
		/// interface map is used instead.
		/// </summary>
		private const BindingFlags FindInterfaceMethodBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// 查找方法中的接口方法。
		/// </summary>
		/// <param name="type">要查找方法的类型或结构名。</param>
		/// <param name="interfaceType">接口的类型。</param>
		/// <param name="methodName">方法名。</param>
		/// <param name="returnType">返回值类型。空值表示返回void。</param>
		/// <param name="parameterTypes">参数。空值表示无参数。</param>
		/// <returns>匹配的方法。</returns>
		public static MethodInfo FindInterfaceMethod(Type type, Type interfaceType, string methodName, Type returnType, Type[] parameterTypes)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(interfaceType == null)
			{
				throw new ArgumentNullException("interfaceType");
			}
			// Only non-generic interfaces are accepted here. Generic ones such as ICollection<> go
			// through the overload that takes generic argument types.
			if(interfaceType.IsInterface == false || interfaceType.IsGenericType == true)
			{
				throw new ArgumentException(Resources.Argument_InstanceAccessor_NotInterface, "interfaceType");
			}

			if(methodName == null)
			{
				throw new ArgumentNullException("methodName");
			}
			if(methodName.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyMethodName, "methodName");
			}

			// A null return type stands for void and null parameters stand for none, so
			// IsSameMethod always compares against concrete values.
			if(returnType == null)
			{
				returnType = typeof(void);
			}
			if(parameterTypes == null)
			{
				parameterTypes = new Type[] { };
			}

			// The first interface yielded by TypeFinder.FindInterface that maps a matching method
			// wins. The result is null when none does.
			foreach(Type it in TypeFinder.FindInterface(type, interfaceType))
			{
				MethodInfo m = MemberFinder.GetInterfaceMethod(type, it, methodName, returnType, parameterTypes);
				if(m != null)
				{
					return m;
				}
			}
			return null;
		}

		/// <summary>
		/// 查找方法中的接口方法。
		/// </summary>
		/// <param name="type">要查找方法的类型或结构名。</param>
		/// <param name="interfaceType">接口的类型。</param>
		/// <param name="interfaceGenericArgumentTypes">接口的泛型类型参数。</param>
		/// <param name="methodName">方法名。</param>
		/// <param name="returnType">返回值类型。空值表示返回void。</param>
		/// <param name="parameterTypes">参数。空值表示无参数。</param>
		/// <returns>匹配的方法。</returns>
		public static MethodInfo FindInterfaceMethod(Type type, Type interfaceType, Type[] interfaceGenericArgumentTypes, string methodName, Type returnType, Type[] parameterTypes)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(interfaceType == null)
			{
				throw new ArgumentNullException("interfaceType");
			}
			// Requires an open generic definition such as ICollection<>, because parameterTypes
			// may refer to its type parameters.
			if(interfaceType.IsInterface == false || interfaceType.IsGenericType == false || interfaceType.IsGenericTypeDefinition == false)
			{
				throw new ArgumentException(Resources.Argument_InstanceAccessor_NotGenericInterface, "interfaceType");
			}

			if(interfaceGenericArgumentTypes == null)
			{
				throw new ArgumentNullException("interfaceGenericArgumentTypes");
			}

			if(methodName == null)
			{
				throw new ArgumentNullException("methodName");
			}
			if(methodName.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyMethodName, "methodName");
			}


			if(returnType == null)
			{
				returnType = typeof(void);
			}
			if(parameterTypes == null)
			{
				parameterTypes = new Type[] { };
			}

			foreach(Type it in TypeFinder.FindInterface(type, interfaceType))
			{
				// An interface the type implements is used only when it is a closed form of
				// interfaceType and each of its type arguments can accept the requested one.
				IDictionary<Type, Type> genericTypeMap = MemberFinder.ResolveGenericArgument(it, interfaceType, interfaceGenericArgumentTypes);
				if(genericTypeMap != null)
				{
					// Parameter types written as interfaceType's type parameters are replaced by
					// that closed interface's arguments before matching.
					Type[] resolvedParameterTypes = MemberFinder.ResolveParameterTypes(genericTypeMap, parameterTypes);
					MethodInfo m = MemberFinder.GetInterfaceMethod(type, it, methodName, returnType, resolvedParameterTypes);
					if(m != null)
					{
						return m;
					}
				}
			}

			return null;
		}

		private static IDictionary<Type, Type> ResolveGenericArgument(Type targetInterfaceType, Type genericInterfaceType, Type[] genericArgumentTypes)
		{
			// Rejects non-generic interfaces, open interfaces and closed interfaces built from a
			// different definition.
			if(!targetInterfaceType.IsGenericType || targetInterfaceType.IsGenericTypeDefinition || targetInterfaceType.GetGenericTypeDefinition() != genericInterfaceType)
			{
				return null;
			}

			Type[] targetGenericArgumentTypes = targetInterfaceType.GetGenericArguments();
			if(targetGenericArgumentTypes.Length != genericArgumentTypes.Length)
			{
				return null;
			}

			Type[] interfaceGenericArgumentTypes = genericInterfaceType.GetGenericArguments();

			Dictionary<Type, Type> genericTypeMap = new Dictionary<Type, Type>();
			for(int i = 0; i < genericArgumentTypes.Length; i++)
			{
				// The implemented argument must accept the requested type. For example,
				// ICollection<object> matches a request for string, but ICollection<string> does
				// not match a request for object.
				if(!targetGenericArgumentTypes[i].IsAssignableFrom(genericArgumentTypes[i]))
				{
					return null;
				}
				// Maps the definition's type parameter, such as T of ICollection<>, to the closed
				// argument, such as object, which is the type the interface's methods actually
				// declare.
				genericTypeMap.Add(interfaceGenericArgumentTypes[i], targetGenericArgumentTypes[i]);
			}

			return genericTypeMap;
		}

		private static Type[] ResolveParameterTypes(IDictionary<Type, Type> genericTypeMap, Type[] parameterTypes)
		{
			Type[] resolvedParameterTypes = new Type[parameterTypes.Length];
			// Works on a copy so that the caller's array, which FindInterfaceMethod reuses on
			// every loop pass, keeps its unresolved entries.
			Array.Copy(parameterTypes, resolvedParameterTypes, parameterTypes.Length);

			for(int i = 0; i < resolvedParameterTypes.Length; i++)
			{
				// Only bare type parameters are replaced. A type built from one, such as T[] or
				// IEnumerable<T>, is left unchanged. A type parameter missing from the map makes
				// the indexer throw KeyNotFoundException.
				if(resolvedParameterTypes[i].IsGenericParameter)
				{
					resolvedParameterTypes[i] = genericTypeMap[resolvedParameterTypes[i]];
				}
			}

			return resolvedParameterTypes;
		}

		private static MethodInfo GetInterfaceMethod(Type type, Type interfaceType, string requiredMethodName, Type requiredReturnType, Type[] requiredParameterTypes)
		{
			// An interface has no interface map, so the method is looked up on interfaceType
			// directly and the interface's own declaration is returned.
			if(type.IsInterface)
			{
				MemberInfo[] members = interfaceType.FindMembers(MemberTypes.Method, FindInterfaceMethodBindingFlags, (m, filterCriteria) => (MemberFinder.IsSameMethod((MethodInfo)m, requiredMethodName, requiredReturnType, requiredParameterTypes)), null);
				if(members.Length > 0)
				{
					return (MethodInfo)members[0];
				}
			}
			else
			{
				// For a class or struct, the interface map pairs each interface method with its
				// implementing method at the same index. The implementation, possibly an explicit
				// one, is returned instead of the interface declaration.
				InterfaceMapping interfaceMap = type.GetInterfaceMap(interfaceType);
				for(int i = 0; i < interfaceMap.InterfaceMethods.Length; i++)
				{
					if(MemberFinder.IsSameMethod(interfaceMap.InterfaceMethods[i], requiredMethodName, requiredReturnType, requiredParameterTypes))
					{
						return interfaceMap.TargetMethods[i];
					}
				}
			}
			return null;
		}

		private static bool IsSameMethod(MethodInfo methodInfo, string requiredMethodName, Type requiredReturnType, Type[] requiredParameterTypes)
		{
			// 判断方法类型名
			if(methodInfo.Name != requiredMethodName || methodInfo.ReturnType != requiredReturnType)
			{
				return false;
			}

			// 判断参数信息
			ParameterInfo[] methodParameters = methodInfo.GetParameters();
			// 参数个数不同
			if(methodParameters.Length != requiredParameterTypes.Length)
			{
				return false;
			}
			for(int i = 0; i < methodParameters.Length; i++)
			{
				// 对应参数的类型不同
				if(methodParameters[i].ParameterType != requiredParameterTypes[i])
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		/// <summary>
		/// 获取字段信息。若未找到或类型不相符就返回空。
		/// </summary>
		/// <param name="type">字段所在类型。</param>
		/// <param name="name">名称。</param>
		/// <param name="bindingFlags">范围设置。</param>
		/// <param name="fieldType">字段类型。</param>
		/// <returns>字段信息。</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static FieldInfo GetField(Type type, string name, BindingFlags bindingFlags, Type fieldType)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			if(fieldType == null)
			{
				throw new ArgumentNullException("fieldType");
			}

			// The field's type must equal fieldType exactly, so a field declared as a subtype or
			// base type yields null.
			FieldInfo fi = type.GetField(name, bindingFlags);
			if(fi == null || fi.FieldType != fieldType)
			{
				return null;
			}
			return fi;
		}

		/// <summary>
		/// 获取属性信息。若未找到或类型不相符就返回空。
		/// </summary>
		/// <param name="type">属性所在类型。</param>
		/// <param name="name">名称。</param>
		/// <param name="bindingFlags">范围设置。</param>
		/// <param name="propertyType">属性类型。</param>
		/// <param name="parameterTypes">参数。</param>
		/// <returns>属性信息。</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static PropertyInfo GetProperty(Type type, string name, BindingFlags bindingFlags, Type propertyType, params Type[] parameterTypes)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			if(propertyType == null)
			{
				throw new ArgumentNullException("propertyType");
			}

			// Here the property type and index parameter types are part of the lookup itself
			// rather than checked afterwards. A null list means a property without index
			// parameters.
			return type.GetProperty(name, bindingFlags, null, propertyType, parameterTypes ?? new Type[] { }, null);
		}

		/// <summary>
		/// 获取方法信息。若未找到或类型不相符就返回空。
		/// </summary>
		/// <param name="type">方法所在类型。</param>
		/// <param name="name">名称。</param>
		/// <param name="bindingFlags">范围设置。</param>
		/// <param name="returnType">返回类型。</param>
		/// <param name="parameterTypes">参数。</param>
		/// <returns>方法信息。</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static MethodInfo GetMethod(Type type, string name, BindingFlags bindingFlags, Type returnType, params Type[] parameterTypes)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			if(returnType == null)
			{
				throw new ArgumentNullException("returnType");
			}

			// A null parameter list means a parameterless method; the return type is checked only
			// after the lookup.
			MethodInfo mi = type.GetMethod(name, bindingFlags, null, parameterTypes ?? Type.EmptyTypes, null);
			// The return type must match exactly, so typeof(void) must be passed for a void method
			// because null is rejected above.
			if(mi == null || mi.ReturnType != returnType)
			{
				return null;
			}
			return mi;
		}

		/// <summary>
		/// Lookups by collection and item type go through ObjectCacheManager, which uses
		/// FindAddMethodInfo to build the value for a key.
		/// </summary>
		private static readonly ObjectCacheManager<CollectionIdentity, MethodInfo> CacheManager = new ObjectCacheManager<CollectionIdentity, MethodInfo>(typeof(MemberFinder).FullName + "@Add", FindAddMethodInfo);
		internal static MethodInfo FindAddMethod(Type collectionType, Type itemType)
		{
			if(collectionType == null)
			{
				throw new ArgumentNullException("collectionType");
			}

			// A null itemType is allowed and makes the lookup use IList only.
			return CacheManager.Get(new CollectionIdentity(collectionType, itemType));
		}

		private static MethodInfo FindAddMethodInfo(CollectionIdentity key)
		{
			// With an item type, ICollection<T>.Add is tried first and IList.Add is the fallback.
			// For List<string> with item type string this yields List<string>.Add(string). For
			// ArrayList with no item type it yields ArrayList.Add(object).
			MethodInfo methodInfo = ((key.ItemType != null) ? FindAddMethodFromGenericCollection(key.CollectionType, key.ItemType) : null) ?? FindAddMethodFromCollection(key.CollectionType);

			// When no usable Add method exists, this throws ArgumentException instead of returning
			// null.
			if(methodInfo == null)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_MemberFinder_CannotFindAddMethod, key.CollectionType.Name));
			}
			return methodInfo;
		}

		private static MethodInfo FindAddMethodFromGenericCollection(Type collectionType, Type itemType)
		{
			// The parameter type passed is ICollection<>'s own type parameter T. The generic
			// overload replaces it with the item type the collection actually accepts.
			return FindInterfaceMethod(collectionType, typeof(ICollection<>), new Type[] { itemType }, "Add", typeof(void), new Type[] { typeof(ICollection<>).GetGenericArguments()[0] });
		}

		private static MethodInfo FindAddMethodFromCollection(Type collectionType)
		{
			// IList.Add returns int, so that return type is required here.
			return FindInterfaceMethod(collectionType, typeof(IList), "Add", typeof(Int32), new Type[] { typeof(Object) });
		}

		/// <summary>
		/// Immutable key that pairs a collection type with an optional item type. Value equality
		/// makes two separately created keys for the same pair compare equal.
		/// </summary>
		private sealed class CollectionIdentity
		{
			private readonly Type collectionType;
			private readonly Type itemType;

			internal CollectionIdentity(Type collectionType, Type itemType)
			{
				this.collectionType = collectionType;
				this.itemType = itemType;
			}

			internal Type CollectionType
			{
				get
				{
					return this.collectionType;
				}
			}

			internal Type ItemType
			{
				get
				{
					return this.itemType;
				}
			}

			public static bool operator ==(CollectionIdentity o1, CollectionIdentity o2)
			{
				// Handles null: two nulls are equal, and a null and a non-null are not.
				if(!Object.ReferenceEquals(o1, null))
				{
					return o1.Equals(o2);
				}

				return Object.ReferenceEquals(o2, null);
			}

			public static bool operator !=(CollectionIdentity o1, CollectionIdentity o2)
			{
				return !(o1 == o2);
			}

			public override int GetHashCode()
			{
				// XOR of both hashes, using 0 for a missing item type, which stays consistent with
				// Equals comparing both parts.
				return this.collectionType.GetHashCode() ^ ((this.itemType != null) ? this.itemType.GetHashCode() : 0);
			}

			public override bool Equals(object obj)
			{
				CollectionIdentity o = obj as CollectionIdentity;
				if(Object.ReferenceEquals(o, null))
				{
					return false;
				}
				// Compares by type equality, so two keys for List<int> with item type int are
				// equal, and a null item type equals only another null.
				return ((this.collectionType == o.collectionType) && (this.itemType == o.itemType));
			}

			public override String ToString()
			{
				StringBuilder sb = new StringBuilder(200);
				sb.Append("CollectionType = ");
				sb.Append(this.collectionType);
				// The item type appears only when it is set, for example "CollectionType =
				// System.Collections.ArrayList".
				if(this.itemType != null)
				{
					sb.Append(", ItemType = ");
					sb.Append(this.itemType);
				}
				return sb.ToString();
			}
		}
	}
}
