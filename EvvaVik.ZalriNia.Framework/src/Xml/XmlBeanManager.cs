namespace EvvaVik.ZalriNia.Framework.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using EvvaVik.ZalriNia.Framework.Diagnostics;

    /// <summary>
    /// Xml Bean を管理するクラスです。
    /// </summary>
    public static class XmlBeanManager
    {
        /// <summary>
        /// XmlBeanManager が利用する名前空間の URI を表す取得します。
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        public const string NamespaceURI = "http://www.evvavik.co.jp/ZalriNia/Framework/XmlBean";

        /// <summary>
        /// Xml Bean の Xml Instance Data 上での Type に相当する XML Attribute 名を表す取得します。
        /// </summary>
        public const string TypeAttributeName = "type";

        /// <summary>
        /// This must match the embedded resource's manifest name exactly. If the resource file
        /// moves or the default namespace changes, schema loading fails at run time.
        /// </summary>
        private const string ResourceName = "EvvaVik.ZalriNia.Framework.Resources.Xml.XmlBean.xsd";

        /// <summary>
        /// The bundled XmlBean schema is registered under this class's namespace. Its system
        /// identifier is that namespace plus ".xsd", so a schemaLocation naming that URI resolves
        /// to the embedded resource and nothing is fetched.
        /// </summary>
        private static readonly XmlSchemaResourceEntry XmlBeanSchemaEntry = new XmlSchemaResourceEntry(
            XmlBeanManager.NamespaceURI, XmlBeanManager.NamespaceURI + ".xsd", typeof(XmlBeanManager).Assembly, XmlBeanManager.ResourceName);

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type。
        /// </typeparam>
        /// <param name="path">
        /// Xml Bean の Xml Instance Data ファイルのパス。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        /// <exception cref="XmlException">
        /// Xml Instance Data に指定された Xml Bean の Type が、T に相当しない場合に発生します。
        /// </exception>
        /// <exception cref="XmlSchemaException">
        /// Xml Instance Data 自身に誤りがある場合に発生します。
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(string path)
        {
            // The casts pick a single overload. A bare null would be ambiguous between the
            // settings and schema-entry parameters.
            return XmlBeanManager.Load<T>(path, (XmlBeanReaderSettings)null, (IEnumerable<IXmlSchemaEntry>)null);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type。
        /// </typeparam>
        /// <param name="path">
        /// Xml Bean の Xml Instance Data ファイルのパス。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        /// <exception cref="XmlException">
        /// Xml Instance Data に指定された Xml Bean の Type が、T に相当しない場合に発生します。
        /// </exception>
        /// <exception cref="XmlSchemaException">
        /// Xml Instance Data 自身に誤りがある場合に発生します。
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(string path, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            return XmlBeanManager.Load<T>(path, (XmlBeanReaderSettings)null, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type
        /// </typeparam>
        /// <param name="path">
        /// Xml Bean の Xml Instance Data ファイルのパス。
        /// </param>
        /// <param name="settings">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際の設定情報です。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        /// <exception cref="XmlException">
        /// Xml Instance Data に指定された Xml Bean の Type が、T に相当しない場合に発生します。
        /// </exception>
        /// <exception cref="XmlSchemaException">
        /// Xml Instance Data 自身に誤りがある場合に発生します。
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(string path, XmlBeanReaderSettings settings, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            return XmlBeanManager.Load<T>(path, typeof(T), settings, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean が実装するインターフェース。
        /// </typeparam>
        /// <param name="path">
        /// Xml Bean の Xml Instance Data ファイルのパス。
        /// </param>
        /// <param name="type">
        /// 読み込む Xml Bean の型。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        /// <exception cref="XmlException">
        /// Xml Instance Data に指定された Xml Bean の Type が、T に相当しない場合に発生します。
        /// </exception>
        /// <exception cref="XmlSchemaException">
        /// Xml Instance Data 自身に誤りがある場合に発生します。
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(string path, Type type, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            return XmlBeanManager.Load<T>(path, type, null, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean が実装するインターフェース
        /// </typeparam>
        /// <param name="path">
        /// Xml Bean の Xml Instance Data ファイルのパス。
        /// </param>
        /// <param name="type">
        /// 読み込む Xml Bean の型。
        /// </param>
        /// <param name="settings">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際の設定情報です。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        /// <exception cref="XmlException">
        /// Xml Instance Data に指定された Xml Bean の Type が、T に相当しない場合に発生します。
        /// </exception>
        /// <exception cref="XmlSchemaException">
        /// Xml Instance Data 自身に誤りがある場合に発生します。
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(string path, Type type, XmlBeanReaderSettings settings, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            // FileShare.Read lets other readers open the file at the same time. The full path
            // becomes the base URI, so relative schemaLocation and include references resolve
            // against the file's own folder rather than the working directory.
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return XmlBeanManager.Load<T>(type, stream, Path.GetFullPath(path), settings, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type
        /// </typeparam>
        /// <param name="stream">
        /// Xml Bean の Xml Instance Data を含むストリーム。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(Stream stream)
        {
            return XmlBeanManager.Load<T>(stream, (XmlBeanReaderSettings)null, (IEnumerable<IXmlSchemaEntry>)null);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type
        /// </typeparam>
        /// <param name="stream">
        /// Xml Bean の Xml Instance Data を含むストリーム。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(Stream stream, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            return XmlBeanManager.Load<T>(stream, (XmlBeanReaderSettings)null, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type
        /// </typeparam>
        /// <param name="stream">
        /// Xml Bean の Xml Instance Data を含むストリーム。
        /// </param>
        /// <param name="settings">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際の設定情報です。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(Stream stream, XmlBeanReaderSettings settings, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            return XmlBeanManager.Load<T>(stream, typeof(T), settings, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type
        /// </typeparam>
        /// <param name="stream">
        /// Xml Bean の Xml Instance Data を含むストリーム。
        /// </param>
        /// <param name="type">
        /// 読み込む Xml Bean の型。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(Stream stream, Type type, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            return XmlBeanManager.Load<T>(stream, type, null, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を読み込みます。
        /// </summary>
        /// <typeparam name="T">
        /// Bean の Type
        /// </typeparam>
        /// <param name="stream">
        /// Xml Bean の Xml Instance Data を含むストリーム。
        /// </param>
        /// <param name="type">
        /// 読み込む Xml Bean の型。
        /// </param>
        /// <param name="settings">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際の設定情報です。
        /// </param>
        /// <param name="schemaEntries">
        /// Xml Bean の Xml Instance Data ファイルを読み込む際に、利用する XML Schema を表す <see cref="IXmlSchemaEntry"/> のセットを指定します。
        /// </param>
        /// <returns>
        /// ロードした Xml Bean の root インスタンス。
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Load<T>(Stream stream, Type type, XmlBeanReaderSettings settings, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            // A stream has no location of its own, so the base URI is null. Relative references
            // inside the document then have nothing to resolve against.
            return XmlBeanManager.Load<T>(type, stream, null, settings, schemaEntries);
        }

        /// <summary>
        /// Xml Bean を、XML フォーマットで出力します。
        /// </summary>
        /// <param name="rootNodeName">
        /// root の XML Element 名。
        /// </param>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="bean">
        /// 出力する Xml Bean。
        /// </param>
        /// <param name="stream">
        /// 出力先の内部ストリーム。
        /// </param>
        /// <param name="encoding">
        /// 出力する際に、利用する文字コードのエンコード。
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        public static void Save(string rootNodeName, string namespaceURI, object bean, Stream stream, Encoding encoding)
        {
            // Only the encoding is set here; every other writer setting keeps the
            // XmlBeanWriterSettings default.
            XmlBeanWriterSettings settings = new XmlBeanWriterSettings
            {
                Encoding = encoding
            };
            XmlBeanManager.Save(rootNodeName, namespaceURI, bean, stream, settings);
        }

        /// <summary>
        /// Xml Bean を、XML フォーマットで出力します。
        /// </summary>
        /// <param name="rootNodeName">
        /// root の XML Element 名。
        /// </param>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="bean">
        /// 出力する Xml Bean。
        /// </param>
        /// <param name="stream">
        /// 出力先の内部ストリーム。
        /// </param>
        /// <param name="encoding">
        /// 出力する際に、利用する文字コードのエンコード。
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        public static void Save(string rootNodeName, Uri namespaceURI, object bean, Stream stream, Encoding encoding)
        {
            // A null Uri is passed on as a null string.
            XmlBeanManager.Save(rootNodeName, namespaceURI != null ? namespaceURI.ToString() : null, bean, stream, encoding);
        }

        /// <summary>
        /// Xml Bean を、XML フォーマットで出力します。
        /// </summary>
        /// <param name="rootNodeName">
        /// root の XML Element 名。
        /// </param>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="bean">
        /// 出力する Xml Bean。
        /// </param>
        /// <param name="stream">
        /// 出力先の内部ストリーム。
        /// </param>
        /// <param name="settings">
        /// 出力する際の設定。
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        public static void Save(string rootNodeName, string namespaceURI, object bean, Stream stream, XmlBeanWriterSettings settings)
        {
            // The bean info is looked up before the writer is created, so an unsupported bean
            // fails before anything is written to the stream.
            XmlBeanInfo beanInfo = XmlBeanInfoManager.Get(bean);
            // Disposing the writer flushes it. Whether the underlying stream is closed too depends
            // on the wrapped XmlWriterSettings.
            using (XmlWriter writer = XmlWriter.Create(stream, settings.XmlWriterSettings))
            {
                // The root element name and namespace come from the caller, not from the bean
                // type.
                beanInfo.Save(writer, bean, rootNodeName, namespaceURI, settings);
            }
        }

        /// <summary>
        /// Xml Bean を、XML フォーマットで出力します。
        /// </summary>
        /// <param name="rootNodeName">
        /// root の XML Element 名。
        /// </param>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="bean">
        /// 出力する Xml Bean。
        /// </param>
        /// <param name="stream">
        /// 出力先の内部ストリーム。
        /// </param>
        /// <param name="settings">
        /// 出力する際の設定。
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        public static void Save(string rootNodeName, Uri namespaceURI, object bean, Stream stream, XmlBeanWriterSettings settings)
        {
            XmlBeanManager.Save(rootNodeName, namespaceURI != null ? namespaceURI.ToString() : null, bean, stream, settings);
        }

        /// <summary>
        /// A type attribute in the XmlBean namespace on the current element overrides the given
        /// type. Without that attribute the given type is returned unchanged, and that may be null.
        /// </summary>
        internal static Type GetBeanType(XPathNavigator navigator, Type type)
        {
            // The attribute lookup runs on a clone so the caller's navigator stays on the element.
            XPathNavigator clone = navigator.Clone();
            if (clone.MoveToAttribute(XmlBeanManager.TypeAttributeName, XmlBeanManager.NamespaceURI) == false)
                return type;
            // With throwOnError set to true, an unknown type name throws instead of returning
            // null.
            return Type.GetType(clone.Value, true);
        }

        private static T Load<T>(Type type, Stream stream, string baseUri, XmlBeanReaderSettings settings, IEnumerable<IXmlSchemaEntry> schemaEntries)
        {
            // The caller's settings are cloned so the handler and schemas added below never build
            // up on an object the caller may reuse. Null settings get the defaults instead.
            XmlBeanReaderSettings xmlSettings = settings == null ? new XmlBeanReaderSettings() : settings.Clone();
            // The xml namespace schema and the bundled XmlBean schema always come first, and they
            // cannot be replaced.
            List<IXmlSchemaEntry> entries = new List<IXmlSchemaEntry>
            {
                XmlSchemaResourceEntry.Xml,
                XmlBeanManager.XmlBeanSchemaEntry
            };

            // From here on, validation errors throw and warnings are only logged.
            xmlSettings.ValidationEventHandler += XmlBeanManager.ValidationEventHandlerAtLoad;

            if (schemaEntries != null)
            {
                foreach (IXmlSchemaEntry schemaEntry in schemaEntries)
                {
                    // Caller entries for the two reserved namespaces are skipped so they cannot
                    // shadow the bundled schemas. Other duplicates among the caller's entries are
                    // not filtered.
                    if (schemaEntry.NamespaceURI == XmlSchemaResourceEntry.Xml.NamespaceURI
                        || schemaEntry.NamespaceURI == XmlBeanManager.NamespaceURI)
                        continue;
                    entries.Add(schemaEntry);
                }
            }

            // The resolver the settings would have used, or a plain XmlUrlResolver when there is
            // none, is wrapped so the listed entries are served first.
            XmlResolver resolver = new XmlEntryResolver(
                xmlSettings.XmlResolver, entries);
            xmlSettings.XmlResolver = resolver;
            // The schema set gets the same resolver, so imports and includes inside schemas also
            // resolve to the registered entries.
            xmlSettings.Schemas.XmlResolver = resolver;
            // Each schema is read and added eagerly. A malformed schema throws here, before the
            // instance document is opened.
            foreach (IXmlSchemaEntry entry in entries)
            {
                xmlSettings.Schemas.Add(XmlBeanManager.GetXmlSchema(entry));
            }

            // One name table is shared by the parser context and the namespace manager. Prefixes
            // seen while parsing can then be looked up again when beans are created.
            XmlNameTable nameTable = new NameTable();
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(nameTable);
            XmlDocument document = new XmlLineInfoDocument();
            XmlParserContext context =
                new XmlParserContext(nameTable, namespaceManager, null, XmlSpace.None) { BaseURI = baseUri };
            // Validation runs while the document loads. Any schema error leaves through the
            // handler as an exception, and no bean is created.
            using (XmlReader reader = XmlReader.Create(stream, xmlSettings.XmlReaderSettings, context))
            {
                document.Load(reader);
                XPathNavigator navigator = document.CreateNavigator();
                // A document with no root element returns default(T), which is null for reference
                // types. No exception is thrown.
                if (navigator.MoveToChild(XPathNodeType.Element) == false)
                    return default(T);
                Type beanType = XmlBeanManager.GetBeanType(navigator, type);
                // This is reached only when the root has no type attribute and the type passed in
                // was null.
                if (beanType == null)
                {
                    throw new XmlException(Utility.Format(
                        EvvaVik.ZalriNia.Framework.Properties.Resources.Xml_XmlBeanManager_RootBeanTypeNotFound, navigator.Name));
                }

                // Assignability is checked before any instance is built, so a mismatched type
                // attribute never constructs a bean.
                if (typeof(T).IsAssignableFrom(beanType) == false)
                {
                    throw new XmlException(Utility.Format(
                        EvvaVik.ZalriNia.Framework.Properties.Resources.Xml_XmlBeanManager_InvalidRootBeanType, beanType.FullName, typeof(T).FullName));
                }

                // The namespace manager is passed on so that prefixed values in the document can
                // be resolved while the bean is created.
                return (T)XmlBeanInfoManager.Get(beanType)
                    .Create(navigator, namespaceManager);
            }
        }

        /// <summary>
        /// The entry's stream is disposed once the schema is read. The entry's BaseURI lets
        /// relative includes inside the schema resolve.
        /// </summary>
        private static System.Xml.Schema.XmlSchema GetXmlSchema(IXmlSchemaEntry schemaEntry)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            using (Stream stream = schemaEntry.CreateStream())
            using (XmlReader reader = XmlReader.Create(stream, settings, schemaEntry.BaseURI))
            {
                // Errors in the schema itself go through the same handler, so they throw just like
                // instance errors.
                return System.Xml.Schema.XmlSchema.Read(reader, XmlBeanManager.ValidationEventHandlerAtLoad);
            }
        }

        /// <summary>
        /// Errors become exceptions. The library's own exception is preferred because it carries
        /// line information, and the message-only exception is the fallback. Warnings are logged
        /// with event id 1512 and do not stop loading.
        /// </summary>
        private static void ValidationEventHandlerAtLoad(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error)
            {
                if (e.Exception != null)
                    throw e.Exception;
                else
                    throw new System.Xml.Schema.XmlSchemaException(e.Message);
            }
            else
            {
                // warn log
                Logging.Xml.Warning(LoggingTargets.Trace, Logging.XmlXmlBeanManagerValidationWarningEvent, e.Message);
            }
        }
    }
}
