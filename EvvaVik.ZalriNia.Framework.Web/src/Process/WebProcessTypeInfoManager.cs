using System;
using EvvaVik.ZalriNia.Framework.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.Process
{
    /// <summary>
    /// 包含泛型 WebProcessTypeInfo （信息）类型，以便通过泛型参数 T 实现共享。
    /// </summary>
    /// <typeparam name="T">类型的泛型参数。</typeparam>
    /// <remarks>
    /// <para>之所以不为每一个泛型实现都创建一个独立的 WebProcessTypeInfo，是因为：</para>
    /// <para>1. 与 IProcessTypeInfo 类型规定有关；</para>
    /// <para>2. 使代码更简洁。</para>
    /// </remarks>
    internal static class WebProcessTypeInfoManager<T>
    {
        #region 静态初始化与成员
        /// <summary>
        /// One cache per generic argument T, keyed by the processed type; every entry is built with
        /// typeof(T) as the second argument.
        /// </summary>
        private static readonly ObjectCacheManager<Type, WebProcessTypeInfo> CacheManager = new ObjectCacheManager<Type, WebProcessTypeInfo>(
            typeof(WebProcessTypeInfoManager<T>).FullName, key => new WebProcessTypeInfo(key, typeof(T)));

        /// <summary>
        /// Null is rejected here before it reaches the cache, so it never becomes a cache key.
        /// </summary>
        internal static WebProcessTypeInfo Get(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return CacheManager.Get(type);
        }
        #endregion
    }
}
