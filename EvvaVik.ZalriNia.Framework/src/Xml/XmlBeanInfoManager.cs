namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System;
   using System.Collections.Concurrent;
   using EvvaVik.ZalriNia.Framework.ComponentModel;
   
   /// <summary>
   /// <see cref="XmlBeanInfo"/> クラスを管理するクラスです。
   /// </summary>
   public static class XmlBeanInfoManager
   {
      /// <summary>
      /// キャッシュを管理するマネージャ。
      /// </summary>
      private static readonly ObjectCacheManager<Type, XmlBeanInfo> CacheManager =
         new ObjectCacheManager<Type, XmlBeanInfo>(typeof(XmlBeanInfoManager).FullName, CreateXmlBeanInfo);

      /// <summary>
      /// 指定したオブジェクトに関連付けられている <see cref="XmlBeanInfo"/> のインスタンスを返します。
      /// </summary>
      /// <param name="bean"><see cref="XmlBeanInfo"/> を取得するオブジェクト。</param>
      /// <returns>指定したオブジェクトに関連付けられている <see cref="XmlBeanInfo"/>。</returns>
      public static XmlBeanInfo Get(Object bean)
      {
         if (bean == null)
         {
            throw new ArgumentNullException("bean");
         }

         // The cache is keyed by the runtime type, so a derived object gets the info for its own
         // type, not for the declared type.
         return CacheManager.Get(bean.GetType());
      }

      /// <summary>
      /// 指定した型に関連付けられている <see cref="XmlBeanInfo"/> のインスタンスを返します。
      /// </summary>
      /// <param name="type"><see cref="XmlBeanInfo"/> を取得する型。</param>
      /// <returns>指定した型に関連付けられている <see cref="XmlBeanInfo"/>。</returns>
      public static XmlBeanInfo Get(Type type)
      {
         if (type == null)
         {
            throw new ArgumentNullException("type");
         }

         // The same cache serves both overloads, so an object and its type share one XmlBeanInfo.
         return CacheManager.Get(type);
      }

      /// <summary>
      /// 型から <see cref="XmlBeanInfo"/> のインスタンスを生成します。
      /// </summary>
      /// <param name="key">生成のキーとなる型。</param>
      /// <returns>生成された <see cref="XmlBeanInfo"/> のインスタンス。</returns>
      private static XmlBeanInfo CreateXmlBeanInfo(Type key)
      {
         // This is the factory handed to the cache manager, and it builds info for one type.
         return new XmlBeanInfo(key);
      }
   }
}
