/*
 * Lazily builds and caches one PairedBeanInfo per type through ObjectCacheManager, with
 * CreatePairedBeanInfo as the builder for a missing entry. The bean overload keys on the runtime
 * type, and both overloads reject null before any lookup.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using EvvaVik.ZalriNia.Framework.ComponentModel;

    public static class PairedBeanInfoManager
    {
        private static readonly ObjectCacheManager<Type, PairedBeanInfo> CacheManager
            = new ObjectCacheManager<Type, PairedBeanInfo>(typeof(PairedBeanInfoManager).FullName,
                new Resolver<Type, PairedBeanInfo>(CreatePairedBeanInfo));

        public static PairedBeanInfo Get(object bean)
        {
            if (bean == null)
            {
                throw new ArgumentNullException("bean");
            }

            return CacheManager.Get(bean.GetType());
        }

        public static PairedBeanInfo Get(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return CacheManager.Get(type);
        }

        private static PairedBeanInfo CreatePairedBeanInfo(Type key)
        {
            return new PairedBeanInfo(key);
        }
    }
}
