using System;
using EvvaVik.ZalriNia.Framework.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Json
{
	/// <summary>
	/// 操作 <see cref="JsonBeanInfo"/> 的类。此类不能被继承。
	/// </summary>
	public static class JsonBeanInfoManager
	{
		/// <summary>
		/// One description per type is kept in a shared cache; the factory decides what is stored
		/// for types without the bean attribute.
		/// </summary>
		private static readonly ObjectCacheManager<Type, JsonBeanInfo> CacheManager = new ObjectCacheManager<Type, JsonBeanInfo>(typeof(JsonBeanInfoManager).FullName,
			type =>
			{
				// Types without JsonBeanAttribute yield null here, so callers must treat a null
				// description as "not a JSON bean" rather than an error.
				if (!Attribute.IsDefined(type, typeof(JsonBeanAttribute)))
				{
					// 不存在使用此特性声明的类。
					return null;
				}

				return new JsonBeanInfo(type);
			});

		#region Operations

		/// <summary>
		/// 检索指定对象的类型描述。
		/// </summary>
		/// <param name="bean">要检索的值。</param>
		/// <returns>检索的描述。</returns>
		/// <exception cref="ArgumentNullException"><paramref name="bean"/> 为 <c>null</c>。</exception>
		public static JsonBeanInfo Get(object bean)
		{
			if (bean == null)
			{
				throw new ArgumentNullException("bean");
			}

			// The lookup uses the runtime type, so a derived instance gets its own description,
			// not that of the declared variable type.
			return CacheManager.Get(bean.GetType());
		}

		/// <summary>
		/// 检索指定类型的描述。
		/// </summary>
		/// <param name="type">要检索的类型。</param>
		/// <returns>检索的说明，如果没有使用 <see cref="JsonBeanAttribute"/> 声明 <paramref name="type"/>，则为 <c>null</c>。</returns>
		/// <exception cref="ArgumentNullException"><paramref name="type"/> 为 <c>null</c>。</exception>
		public static JsonBeanInfo Get(Type type)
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
