/*
 * Binds a service's method definitions from XML: each method element carries a name attribute and
 * a type attribute, and WebTypeNameConverter turns the type name into a Type. The collection keys
 * methods by Name, and JsonServiceHandler looks them up with TryGetValue before invoking the
 * matching Type. ServiceElement exposes the collection through Methods. The XML binder adds
 * "method" elements through a private list property that returns the collection's inner list,
 * while the collection stays read-only to other callers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Xml;

#endregion

namespace EvvaVik.ZalriNia.Framework.Web.Handlers.Configuration {

    /// <summary>
    /// 方法元素
    /// </summary>
    [XmlBean]
    [DebuggerDisplay(@"\{Name = {name} Type = {type}\}")]
    public sealed class MethodElement : IXmlBeanConfigurationElement {

        /// <summary>
        /// 名称
        /// </summary>
        [XmlMember(XmlMemberType.Attribute)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        /// <summary>
        /// 类型(System.Type但表现为AssemblyName)
        /// </summary>
        [XmlMember(XmlMemberType.Attribute)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [TypeConverter(typeof(WebTypeNameConverter))]
        private Type type;

        /// <summary>
        /// 初始化 <see cref="MethodElement"/> 类的新实例.
        /// </summary>
        public MethodElement() {
        }

        /// <summary>
        /// 取得名称
        /// </summary>
        /// <value>名称</value>
        public string Name {
            get { return this.name; }
        }

        /// <summary>
        /// 取得类型
        /// </summary>
        /// <value>类型</value>
        public Type Type {
            get { return this.type; }
        }

        /// <summary>
        /// Reported as read-only through the XML bean configuration interface, as are the
        /// collection and the service element below.
        /// </summary>
        bool IXmlBeanConfigurationElement.IsReadOnly() {
            return true;
        }
    }

    /// <summary>
    /// 方法元素集合
    /// </summary>
    [XmlBean]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class MethodElementCollection : ReadOnlyKeyObjectCollection<string, MethodElement>, IXmlBeanConfigurationElement {
        /// <summary>
        /// 方法元素‘零’集合
        /// </summary>
        public static readonly MethodElementCollection Empty = new MethodElementCollection();

        /// <summary>
        /// 初始化 <see cref="MethodElementCollection"/> 类的新实例.
        /// </summary>
        public MethodElementCollection()
            : base(new KeyObjectCollection<string, MethodElement>(ResolveKey)) {
        }

        /// <summary>
        /// 取得内部列表
        /// </summary>
        /// <value>内部列表</value>
        internal IList<MethodElement> InnerList {
            // Exposes the wrapped list so the binder property in ServiceElement can fill a
            // collection that outside callers see as read-only.
            get { return base.Items; }
        }

        bool IXmlBeanConfigurationElement.IsReadOnly() {
            return true;
        }

        /// <summary>
        /// Key selector passed to the inner KeyObjectCollection, so methods are found by their name
        /// attribute.
        /// </summary>
        private static string ResolveKey(MethodElement source) {
            return source.Name;
        }
    }

    /// <summary>
    /// 服务元素
    /// </summary>
    [XmlBean]
    public sealed class ServiceElement : IXmlBeanConfigurationElement {
        /// <summary>
        /// 方法集合
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MethodElementCollection methods;

        /// <summary>
        /// 初始化 <see cref="ServiceElement"/> 类的新实例.
        /// </summary>
        public ServiceElement() {
        }

        /// <summary>
        /// 取得方法集合
        /// </summary>
        /// <value>方法集合</value>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "No problem.")]
        public MethodElementCollection Methods {
            // Created on first access, so a service with no method elements gets an empty
            // collection, and lookups on it report not found instead of failing on null.
            get { return methods ?? (methods = new MethodElementCollection()); }
        }

        /// <summary>
        /// 取得服务元素内部集合
        /// </summary>
        /// <value>服务元素内部集合.</value>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "No problem.")]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "No problem.")]
        [XmlMember(XmlMemberType.Element, "method", IsCollection = true)]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "No problem.")]
        private IList<MethodElement> MethodInnerList {
            // Target for the XML "method" elements. It goes through Methods so that the lazily
            // created collection exists before items are added.
            get { return Methods.InnerList; }
        }

        bool IXmlBeanConfigurationElement.IsReadOnly() {
            return true;
        }
    }
}
