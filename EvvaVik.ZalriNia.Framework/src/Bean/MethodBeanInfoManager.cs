/*
 * Caches one MethodBeanInfo per pair of method and bean type, so the attribute scan in its
 * constructor runs once per pair. Both Get overloads check their arguments, wrap the pair in a Key
 * and ask ObjectCacheManager, which calls CreateMethodBeanInfo to build a missing entry. The bean
 * overload keys on the runtime type, so instances of a derived type get an entry of their own.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using System.Reflection;
    using EvvaVik.ZalriNia.Framework.ComponentModel;

    public static class MethodBeanInfoManager
    {
        private static readonly ObjectCacheManager<Key, MethodBeanInfo> CacheManager
            = new ObjectCacheManager<Key, MethodBeanInfo>(typeof(MethodBeanInfoManager).FullName,
                new Resolver<Key, MethodBeanInfo>(CreateMethodBeanInfo));

        public static MethodBeanInfo Get(MethodInfo methodInfo, object bean)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException("methodInfo");
            }
            if (bean == null)
            {
                throw new ArgumentNullException("bean");
            }

            return CacheManager.Get(new Key(methodInfo, bean.GetType()));
        }

        public static MethodBeanInfo Get(MethodInfo methodInfo, Type type)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException("methodInfo");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return CacheManager.Get(new Key(methodInfo, type));
        }

        private static MethodBeanInfo CreateMethodBeanInfo(Key key)
        {
            return new MethodBeanInfo(key.MethodInfo, key.Type);
        }

        /// <summary>
        /// Pair key with value equality: two keys built separately for the same method and type are
        /// equal and hash alike. Its fields are never null, because both Get overloads reject null
        /// before building one.
        /// </summary>
        private sealed class Key
        {
            private readonly MethodInfo methodInfo;
            private readonly Type type;

            internal Key(MethodInfo methodInfo, Type type)
            {
                this.methodInfo = methodInfo;
                this.type = type;
            }

            internal MethodInfo MethodInfo
            {
                get { return this.methodInfo; }
            }

            internal Type Type
            {
                get { return this.type; }
            }

            public override int GetHashCode()
            {
                // XOR of the two hashes; equal keys give equal hashes, as Equals requires.
                return (this.methodInfo.GetHashCode() ^ this.type.GetHashCode());
            }

            public override bool Equals(object obj)
            {
                Key key = (obj as Key);
                if (key == null)
                {
                    return false;
                }
                return (this.methodInfo.Equals(key.methodInfo) && this.type == key.type);
            }
        }
    }
}
