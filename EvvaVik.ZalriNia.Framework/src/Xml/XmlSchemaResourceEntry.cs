namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;
   using System.IO;
   using System.Reflection;
   using System.Xml;
   using EvvaVik.ZalriNia.Framework.Properties;

   /// <summary>
   /// リソースファイルから XSD エントリを読みこむクラスです。
   /// </summary>
   public class XmlSchemaResourceEntry : IXmlSchemaEntry
   {
      /// <summary>
      /// XML 標準名前空間を使用した XSD エントリ。
      /// </summary>
      private static readonly XmlSchemaResourceEntry XmlEntry =
          new XmlSchemaResourceEntry(
              "http://www.w3.org/XML/1998/namespace",
              "http://www.w3.org/2001/xml.xsd",
              typeof(XmlSchemaResourceEntry).Assembly,
              "EvvaVik.ZalriNia.Framework.Resources.Xml.xml.xsd");

      /// <summary>
      /// エントリの名前空間。
      /// </summary>
      private readonly String namespaceURI;

      /// <summary>
      /// データファイルの URI。
      /// </summary>
      private readonly Uri dataURI;

      /// <summary>
      /// リソースを含んだ Assembly。
      /// </summary>
      private readonly Assembly assembly;

      /// <summary>
      /// リソースファイルの名前。
      /// </summary>
      private readonly String resourceName;


      /// <summary>
      /// <see cref="XmlSchemaResourceEntry"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="namespaceURI">名前空間の <see cref="System.Uri"/> 文字列。</param>
      /// <param name="dataURI">エントリのデータファイルの URI。</param>
      /// <param name="assembly">リソースファイルを含む Assembly。</param>
      /// <param name="resourceName">リソースファイル名。</param>
      [SuppressMessage("Microsoft.Design",
          "CA1057:StringUriOverloadsCallSystemUriOverloads",
          Justification = "OK, Xml namespace.")]
      [SuppressMessage("Microsoft.Usage",
          "CA2234:PassSystemUriObjectsInsteadOfStrings",
          Justification = "OK, Use uri like string.")]
      [SuppressMessage("Microsoft.Naming",
          "CA1709:IdentifiersShouldBeCasedCorrectly",
          Justification = "OK, Same as System.Xml.")]
      public XmlSchemaResourceEntry(String namespaceURI, String dataURI, Assembly assembly, String resourceName)
          : this(namespaceURI, dataURI != null ? new Uri(dataURI) : null, assembly, resourceName)
      {
      }

      /// <summary>
      /// <see cref="XmlSchemaResourceEntry"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="namespaceURI">名前空間の <see cref="System.Uri"/> 文字列。</param>
      /// <param name="dataURI">エントリのデータファイルの URI。</param>
      /// <param name="assembly">リソースファイルを含む Assembly。</param>
      /// <param name="resourceName">リソースファイル名。</param>
      [SuppressMessage("Microsoft.Naming",
          "CA1709:IdentifiersShouldBeCasedCorrectly",
          Justification = "OK, Same as System.Xml.")]
      [SuppressMessage("Microsoft.Design",
          "CA1057:StringUriOverloadsCallSystemUriOverloads",
          Justification = "OK, Xml namespace.")]
      public XmlSchemaResourceEntry(String namespaceURI, Uri dataURI, Assembly assembly, String resourceName)
      {
         // Every overload ends here, and a null Uri namespace is passed through as null so it is
         // rejected here too. dataURI may be null, and matching then relies only on the file name.
         if (namespaceURI == null)
         {
            throw new ArgumentNullException("namespaceURI");
         }
         if (assembly == null)
         {
            throw new ArgumentNullException("assembly");
         }
         if (resourceName == null)
         {
            throw new ArgumentNullException("resourceName");
         }

         this.namespaceURI = namespaceURI;
         this.dataURI = dataURI;
         this.assembly = assembly;
         this.resourceName = resourceName;
      }

      /// <summary>
      /// <see cref="XmlSchemaResourceEntry"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="namespaceURI">エントリの <see cref="System.Uri"/>。</param>
      /// <param name="dataURI">エントリのデータファイルの URI。</param>
      /// <param name="assembly">リソースファイルを含む Assembly。</param>
      /// <param name="resourceName">リソースファイル名。</param>
      [SuppressMessage("Microsoft.Naming",
          "CA1709:IdentifiersShouldBeCasedCorrectly",
          Justification = "OK, Same as System.Xml.")]
      [SuppressMessage("Microsoft.Design",
          "CA1057:StringUriOverloadsCallSystemUriOverloads",
          Justification = "OK, Xml namespace.")]
      [SuppressMessage("Microsoft.Usage",
          "CA2234:PassSystemUriObjectsInsteadOfStrings",
          Justification = "OK, Use uri like string.")]
      public XmlSchemaResourceEntry(Uri namespaceURI, String dataURI, Assembly assembly, String resourceName)
          : this(namespaceURI != null ? namespaceURI.ToString() : null, dataURI, assembly, resourceName)
      {
      }

      /// <summary>
      /// <see cref="XmlSchemaResourceEntry"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="namespaceURI">エントリの <see cref="System.Uri"/>。</param>
      /// <param name="dataURI">エントリのデータファイルの URI。</param>
      /// <param name="assembly">リソースファイルを含むアセンブリ。</param>
      /// <param name="resourceName">リソースファイル名。</param>
      [SuppressMessage("Microsoft.Naming",
          "CA1709:IdentifiersShouldBeCasedCorrectly",
          Justification = "OK, Same as System.Xml.")]
      [SuppressMessage("Microsoft.Usage",
          "CA2234:PassSystemUriObjectsInsteadOfStrings",
          Justification = "OK, Use uri like string.")]
      public XmlSchemaResourceEntry(Uri namespaceURI, Uri dataURI, Assembly assembly, String resourceName)
          : this(namespaceURI != null ? namespaceURI.ToString() : null, dataURI, assembly, resourceName)
      {
      }

      #region プロパティ

      /// <summary>
      /// 名前空間 http://www.w3.org/XML/1998/namespace の XML 標準 XSD スキーマを表します。
      /// </summary>
      public static XmlSchemaResourceEntry Xml
      {
         // One shared instance maps the XML namespace to its bundled xml.xsd resource.
         get { return XmlEntry; }
      }

      /// <summary>
      /// <see cref="IXmlSchemaEntry.NamespaceURI"/> の実装。
      /// スキーマの名前空間 URI を返します。
      /// </summary>
      public virtual String NamespaceURI
      {
         get { return this.namespaceURI; }
      }

      /// <summary>
      /// <see cref="IXmlSchemaEntry.BaseURI"/> の実装。
      /// アセンブリ情報からリソースを特定するための URI スキームです。
      /// </summary>
      public virtual String BaseURI
      {
         get
         {
            // This yields "resource:" followed by the assembly's full name, a slash, and the
            // resource name.
            return String.Format(
                CultureInfo.InvariantCulture,
                "resource:{0}/{1}",
                this.assembly.FullName,
                this.resourceName);
         }
      }

      #endregion

      #region メソッド

      /// <summary>
      /// <see cref="IXmlSchemaEntry.IsSameAs"/> の実装。
      /// </summary>
      /// <param name="absoluteUri">比較する URI。</param>
      /// <returns>名前空間が等しいと判断された場合 <c>true</c>。それ以外の場合は <c>false</c>。</returns>
      public virtual Boolean IsSameAs(Uri absoluteUri)
      {
         if (absoluteUri == null)
         {
            // A null URI throws instead of falling through to the file-name comparison.
            throw new ArgumentNullException("absoluteUri");
         }

         // An exact match with the data URI is tried first. For the Xml entry, this is the xml.xsd
         // address.
         if (this.dataURI != null && this.dataURI.Equals(absoluteUri))
         {
            return true;
         }

         // The fallback compares the last path segment without its extension, case-sensitively.
         // For the Xml entry the namespace yields "namespace", so any URI whose path ends in
         // "namespace" or "namespace.xsd" matches.
         var uri = Path.GetFileNameWithoutExtension(absoluteUri.AbsolutePath);

         return (uri == Path.GetFileNameWithoutExtension(this.namespaceURI));
      }

      /// <summary>
      /// <see cref="IXmlSchemaEntry.CreateStream"/> の実装。
      /// 指定されたリソースファイルの読みこみストリームを生成します。
      /// </summary>
      /// <returns>リソースファイルの読みこみストリーム。</returns>
      public virtual Stream CreateStream()
      {
         // A new stream is returned on each call, and the caller must dispose it. The name must be
         // the full manifest name, for example
         // "EvvaVik.ZalriNia.Framework.Resources.Xml.xml.xsd".
         Stream xsdStream = this.assembly.GetManifestResourceStream(this.resourceName);

         // A missing resource gives null here, so it is reported as an XmlException naming the
         // resource.
         if (xsdStream == null)
         {
            throw new XmlException(Utility.Format(Resources.Xml_XmlSchemaResourceEntry_ResourceNotFound, this.resourceName));
         }

         return xsdStream;
      }

      #endregion
   }
}
