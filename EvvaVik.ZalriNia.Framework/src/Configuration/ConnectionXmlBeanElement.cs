/*
 * Holds one database connection entry bound from XML attributes (name, connectionStringName,
 * isOpen, sqlTemplatePath) plus an optional annotation element, and reports itself as read-only.
 * Validate checks that the connection string name is registered in DataManager.ConnectionSettings.
 * If a template path was given, Validate expands its variables and combines the result with the
 * source node's BaseURI. It then loads the SqlTemplate through SqlTemplateManager. Once a template
 * is loaded, SqlTemplatePath reports the loaded template's path instead of the raw attribute text.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Text;
using EvvaVik.ZalriNia.Framework.Xml;

namespace EvvaVik.ZalriNia.Framework.Configuration
{
    /// <summary>
    /// <see cref="ConnectionXmlBeanElement"/>クラスは、データベース接続情報を表します。
    /// </summary>
    [XmlBean(XmlNodeMember = "source")]
    [DebuggerDisplay(@"\{Name = {name} Connection = {connectionStringName} SqlTemplatePath = {SqlTemplatePath}\}")]
    public abstract class ConnectionXmlBeanElement : IXmlBeanConfigurationElement
    {

        /// <summary>
        /// 接続情報のXMLの情報を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private XmlNode source;


        /// <summary>
        /// 接続名を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [XmlMember(XmlMemberType.Attribute)]
        private string name;


        /// <summary>
        /// 接続定義の名前を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [XmlMember(XmlMemberType.Attribute)]
        private string connectionStringName;


        /// <summary>
        /// 起動時に接続を開くか否かを格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [XmlMember(XmlMemberType.Attribute)]
        private bool isOpen;


        /// <summary>
        /// SQLテンプレートのパスを格納します。
        /// </summary>
        [XmlMember(XmlMemberType.Attribute)]
        private VariableString sqlTemplatePath;


        /// <summary>
        /// 備考を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [XmlMember(XmlMemberType.Element)]
        private AnnotationXmlBeanElement annotation;


        /// <summary>
        /// 読み込んだ<see cref="SqlTemplate"/>を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SqlTemplate sqlTemplate;

        #region Constructors

        /// <summary>
        /// 派生クラスから<see cref="ConnectionXmlBeanElement"/>クラスの
        /// インスタンスを構築するときに使用するコンストラクタ。
        /// </summary>
        protected ConnectionXmlBeanElement()
        { }

        #endregion



        #region Public Properties

        /// <summary>
        /// 接続名を取得します。
        /// </summary>
        /// <value>接続名。</value>
        public string Name
        {
            get { return name; }
        }


        /// <summary>
        /// 接続定義名を取得します。
        /// </summary>
        /// <value>接続定義名。</value>
        public string ConnectionStringName
        {
            get { return connectionStringName; }
        }


        /// <summary>
        /// 起動時に接続を開くか否かを取得します。
        /// </summary>
        /// <value>起動時に接続を開くか否か。</value>
        public bool IsOpen
        {
            // Only reports the bound attribute; nothing in this class opens a connection.
            get { return isOpen; }
        }


        /// <summary>
        /// SQLテンプレートファイルへのパスを取得します。
        /// </summary>
        /// <value>SQLテンプレートファイルへのパス。</value>
        public string SqlTemplatePath
        {
            get
            {
                // A template is present only after Validate succeeded in loading one, so this
                // branch returns the expanded, base-combined path.
                if (sqlTemplate != null)
                {
                    return sqlTemplate.Path;
                }

                // Before loading, or when lenient expansion failed, the unexpanded attribute text
                // is returned; with no attribute at all the result is null.
                return sqlTemplatePath != null ? sqlTemplatePath.Value : null;
            }
        }

        /// <summary>
        /// 備考を取得します。
        /// </summary>
        /// <value>備考。</value>
        public AnnotationXmlBeanElement Annotation
        {
            // A missing annotation element yields AnnotationXmlBeanElement.Empty rather than null,
            // so callers need no null check.
            get { return annotation ?? AnnotationXmlBeanElement.Empty; }
        }


        /// <summary>
        /// 読み込んだ<see cref="SqlTemplate"/>を取得します。
        /// </summary>
        /// <value>読み込んだ<see cref="SqlTemplate"/>。</value>
        public SqlTemplate SqlTemplate
        {
            // Stays null when no path attribute was given, when Validate has not run, or when
            // lenient expansion failed.
            get { return sqlTemplate; }
        }

        #endregion



        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        bool IXmlBeanConfigurationElement.IsReadOnly()
        {
            // Implemented explicitly, so the read-only flag is reachable only through the
            // interface and cannot be overridden by derived types.
            return true;
        }



        /// <summary>
        /// XML 要素を検証します。
        /// </summary>
        protected virtual void Validate(VariableResolver baseResolver, bool throwOnVariableError)
        {
            // An unregistered connection string name fails configuration before any template work
            // is attempted.
            if (!DataManager.ConnectionSettings.ContainsKey(connectionStringName))
            {
                throw new ConfigurationErrorsException(
                    Utility.Format(Resources.ConfigurationErrors_ConnectionXmlBeanElement_ConnectionStringNameNotFound, connectionStringName)
                );
            }

            if (sqlTemplatePath != null)
            {
                // The added resolver lets the path refer to this connection's own name and
                // connectionStringName in the "connection" namespace, alongside whatever the base
                // resolver supplies.
                var resolver = baseResolver + new ConfigurationVariableConnectionResolver(this);
                string value;
                // In throwing mode a bad variable becomes a ConfigurationErrorsException. In
                // lenient mode the method returns silently and leaves the template unloaded.
                if (throwOnVariableError)
                {
                    try
                    {
                        value = sqlTemplatePath.Expand(resolver, CultureInfo.InvariantCulture, null);
                    }
                    catch (VariableException x)
                    {
                        var message = Utility.Format(
                            Resources.ConfigurationErrors_InvalidVariableString,
                            sqlTemplatePath.Value
                        );

                        // The file name is the source node's BaseURI, or null when no node was
                        // bound. The line number is passed as 0.
                        throw new ConfigurationErrorsException(message, x, source != null ? source.BaseURI : null, 0);
                    }
                }
                else if (!sqlTemplatePath.Expand(resolver, CultureInfo.InvariantCulture, out value))
                {
                    // Returns without assigning sqlTemplate, so SqlTemplatePath keeps reporting
                    // its fallback value.
                    return;
                }

                if (source != null)
                {
                    // The expanded value is combined with the source document's BaseURI through
                    // IOUtility.CreatePath. Without a source node, the expanded value is used as
                    // is.
                    value = IOUtility.CreatePath(source.BaseURI, value);
                }

                // Storing the template here is what switches SqlTemplatePath over to the
                // template's own path.
                sqlTemplate = SqlTemplateManager.GetSqlTemplate(value, false);
            }
        }


        /// <summary>
        /// <see cref="ConnectionXmlBeanElement"/>クラスにバインドするための <see cref="VariableResolver"/> クラスを表します。
        /// </summary>
        [DebuggerDisplay(@"\{{Name}\}")]
        private sealed class ConfigurationVariableConnectionResolver : VariableResolver
        {
            /// <summary>
            /// The namespace this resolver answers to. TryGetValue compares it case-insensitively,
            /// so "Connection" also matches.
            /// </summary>
            private const string DefaultNamespace = "connection";
            private readonly ConnectionXmlBeanElement connection;

            /// <summary>
            /// このオブジェクトの新規インスタンスを生成します。
            /// </summary>
            /// <param name="connection">バインドする<see cref="ConnectionXmlBeanElement"/>オブジェクト。</param>
            internal ConfigurationVariableConnectionResolver(ConnectionXmlBeanElement connection)
                : base(DefaultNamespace)
            {
                this.connection = connection;
            }

            /// <summary>
            /// 指定した値がこのインスタンスによって解決できるかどうかを判断し、解決できる場合はその値を返します。
            /// </summary>
            /// <param name="command">このインスタンスによって処理する可能性のある文字列。</param>
            /// <param name="defaultValue"><paramref name="command"/>が処理できない場合に返す値。</param>
            /// <param name="culture">書式設定に使用するカルチャ情報。</param>
            /// <param name="uiCulture">リソースの検索に使用するカルチャ情報。</param>
            /// <param name="value">解決した値。</param>
            /// <returns>解決できれば <see langword="true"/>、そうでなければ <see langword="false"/>。</returns>
            protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value)
            {
                string @namespace, item;
                // A command that does not parse, or that names another namespace, is declined by
                // returning false without touching value.
                if (!Parse(command, out @namespace, out item) || !string.Equals(Namespace, @namespace, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // Unlike the namespace, item names are matched case-sensitively, so "Name" is not
                // recognised.
                switch (item)
                {
                    case "name":
                        // Reads the private field directly. A null field yields defaultValue, yet
                        // the lookup still counts as resolved.
                        value = connection.name ?? defaultValue;
                        return true;
                    case "connectionStringName":
                        value = connection.connectionStringName ?? defaultValue;
                        return true;
                }

                // Any other item, such as isOpen or sqlTemplatePath, is not resolvable through
                // this resolver.
                return false;
            }
        }
    }
}
