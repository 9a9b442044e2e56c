/*
 * Creates an instance of a type by finding the constructor whose parameter types match exactly and
 * invoking it. The type is given either as a Type or as a name that TypeFinder.GetType resolves.
 * Every overload ends in the Type-plus-BindingFlags overload, which normalizes the argument
 * arrays, checks that the type can be returned as T, and then binds the constructor. Overloads
 * without flags search only public instance constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
	/// <summary>
	/// 实例创建器。
	/// </summary>
	public static class InstanceCreator
	{
		#region Invoke

		/// <summary>
		/// 使用无参的构造函数创建指定类型的实例。
		/// </summary>
		/// <typeparam name="T">实例的类型。</typeparam>
		/// <param name="typeName">类型名称。</param>
		/// <returns>实例。</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(string typeName)
		{
			// Passing no argument arrays selects the parameterless constructor.
			return Invoke<T>(TypeFinder.GetType(typeName, true), null, null);
		}

		/// <summary>
		/// 使用指定参数及其类型匹配的构造函数创建指定类型的实例。
		/// </summary>
		/// <typeparam name="T">实例的类型。</typeparam>
		/// <param name="typeName">类型名称。</param>
		/// <param name="constructorArgumentTypes">构造函数参数类型。</param>
		/// <param name="constructorArguments">构造函数参数。</param>
		/// <returns>实例。</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(string typeName, Type[] constructorArgumentTypes, object[] constructorArguments)
		{
			return Invoke<T>(TypeFinder.GetType(typeName, true), constructorArgumentTypes, constructorArguments);
		}

		/// <summary>
		/// 使用指定参数及其类型匹配的构造函数创建指定类型的实例。
		/// </summary>
		/// <typeparam name="T">实例的类型。</typeparam>
		/// <param name="typeName">类型名称。</param>
		/// <param name="constructorBindingFlags">构造函数范围。</param>
		/// <param name="constructorArgumentTypes">构造函数参数类型。</param>
		/// <param name="constructorArguments">构造函数参数。</param>
		/// <returns>实例。</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static T Invoke<T>(string typeName, BindingFlags constructorBindingFlags, Type[] constructorArgumentTypes, object[] constructorArguments)
		{
			return Invoke<T>(TypeFinder.GetType(typeName, true), constructorBindingFlags, constructorArgumentTypes, constructorArguments);
		}

		/// <summary>
		/// 使用无参的构造函数创建指定类型的实例。
		/// </summary>
		/// <typeparam name="T">实例的类型。</typeparam>
		/// <param name="type">要创建实例的类型。</param>
		/// <returns>实例。</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(Type type)
		{
			return Invoke<T>(type, null, null);
		}

		/// <summary>
		/// 使用指定参数及其类型匹配的构造函数创建指定类型的实例。
		/// </summary>
		/// <typeparam name="T">实例的类型。</typeparam>
		/// <param name="type">要创建实例的类型。</param>
		/// <param name="constructorArgumentTypes">构造函数参数类型。</param>
		/// <param name="constructorArguments">构造函数参数。</param>
		/// <returns>实例。</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(Type type, Type[] constructorArgumentTypes, object[] constructorArguments)
		{
			// The default scope is public instance constructors. A private or protected
			// constructor is found only through the overloads that take BindingFlags.
			return Invoke<T>(type, BindingFlags.Public | BindingFlags.Instance, constructorArgumentTypes, constructorArguments);
		}

		/// <summary>
		/// 使用指定参数及其类型匹配的构造函数创建指定类型的实例。
		/// </summary>
		/// <typeparam name="T">实例的类型。</typeparam>
		/// <param name="type">要创建实例的类型。</param>
		/// <param name="constructorBindingFlags">构造函数范围。</param>
		/// <param name="constructorArgumentTypes">构造函数参数类型。</param>
		/// <param name="constructorArguments">构造函数参数。</param>
		/// <returns>实例。</returns>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		public static T Invoke<T>(Type type, BindingFlags constructorBindingFlags, Type[] constructorArgumentTypes, object[] constructorArguments)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			// Null arrays become empty, so a call with neither array selects the parameterless
			// constructor. Passing null for one array and a filled array for the other fails the
			// length check below.
			if(constructorArgumentTypes == null)
			{
				constructorArgumentTypes = new Type[] { };
			}
			if(constructorArguments == null)
			{
				constructorArguments = new object[] { };
			}
			// Types and values are paired by position, so their counts must agree. For example,
			// two types with one value throws.
			if(constructorArgumentTypes.Length != constructorArguments.Length)
			{
				throw new ArgumentException(Resources.Argument_InstanceCreator_ArgumentTypesAndValueDifferentSizes);
			}

			Type rType = typeof(T);
			// T must be the type itself, one of its base classes or an interface it implements, so
			// the cast at the end cannot fail. For example, T = IList with type = List<int>
			// passes, while T = string fails here.
			if(!rType.IsAssignableFrom(type))
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_InstanceCreator_CantAssignType, type.FullName, rType.FullName));
			}

			// Matching uses the exact sequence of parameter types with no binder. A value of a
			// derived type must therefore still be listed with the constructor's declared
			// parameter type.
			ConstructorInfo constructorInfo = type.GetConstructor(constructorBindingFlags, null, constructorArgumentTypes, null);
			if(constructorInfo == null)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_InstanceCreator_MissingConstructor, type.FullName));
			}

			// An exception thrown by the constructor itself comes back wrapped in
			// TargetInvocationException.
			return (T)constructorInfo.Invoke(constructorArguments);
		}

		#endregion
	}
}
