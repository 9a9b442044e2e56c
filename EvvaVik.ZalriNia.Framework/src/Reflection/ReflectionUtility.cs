using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Provides some utility methods belongs to reflection.
    /// </summary>
    public static class ReflectionUtility
    {
        #region IsAnonymousType

        /// <summary>
        /// Returns a value indicating whether the specified CLR object is an instance of an
        /// anonymous type.
        /// </summary>
        /// 
        /// <param name="obj">The target CLR object.</param>
        /// 
        /// <returns>
        /// True if specified CLR object is an instance of an anonymous type; false otherwise.
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Specified CLR object is a null reference.
        /// </exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static bool IsAnonymousType(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return ReflectionUtility.IsAnonymousType(obj.GetType());
        }

        /// <summary>
        /// Returns a value indicating whether the specified CLR type is an anonymous type.
        /// </summary>
        /// 
        /// <param name="type">The target CLR type.</param>
        /// 
        /// <returns>
        /// True if specified CLR type is an anonymous type; false otherwise.
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Specified CLR type is a null reference.
        /// </exception>
        public static bool IsAnonymousType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Anonymous types are non-public, sealed and generic, so all three flags must hold
            // before the name is checked at all.
            if (!type.IsPublic && type.IsSealed && type.IsGenericType && type.Name.Contains("AnonymousType"))
            {
                // C# anonymous type names start with "<>" and Visual Basic ones with "VB$"; a user
                // type merely containing "AnonymousType" in its name fails here.
                if (type.Name.StartsWith("<>", StringComparison.Ordinal) || type.Name.StartsWith("VB$", StringComparison.Ordinal))
                {
                    // The attribute check is the final guard, because a name alone could be
                    // reproduced by hand-written IL or another language.
                    return Attribute.IsDefined(type, typeof(CompilerGeneratedAttribute), false);
                }
            }

            return false;
        }

        #endregion

        #region ConvertToDictionary

        /// <summary>
        /// Convert specified CLR object to <see cref="Dictionary{TKey, TValue}"/> object,
        /// its keys are properties' and fields' names of specified CLR object.
        /// </summary>
        /// 
        /// <param name="obj">The target CLR object.</param>
        /// 
        /// <returns>
        /// The <see cref="Dictionary{TKey, TValue}"/> object which created by convert specified
        /// CLR object.
        /// </returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static Dictionary<string, object> ConvertToDictionary(object obj)
        {
            if (obj == null)
            {
                // Null input gives a null result rather than an empty dictionary, so callers must
                // check for null.
                return null;
            }

            var result = new Dictionary<string, object>();

            // Only public instance members are read; static and non-public members never appear in
            // the result.
            foreach (MemberInfo memberInfo in obj.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = (FieldInfo)memberInfo;
                    // Indexer assignment rather than Add, so a duplicate name overwrites the
                    // earlier value instead of throwing.
                    result[fieldInfo.Name] = fieldInfo.GetValue(obj);
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    var propertyInfo = (PropertyInfo)memberInfo;

                    // Indexers are skipped because they need arguments; write-only properties are
                    // skipped because they have no getter.
                    if (propertyInfo.CanRead && propertyInfo.GetIndexParameters().Length == 0)
                    {
                        // Any exception thrown by a getter propagates out of the whole conversion.
                        result[propertyInfo.Name] = propertyInfo.GetValue(obj, null);
                    }
                }
            }

            return result;
        }

        #endregion

        #region CanCast (public)

        /// <summary>
        /// Returns a value indicating whether a value of the source type can be cast to the
        /// destination type, either by assignment or by a conversion operator.
        /// </summary>
        /// 
        /// <param name="sourceType">The source type.</param>
        /// <param name="destinationType">The destination type.</param>
        /// 
        /// <returns>True if the cast is possible; false otherwise.</returns>
        public static bool CanCast(Type sourceType, Type destinationType)
        {
            // Assignability is checked first; then operators declared on the destination type,
            // then those declared on the source type, matching where C# looks for user-defined
            // conversions.
            return destinationType.IsAssignableFrom(sourceType)
                || ReflectionUtility.CanCast(sourceType, destinationType, destinationType)
                || ReflectionUtility.CanCast(sourceType, destinationType, sourceType);
        }

        #endregion

        #region SafeCast (public)

        /// <summary>
        /// Casts the specified object to <typeparamref name="T"/>, by assignment or by a
        /// conversion operator.
        /// </summary>
        /// 
        /// <typeparam name="T">The destination type.</typeparam>
        /// 
        /// <param name="obj">The object to cast.</param>
        /// 
        /// <returns>
        /// The cast value; the default value of <typeparamref name="T"/> if the object is null
        /// or cannot be cast.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static T SafeCast<T>(object obj)
        {
            // ReferenceEquals avoids any overloaded == on the static type object, which would not
            // apply here anyway but keeps the check purely by reference.
            if (object.ReferenceEquals(obj, null))
            {
                return default(T);
            }

            Type sourceType = obj.GetType();

            if (typeof(T).IsAssignableFrom(sourceType))
            {
                // Covers identity, inheritance and interface casts, and boxing to object, with no
                // operator lookup.
                return (T)obj;
            }

            T result;

            // The destination type's operators are searched first; the source type is searched
            // only if none matched there.
            if (!ReflectionUtility.SafeCast<T>(sourceType, typeof(T), obj, out result))
            {
                ReflectionUtility.SafeCast<T>(sourceType, sourceType, obj, out result);
            }

            // If neither search finds an operator, result is default(T), so a failed cast cannot
            // be told apart from a cast that yields the default value.
            return result;
        }

        #endregion


        /// <summary>
        /// Detect whether or not a type is an implementation of <see cref="IDictionary{TKey, TValue}"/>
        /// or <see cref="IDictionary"/>.
        /// </summary>
        /// 
        /// <param name="type">Target type.</param>
        /// <param name="keyType">
        /// The key type of implemented dictionary, or null if it is not a dictionary type.
        /// </param>
        /// <param name="valueType">
        /// The value type of implemented dictionary, or null if it is not a dictionary type.
        /// </param>
        /// 
        /// <returns>
        /// True if target type is an implementation of IDictionary or IDictionary, <paramref name="keyType"/>
        /// and <paramref name="valueType"/> if set; false otherwise.
        /// </returns>
        public static bool DetectDictionaryMemberType(Type type, out Type keyType, out Type valueType)
        {
            if (type == null)
            {
                keyType = null;
                valueType = null;
                return false;
            }

            // Find IDictionary<TKey, TValue> interface.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                // An open definition such as Dictionary<,> cannot be passed to MakeGenericType as
                // arguments, so only constructed types are tried.
                if (t.IsGenericType && !t.IsGenericTypeDefinition)
                {
                    Type[] genericArguments = t.GetGenericArguments();

                    if (genericArguments.Length == 2)
                    {
                        Type genericDictionaryInterfaceType = typeof(IDictionary<,>).MakeGenericType(genericArguments);

                        // A two-argument generic that is not a dictionary, such as KeyValuePair<K,
                        // V>, fails this test and the walk continues to its base type.
                        if (genericDictionaryInterfaceType.IsAssignableFrom(t))
                        {
                            keyType = genericArguments[0];
                            valueType = genericArguments[1];
                            return true;
                        }
                    }
                }
            }

            // Non-generic dictionaries, or generic ones whose arguments do not line up with the
            // interface, fall back to object keys and values.
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                keyType = typeof(object);
                valueType = typeof(object);
                return true;
            }

            keyType = null;
            valueType = null;
            return false;
        }

        /// <summary>
        /// Creates a <see cref="Func{T1, T2, TResult}"/> object to get value from a dictionary.
        /// It supports generic <see cref="IDictionary{TKey, TValue}"/> and <see cref="IDictionary"/>.
        /// </summary>
        /// 
        /// <param name="type">Type of object that contains dictionary.</param>
        /// 
        /// <returns>
        /// The created <see cref="Func{T1, T2, TResult}"/> object; null if type of object does not
        /// contain dictionary.
        /// </returns>
        internal static Func<object, object, object> CreateGetFromDictionaryDelegate(Type type)
        {
            return ReflectionUtility.CreateDictionaryMemberAccessor<Func<object, object, object>>(
                type,
                delegate (Type genericDictionaryInterfaceType, Type keyType, Type valueType)
                {
                    // TryGetValue has an out parameter, so the second type must be the by-ref form
                    // of the value type or the lookup finds nothing.
                    MethodInfo tryGetValue = genericDictionaryInterfaceType.GetMethod("TryGetValue", new Type[] { keyType, valueType.MakeByRefType() });

                    return (obj, key) =>
                    {
                        object[] parameters;

                        // A fresh array is needed on each call because Invoke writes the out value
                        // back into slot 1.
                        parameters = new object[] { key, null };

                        if (!(bool)tryGetValue.Invoke(obj, parameters))
                        {
                            // A missing key gives null, the same as a key whose stored value is
                            // null.
                            return null;
                        }

                        return parameters[1];
                    };
                },
                delegate ()
                {
                    return (obj, key) =>
                    {
                        var dictionary = (IDictionary)obj;
                        // The non-generic IDictionary indexer returns null for a missing key
                        // instead of throwing.
                        return dictionary[key];
                    };
                });
        }

        /// <summary>
        /// Creates a <see cref="Action{T1, T2, T3}"/> object to set value to a dictionary.
        /// It supports generic <see cref="IDictionary{TKey, TValue}"/> and <see cref="IDictionary"/>.
        /// </summary>
        /// 
        /// <param name="type">Type of object that contains dictionary.</param>
        /// 
        /// <returns>
        /// The created <see cref="Action{T1, T2, T3}"/> object; null if type of object does not
        /// contain dictionary.
        /// </returns>
        internal static Action<object, object, object> CreateSetToDictionaryDelegate(Type type)
        {
            return ReflectionUtility.CreateDictionaryMemberAccessor<Action<object, object, object>>(
                type,
                delegate (Type genericDictionaryInterfaceType, Type keyType, Type valueType)
                {
                    // The indexer is looked up on the interface type, so an explicit interface
                    // implementation on the dictionary class is still reached.
                    PropertyInfo dictionaryIndexerProperty = genericDictionaryInterfaceType.GetProperty("Item", new Type[] { keyType });
                    MethodInfo dictionarySetter = dictionaryIndexerProperty.GetSetMethod();

                    return (obj, key, value) =>
                    {
                        // Invoke wraps exceptions from the setter in TargetInvocationException.
                        dictionarySetter.Invoke(obj, new object[] { key, value });
                    };
                },
                delegate ()
                {
                    return (obj, key, value) =>
                    {
                        var dictionary = (IDictionary)obj;
                        dictionary[key] = value;
                    };
                });
        }

        #region CanCast

        /// <summary>
        /// Looks for a public static op_Implicit or op_Explicit declared on searchType that returns
        /// exactly destinationType and takes one parameter assignable from sourceType.
        /// </summary>
        private static bool CanCast(Type sourceType, Type destinationType, Type searchType)
        {
            foreach (MethodInfo methodInfo in searchType.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (methodInfo.Name == "op_Explicit" || methodInfo.Name == "op_Implicit")
                {
                    // The return type must match exactly; an operator returning a subtype of the
                    // destination is not accepted.
                    if (methodInfo.ReturnType == destinationType)
                    {
                        ParameterInfo[] parameters = methodInfo.GetParameters();

                        // only one argument.
                        if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(sourceType))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        #region SafeCast

        /// <summary>
        /// Same search as CanCast, but calls the first matching operator found and returns its
        /// result.
        /// </summary>
        private static bool SafeCast<T>(Type sourceType, Type searchType, object obj, out T result)
        {
            foreach (MethodInfo methodInfo in searchType.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (methodInfo.Name == "op_Explicit" || methodInfo.Name == "op_Implicit")
                {
                    if (methodInfo.ReturnType == typeof(T))
                    {
                        ParameterInfo[] parameters = methodInfo.GetParameters();

                        // only one argument.
                        if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(sourceType))
                        {
                            // The order of GetMethods decides which operator wins when several
                            // match.
                            result = (T)methodInfo.Invoke(null, new object[] { obj });
                            return true;
                        }
                    }
                }
            }

            result = default(T);
            return false;
        }

        #endregion

        #region CreateDictionaryMemberAccessor

        /// <summary>
        /// Create dictionary property accessor for generic <see cref="IDictionary{TKey, TValue}"/>
        /// and <see cref="IDictionary"/>.
        /// </summary>
        /// 
        /// <typeparam name="T">Type of accessor.</typeparam>
        /// 
        /// <param name="type">Type of object that contains dictionary.</param>
        /// 
        /// <returns>The created accessor; null if type of object does not contain dictionary.</returns>
        private static T CreateDictionaryMemberAccessor<T>(Type type, Func<Type, Type, Type, T> createFromPropertyInfo
            , Func<T> createFromDictionary) where T : class
        {
            if (type == null)
            {
                return null;
            }

            // Find IDictionary<TKey, TValue> interface.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.IsGenericType && !t.IsGenericTypeDefinition)
                {
                    Type[] genericArguments = t.GetGenericArguments();

                    if (genericArguments.Length == 2)
                    {
                        Type genericDictionaryInterfaceType = typeof(IDictionary<,>).MakeGenericType(genericArguments);

                        if (genericDictionaryInterfaceType.IsAssignableFrom(t))
                        {
                            // Generic accessor builders receive the closed IDictionary<TKey,
                            // TValue> interface and its key and value types.
                            return createFromPropertyInfo(genericDictionaryInterfaceType
                                , genericArguments[0]
                                , genericArguments[1]);
                        }
                    }
                }
            }

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                return createFromDictionary();
            }

            // Null means the type is neither a generic nor a non-generic dictionary, and callers
            // must treat it as unsupported.
            return null;
        }

        #endregion

        #region CreateDelegate

        /// <summary>
        /// Creates a delegate of the specified type from the specified method information.
        /// </summary>
        /// 
        /// <param name="delegateType">Type of delegate.</param>
        /// <param name="name">
        /// The fully qualified name of the method, it is similar to this: System.String.IsNullOrEmpty,
        /// mscorlib
        /// </param>
        /// <param name="bindingFlags">The mask of flags that specify how the search is conducted.</param>
        /// 
        /// <returns>
        /// The delegate of the specified type for the specified method information; null if method
        /// information not found.
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// The argument <paramref name="delegateType"/> is null.-or-The argument <paramref name="name"/>
        /// is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The argument <paramref name="delegateType"/> is not a delegate.-or-Specified method
        /// is invalid.
        /// </exception>
        public static Delegate CreateDelegate(Type delegateType, string name, BindingFlags bindingFlags)
        {
            if (delegateType == null)
            {
                throw new ArgumentNullException("delegateType");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // IsSubclassOf rejects Delegate itself and excludes MulticastDelegate only if passed
            // directly; concrete delegate types pass.
            if (!delegateType.IsSubclassOf(typeof(Delegate)))
            {
                throw new ArgumentException(Resources.Argument_MustBeDelegate, "delegateType");
            }

            // The Invoke method's parameter types define the signature the target method must
            // have.
            MethodInfo invokeMethodInfo = delegateType.GetMethod("Invoke");

            if (invokeMethodInfo == null)
            {
                throw new ArgumentException(Resources.Argument_DelegateNotFoundException, "delegateType");
            }

            // Splits at the first comma only, so an assembly name containing commas (version,
            // culture, key token) stays whole; e.g. "System.String.IsNullOrEmpty, mscorlib" gives
            // "System.String.IsNullOrEmpty" and " mscorlib".
            string[] splitted = name.Split(new char[] { ',' }, 2);

            if (splitted.Length != 2)
            {
                throw new ArgumentException(Resources.Argument_ReflectionUtility_InvalidMethodName, "name");
            }

            string assemblyName = splitted[1];
            string typeAndMethodName = splitted[0];

            int lastIndexOfDot = typeAndMethodName.LastIndexOf('.');

            // There must be a dot that is not the last character, so both a type name and a method
            // name are present.
            if (lastIndexOfDot == -1 || typeAndMethodName.Length == lastIndexOfDot + 1)
            {
                throw new ArgumentException(Resources.Argument_ReflectionUtility_InvalidMethodName, "name");
            }

            // The last dot separates the method name, e.g. "System.String" and "IsNullOrEmpty".
            string typeName = typeAndMethodName.Substring(0, lastIndexOfDot);
            string methodName = typeAndMethodName.Substring(lastIndexOfDot + 1);

            // Case-insensitive lookup that returns null instead of throwing when the type is not
            // found.
            Type type = Type.GetType(typeName + ", " + assemblyName, false, true);
            
            if (type == null)
            {
                return null;
            }

            ParameterInfo[] parameters = invokeMethodInfo.GetParameters();
            Type[] parameterTypes = new Type[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                parameterTypes[i] = parameters[i].ParameterType;
            }

            // Only parameter types are matched, not the return type; a mismatch in return type
            // surfaces as an exception from CreateDelegate.
            MethodInfo methodInfo = type.GetMethod(methodName, bindingFlags, null, parameterTypes, null);

            if (methodInfo == null)
            {
                return null;
            }
                        
            return Delegate.CreateDelegate(delegateType, methodInfo);
        }

        #endregion
    }
}
