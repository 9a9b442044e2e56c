/*
 * Calls a public method by name through reflection and casts its result to T. Overloads taking an
 * instance use its runtime type; those taking a Type call a static method with a null target. All
 * of them end in the private Invoke, which either throws MissingMethodException or returns
 * default(T) when no method matches.
 */
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
	public static class MethodInvoker
	{
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(object instance, string name, bool throwOnError)
		{
			return Invoke<T>(instance, name, null, null, throwOnError);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(object instance, string name, Type[] argumentTypes, object[] arguments, bool throwOnError)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			return Invoke<T>(instance.GetType(), instance, name, argumentTypes, arguments, throwOnError);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(Type type, string name, bool throwOnError)
		{
			return Invoke<T>(type, name, null, null, throwOnError);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
		public static T Invoke<T>(Type type, string name, Type[] argumentTypes, object[] arguments, bool throwOnError)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return Invoke<T>(type, null, name, argumentTypes, arguments, throwOnError);
		}

		static T Invoke<T>(Type type, object instance, string name, Type[] argumentTypes, object[] arguments, bool throwOnError)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (name.Length == 0)
				throw new ArgumentException(Resources.Argument_EmptyName, "name");

			// No argument types means the parameterless overload is looked up.
			if (argumentTypes == null)
				argumentTypes = Type.EmptyTypes;

			// Type.GetMethod with a type array looks for a public method matching these parameter
			// types.
			MethodInfo method = type.GetMethod(name, argumentTypes);

			if (method == null)
			{
				if (throwOnError)
					throw new MissingMethodException(type.Name, name);

				return default(T);
			}

			// Arguments are passed only when parameter types were given. Exceptions thrown by the
			// target arrive wrapped in TargetInvocationException, and the cast throws if the
			// result is not a T.
			return (T) method.Invoke(instance, argumentTypes.Length > 0 ? arguments : null);
		}
	}
}
