/*
 * Builds one CsvBeanInfo for each type on first request and caches it. Get(object) uses the
 * runtime type. Types without CsvBeanAttribute make the CsvBeanInfo constructor throw.
 */
namespace EvvaVik.ZalriNia.Framework.Csv {

	using System;
	using EvvaVik.ZalriNia.Framework.ComponentModel;


	public static class CsvBeanInfoManager 
	{
		static readonly ObjectCacheManager<Type, CsvBeanInfo> CacheManager
			= new ObjectCacheManager<Type, CsvBeanInfo>(typeof(CsvBeanInfoManager).FullName, CreateCsvBeanInfo);

		public static CsvBeanInfo Get(object bean) {
			if (bean == null)
				throw new ArgumentNullException("bean");
			return CacheManager.Get(bean.GetType());
		}

		public static CsvBeanInfo Get(Type type) {
			if (type == null)
				throw new ArgumentNullException("type");
			return CacheManager.Get(type);
		}

		// Private Members 
		static CsvBeanInfo CreateCsvBeanInfo(Type key) {
			return new CsvBeanInfo(key);
		}
	}
}
