using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Threading;
using EvvaVik.ZalriNia.Framework.Properties;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.ComponentModel;
namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Provides Type finding.
    /// </summary>
    /// <remarks>
    /// <para>This class also providers some utility methods.</para>
    /// </remarks>
    public static class TypeFinder
    {
        /// <summary>
        /// Gets the <see cref="Type"/> with the specified name.
        /// </summary>
        /// <param name="typeName">The type's full name, the namespace-qualified name of the type.</param>        
        /// <returns>The type.</returns> 
        public static Type GetType(string typeName)
        {
            // This overload never throws on a missing type and returns null instead.
            return GetType(typeName, false);
        }

        /// <summary>
        /// Gets the <see cref="Type"/> with the specified name.
        /// </summary>
        /// <param name="typeName">The type's full name, the namespace-qualified name of the type.</param>
        /// <param name="throwOnError"><c>true</c> to throw an exception if the type cannot be found; <c>false</c> to return <see langword="null"/>.</param>
        /// <returns>The type.</returns> 
        public static Type GetType(string typeName, bool throwOnError)
        {
            TypeLoadException error;
            try
            {
                // Type.GetType looks in the calling assembly and mscorlib unless the name is
                // assembly-qualified, so the framework assembly is tried next.
                return Type.GetType(typeName, throwOnError);
            }
            catch (TypeLoadException ex)
            {
                error = ex;
            }

            // The framework assembly is searched before any load error is rethrown, so a type in
            // it is found even when throwOnError is true.
            Type framework = typeof(TypeFinder).Assembly.GetType(typeName, false);
            if (framework == null && error != null)
                throw error;

            return framework;
        }

        /// <summary>
        /// Gets the <see cref="Type"/> with the specified name.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="typeName">The type's full name, the namespace-qualified name of the type.</param>
        /// <returns>The type.</returns>        
        public static Type GetType(Assembly assembly, string typeName)
        {
            return GetType(assembly, typeName, false);
        }
        
        /// <summary>
        /// Gets the <see cref="Type"/> with the specified name.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="typeName">The type's full name, the namespace-qualified name of the type.</param>
        /// <param name="throwOnError"><c>true</c> to throw an exception if the type cannot be found; <c>false</c> to return <see langword="null"/>.</param>
        /// <returns>The type.</returns>        
        public static Type GetType(Assembly assembly, string typeName, bool throwOnError)
        {
            return GetType(assembly, typeName, throwOnError, false);
        }

        /// <summary>
        /// Gets the <see cref="Type"/> with the specified name.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="typeName">The type's full name, the namespace-qualified name of the type.</param>
        /// <param name="throwOnError"><c>true</c> to throw an exception if the type cannot be found; <c>false</c> to return <see langword="null"/>.</param>
        /// <param name="ignoreCase"><c>true</c> to ignore case; <c>false</c> to regard case.</param> 
        /// <returns>The type.</returns>        
        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison",
            Justification = "OK.")]
        public static Type GetType(Assembly assembly, string typeName, bool throwOnError, bool ignoreCase)
        {
            // Each assembly maps to two maps: index 0 compares names ignoring case, index 1
            // compares them with case.
            IDictionary<string, Type>[] typeMaps = null;

            #region 查找类型映射表

            // The cache is first checked under a reader lock and only the build step takes the
            // writer lock.
            using (SyncRoot.AcquireReaderLock())
            {
                WeakReference typeMapReference;
                // The maps are held weakly, so after a garbage collection the entry may return
                // null and the maps are rebuilt.
                if (TypeCollection.TryGetValue(assembly, out typeMapReference))
                    typeMaps = typeMapReference.Target as IDictionary<string, Type>[];

                if (typeMaps != null)
                    return GetType(assembly, typeMaps, typeName, throwOnError, ignoreCase);
            }

            #endregion

            #region 创建类型映射表

            // The maps are built outside any lock, so two threads may build them together; the
            // last one written wins and both results match.
            Type[] types = assembly.GetTypes();
            IDictionary<string, Type> ignoreCaseMap = new Dictionary<string, Type>(types.Length,
                StringComparer.OrdinalIgnoreCase);
            IDictionary<string, Type> normalCaseMap = new Dictionary<string, Type>(types.Length,
                StringComparer.InvariantCulture);
            // Types whose FullName is null are skipped; when two names differ only by case, the
            // later one wins in the case-insensitive map.
            foreach (Type type in types)
                if (type.FullName != null)
                {
                    ignoreCaseMap[type.FullName] = type;
                    normalCaseMap[type.FullName] = type;
                }

            typeMaps = new[] { ignoreCaseMap, normalCaseMap };
            using (SyncRoot.AcquireWriterLock())
                TypeCollection[assembly] = new WeakReference(typeMaps);

            #endregion

            return GetType(assembly, typeMaps, typeName, throwOnError, ignoreCase);
        }
        /// <summary>
        /// Finds the interfaces of the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="interfaceType">The interface type that finds.</param>
        /// <returns>The types that finds.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> or <paramref name="interfaceType"/> is <see langword="null"/>.</exception>
        public static Type[] FindInterface(Type type, Type interfaceType)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (interfaceType == null)
                throw new ArgumentNullException("interfaceType");

            List<Type> interfaceTypeList = new List<Type>();
            // An interface type is counted as a match for itself, since GetInterfaces does not
            // return the type being inspected.
            if (type.IsInterface)
                interfaceTypeList.Add(type);

            interfaceTypeList.AddRange(type.GetInterfaces());

            List<Type> findTypeList = new List<Type>(1);
            foreach (Type findType in interfaceTypeList)
            {
                // A generic definition such as ICollection<> matches every constructed form, for
                // example ICollection<int> and ICollection<string>; any other interface type must
                // match exactly.
                if (interfaceType.IsGenericTypeDefinition)
                {
                    if (!findType.IsGenericType || findType.GetGenericTypeDefinition() != interfaceType)
                        continue;
                }
                else if (findType != interfaceType)
                    continue;
                findTypeList.Add(findType);
            }

            return findTypeList.ToArray();
        }

        /// <summary>
        /// Finds the inherit type with the specified name.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="typeName">The name that finds.</param>
        /// <returns>The base type that finds.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> and <paramref name="typeName"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="typeName"/> is empty string.</exception>
        public static Type FindInheritType(Type type, string typeName)
        {
            return FindInheritType(type, null, typeName);
        }

        /// <summary>
        /// Finds the inherit type with the specified name.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="findTopType">The top inherit type.</param>
        /// <param name="typeName">The name that finds.</param>
        /// <returns>The base type that finds.</returns>
        /// <remarks>
        /// <note>This method cannot find interface.</note>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> and <paramref name="typeName"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="typeName"/> is empty string.</exception>
        public static Type FindInheritType(Type type, Type findTopType, string typeName)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (typeName == null)
                throw new ArgumentNullException("typeName");

            if (typeName.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyTypeName, "typeName");

            // The walk starts at the type itself and moves up through base types; interfaces are
            // never visited.
            for (Type findType = type; findType != null; findType = findType.BaseType)
            {
                if (findType.FullName == typeName)
                    return findType;

                // The top type is compared after its own name check, so the top type can still be
                // returned; a null top type walks all the way to object.
                if (findTopType == findType)
                    break;
            }

            return null;
        }

        /// <summary>
        /// Finds the inherit type that defined a specified attribute type.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="attributeType">The attribute that finds.</param>
        /// <returns>The base type that finds.</returns>
        public static Type FindInheritType(Type type, Type attributeType)
        {
            return FindInheritType(type, null, attributeType);
        }

        /// <summary>
        /// Finds the inherit type that defined a specified attribute type.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="findTopType">The top type that finds.</param>
        /// <param name="attributeType">The attribute that finds.</param>
        /// <returns>The base type that finds.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> or <paramref name="attributeType"/> is <see langword="null"/>.</exception>   
        /// <remarks>
        /// <note>This method cannot find interface.</note>
        /// </remarks>
        public static Type FindInheritType(Type type, Type findTopType, Type attributeType)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (attributeType == null)
                throw new ArgumentNullException("attributeType");

            for (Type findType = type; findType != null; findType = findType.BaseType)
            {
                // The inherit flag is false, so only an attribute declared directly on each type
                // counts.
                if (Attribute.IsDefined(findType, attributeType, false))
                    return findType;

                if (findTopType == findType)
                    break;
            }

            return null;
        }

        /// <summary>
        /// Gets the generic type member of the specified type.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <returns>Type of generic type member.</returns>
        /// <remarks>
        /// <note>This method determination is only the base type definition of a collection, and do not inspect its sub-type.</note>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The type of collection can not find，or its definition to be.</exception>       
        /// <seealso cref="FindGenericCollectionMemberType"/>
        public static Type GetGenericCollectionMemberType(Type type)
        {
            return GetGenericCollectionMemberType(type, true);
        }

        /// <summary>
        /// Gets the generic type member of the specified type.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="throwOnError"><c>true</c> to throw an exception if the type cannot be found; <c>false</c> to return <see langword="null"/>.</param>
        /// <returns>Type of generic type member.</returns>        
        /// <remarks>
        /// <note>This method quote <see cref="IEnumerable{T}"/> class, T is the Element type of the collection.</note>
        /// <list type="table">
        ///     <listheader>
        ///         <term>Collection defined</term>
        ///         <description>Result</description>
        ///     </listheader>
        ///     <item>
        ///         <term><c>public class IntCollection: ICollection&lt;int&gt;</c></term>
        ///         <description><b>System.Int32</b></description>
        ///     </item>
        ///     <item>
        ///         <term><c>public class DictionaryKeys&lt;TKey, TValue&gt; : ICollection&lt;TKey&gt;</c></term>
        ///         <description><b>TKey</b></description>
        ///     </item>
        ///     <item>
        ///         <term><c>public class KeyValuePairCollection&lt;TKey, TValue&gt; : ICollection&lt;KeyValuePair&lt;TKey, TValue&gt;&gt;</c></term>
        ///         <description><b>KeyValuePair&lt;TKey, TValue&gt;</b></description>
        ///     </item>
        ///     <item>
        ///         <term><c>public class MultiTypeCollection&lt;T1, T2&gt; : ICollection&lt;T1&gt;, ICollection&lt;T2&gt;</c></term>
        ///         <description><b>throw <see cref="ArgumentException"/></b></description>
        ///     </item>
        /// </list>
        /// <inheritdoc cref="GetGenericCollectionMemberType(Type)"/>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        public static Type GetGenericCollectionMemberType(Type type, bool throwOnError)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Only generic types or types implementing non-generic ICollection are inspected; any
            // other type gives null or throws.
            if (type.IsGenericType || typeof(ICollection).IsAssignableFrom(type))
            {
                Type[] memberTypes = FindInterface(type, typeof(ICollection<>));
                // More than one ICollection<T> is treated as ambiguous, so a type implementing
                // ICollection<int> and ICollection<string> counts as not found.
                if (memberTypes.Length == 1)
                    return memberTypes[0].GetGenericArguments()[0];
            }

            if (throwOnError)
                throw new ArgumentException(Resources.Argument_TypeFinder_CannotFindSingleGenericCollection, "type");

            return null;
        }

        /// <summary>
        /// Finds the generic type member of the specified type.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <returns>Type of generic type member.</returns>
        /// <remarks>
        /// <note>This method determination is and its depth up to all the base type definition of a collection, and do not inspect its sub-type.</note>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The type of collection can not find，or its definition to be.</exception>        
        /// <seealso cref="GetGenericCollectionMemberType"/>
        public static Type FindGenericCollectionMemberType(Type type)
        {
            return FindGenericCollectionMemberType(type, true);
        }

        /// <summary>
        /// Finds the generic type member of the specified type.
        /// </summary>
        /// <param name="type">The type to find.</param>
        /// <param name="throwOnError"><c>true</c> to throw an exception if the type cannot be found; <c>false</c> to return <see langword="null"/>.</param>
        /// <returns>Type of generic type member.</returns>        
        /// <remarks> <inheritdoc cref="GetGenericCollectionMemberType(Type,bool)"/> </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        public static Type FindGenericCollectionMemberType(Type type, bool throwOnError)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            Type memberType = GetGenericCollectionMemberType(type, false);
            if (memberType != null)
                return memberType;

            // The interfaces are checked one by one only when the type itself was skipped by the
            // generic or ICollection test, and the first interface with a single element type
            // wins.
            if (!type.IsGenericType && !typeof(ICollection).IsAssignableFrom(type))
            {
                foreach (Type interfaceType in type.GetInterfaces())
                {
                    memberType = GetGenericCollectionMemberType(interfaceType, false);
                    if (memberType != null)
                        return memberType;
                }
            }

            // The search then recurses up the base types and stops before object.
            Type baseType = type.BaseType;
            if (baseType != null && baseType != typeof(object))
                return FindGenericCollectionMemberType(baseType, throwOnError);

            if (throwOnError)
                throw new ArgumentException(Resources.Argument_TypeFinder_CannotFindSingleGenericCollection, "type");

            return null;
        }

        #region ==================== Private ====================

        private static Type GetType(Assembly assembly, IDictionary<string, Type>[] typeMaps, string typeName, bool throwOnError, bool ignoreCase)
        {
            Type type;
            // Index 0 is the case-insensitive map and index 1 the case-sensitive one, matching the
            // order in which the maps are built.
            if (typeMaps[ignoreCase ? 0 : 1].TryGetValue(typeName, out type))
                return type;

            if (throwOnError)
                throw new TypeLoadException(Utility.Format(Resources.TypeLoad_TypeNotFound, assembly.FullName, typeName));

            return null;
        }

        #endregion

        private static readonly IReaderWriterLock SyncRoot = ThreadingUtility.CreateReaderWriterLock(typeof(TypeFinder).FullName, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite, false);
        /// <summary>
        /// Keys hold the assemblies themselves strongly; only the maps can be reclaimed.
        /// </summary>
        private static readonly IDictionary<Assembly, WeakReference> TypeCollection = new Dictionary<Assembly, WeakReference>();
    }
}
