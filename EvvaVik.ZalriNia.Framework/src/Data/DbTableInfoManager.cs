namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using EvvaVik.ZalriNia.Framework.ComponentModel;

    /// <summary>
    /// One <see cref="DbTableInfo" /> is cached per type, so reflection runs once per bean type.
    /// </summary>
    public static class DbTableInfoManager {
        private static readonly ObjectCacheManager<Type, DbTableInfo> CacheManager =
            new ObjectCacheManager<Type, DbTableInfo>(typeof(DbTableInfoManager).FullName, CreateDbTableInfo);

        /// <summary>
        /// Returns the <see cref="DbTableInfo" /> of the specified type.
        /// </summary>
        /// <param name="type">
        /// The type of the data bean.
        /// </param>
        /// <returns>
        /// The <see cref="DbTableInfo" /> of <paramref name="type" />.
        /// </returns>
        public static DbTableInfo Get(Type type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            return CacheManager.Get(type);
        }

        private static DbTableInfo CreateDbTableInfo(Type key) {
            return new DbTableInfo(key);
        }
    }
}
