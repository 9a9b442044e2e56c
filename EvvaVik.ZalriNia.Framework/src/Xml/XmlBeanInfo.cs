/*
 * Builds and caches, per bean type, the mapping between XML and the type's fields and properties
 * marked with XmlMemberAttribute, then uses it in both directions. The constructor checks the
 * XmlBeanAttribute, finds the optional member that receives the raw node, and sorts the members
 * into ordered, name-keyed and per-kind tables. Create and Fill read one element: first the node
 * and line-info members, then text members, then each attribute and each direct child element,
 * which are matched to members by local name and namespace. Save writes one element, with
 * attribute members first and then the other members, each converted by its XmlMemberInfo.
 */
#define CODE_ANALYSIS

namespace EvvaVik.ZalriNia.Framework.Xml {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.XPath;
    using Framework.Properties;
    using Framework.Reflection;

    /// <summary>
    /// The tables are built once in the constructor and only read afterwards, so one instance can
    /// serve any number of Create, Fill and Save calls.
    /// </summary>
    public class XmlBeanInfo {
        private readonly Type type;
        /// <summary>
        /// Stays null when the bean attribute names no node member; otherwise FillImpl stores
        /// navigator.UnderlyingObject in it.
        /// </summary>
        private readonly MemberValueAccessor xmlNodeMemberAccessor;
        /// <summary>
        /// Write order for Save: attribute members first, then the remaining members in found
        /// order, with line-number and line-position members left out because they are only ever
        /// read.
        /// </summary>
        private readonly IList<XmlMemberInfo> memberInfos;
        /// <summary>
        /// Keyed by XML local name, with a list per key because several members may share a name
        /// and are told apart by namespace only when a node is read.
        /// </summary>
        private readonly IDictionary<String, IList<XmlMemberInfo>> elementMemberMap;
        private readonly IDictionary<String, IList<XmlMemberInfo>> attributeMemberMap;
        private readonly IList<XmlMemberInfo> textMembers;
        private readonly IList<XmlMemberInfo> lineMembers;

        internal XmlBeanInfo(Type type) {
            if (type == null)
                throw new ArgumentNullException("type");

            this.type = type;

            XmlBeanAttribute attribute = (XmlBeanAttribute)Attribute.GetCustomAttribute(type, typeof(XmlBeanAttribute));
            if (attribute == null)
                throw new TypeDeclarationException(Resources.TypeDeclaration_XmlBeanInfo_XmlBeanAttributeNotFound, type);

            // Every field or property carrying the configured name is checked: one that is also an
            // XmlMember is rejected, and finding a second accessible match throws, so at most one
            // accessor is kept.
            if (String.IsNullOrEmpty(attribute.XmlNodeMember) == false) {
                foreach (MemberInfo memberInfo in MemberFinder.FindAllByName(type, attribute.XmlNodeMember, MemberTypes.Field | MemberTypes.Property)) {
                    if (Attribute.IsDefined(memberInfo, typeof(XmlMemberAttribute))) {
                        throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_XmlBeanInfo_XmlBeanAttributeInvalidMember, attribute.XmlNodeMember), type);
                    } else if (this.xmlNodeMemberAccessor != null) {
                        throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_XmlBeanInfo_XmlNodeMemberMultiple, attribute.XmlNodeMember), type);
                    }

                    this.xmlNodeMemberAccessor = MemberValueAccessor.GetInstance(memberInfo);
                }
            }

            // Only fields and properties carrying XmlMemberAttribute take part; other members of
            // the type are never read or written.
            List<XmlMemberInfo> memberInfoList = new List<XmlMemberInfo>();
            foreach (MemberInfo memberInfo in MemberFinder.FindAllByAttribute(type, typeof(XmlMemberAttribute), MemberTypes.Field | MemberTypes.Property)) {
                memberInfoList.Add(new XmlMemberInfo(memberInfo));
            }

            {
                // Attributes go first because an XmlWriter accepts attributes only right after
                // WriteStartElement, before any text or child element is written.
                List<XmlMemberInfo> memberInfos = new List<XmlMemberInfo>(memberInfoList.Count);
                foreach (XmlMemberInfo memberInfo in memberInfoList) {
                    if (memberInfo.MemberType == XmlMemberType.Attribute)
                        memberInfos.Add(memberInfo);
                }

                foreach (XmlMemberInfo memberInfo in memberInfoList) {
                    switch (memberInfo.MemberType) {
                        case XmlMemberType.Attribute:
                        case XmlMemberType.LineNumber:
                        case XmlMemberType.LinePosition:
                            break;
                        default:
                            memberInfos.Add(memberInfo);
                            break;
                    }
                }

                this.memberInfos = memberInfos.AsReadOnly();
            }

            this.elementMemberMap = new Dictionary<String, IList<XmlMemberInfo>>();
            this.attributeMemberMap = new Dictionary<String, IList<XmlMemberInfo>>();
            this.textMembers = new List<XmlMemberInfo>();
            this.lineMembers = new List<XmlMemberInfo>();

            // Element and Attribute members are indexed by name, Xml and Text members and line
            // members go to plain lists, and any other member type gets no table and is therefore
            // never filled.
            foreach (XmlMemberInfo memberInfo in memberInfoList) {
                IDictionary<String, IList<XmlMemberInfo>> memberMap;
                switch (memberInfo.MemberType) {
                    case XmlMemberType.Element:
                        memberMap = this.elementMemberMap;
                        break;
                    case XmlMemberType.Attribute:
                        memberMap = this.attributeMemberMap;

                        break;
                    case XmlMemberType.Xml:
                    case XmlMemberType.Text:
                        this.textMembers.Add(memberInfo);

                        continue;
                    case XmlMemberType.LineNumber:
                    case XmlMemberType.LinePosition:
                        this.lineMembers.Add(memberInfo);

                        continue;
                    default:
                        continue;
                }

                IList<XmlMemberInfo> memberList;
                // Two members both named "id", one in namespace A and one with no namespace, end
                // up in the same list under "id".
                if (memberMap.TryGetValue(memberInfo.Name, out memberList) == false) {
                    memberList = new List<XmlMemberInfo>();
                    memberMap.Add(memberInfo.Name, memberList);
                }

                memberList.Add(memberInfo);
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        public virtual Type Type {
            get {
                return this.type;
            }
        }

        public virtual IList<XmlMemberInfo> MemberInfos {
            get {
                return this.memberInfos;
            }
        }

        public virtual Object Create(IXPathNavigable navigable, IXmlNamespaceResolver namespaceResolver) {
            XPathNavigator navigator = navigable.CreateNavigator();
            // The concrete type may be chosen from the node by XmlBeanManager and is built through
            // its parameterless constructor, public or not; the members filled are still those of
            // this bean info's type.
            Object bean = InstanceCreator.Invoke<Object>(XmlBeanManager.GetBeanType(navigator, this.type), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes, null);

            this.FillImpl(bean, navigator, namespaceResolver);
            return bean;
        }

        /// <summary>
        /// Members whose attribute or element is absent from the node keep whatever value the bean
        /// already had.
        /// </summary>
        public virtual void Fill(Object bean, IXPathNavigable navigable, IXmlNamespaceResolver namespaceResolver) {
            FillImpl(bean, navigable.CreateNavigator(), namespaceResolver);
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        public virtual void Save(XmlWriter writer, Object bean, String name, String namespaceURI, XmlBeanWriterSettings settings) {
            this.SaveImpl(writer, bean, name, namespaceURI, settings);
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        public virtual void Save(XmlWriter writer, Object bean, String name, Uri namespaceURI, XmlBeanWriterSettings settings) {
            // A null Uri becomes a null namespace string.
            this.SaveImpl(writer, bean, name, namespaceURI != null ? namespaceURI.ToString() : null, settings);
        }

        /// <summary>
        /// Matches the navigator's local name, then hands the node to each listed member whose
        /// namespace is null (any namespace) or equal to the node's, so one node can set several
        /// members.
        /// </summary>
        private static void SetValue(IDictionary<String, IList<XmlMemberInfo>> memberMap, Object bean, XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            IList<XmlMemberInfo> memberList;
            if (memberMap.TryGetValue(navigator.LocalName, out memberList) == false)
                return;

            foreach (XmlMemberInfo info in memberList) {
                if (info.NamespaceURI == null || info.NamespaceURI == navigator.NamespaceURI) {
                    info.SetValueInternal(bean, navigator, namespaceResolver);
                }
            }
        }

        private void FillImpl(Object bean, XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            // The node member and line members are set before any XML-derived values.
            if (this.xmlNodeMemberAccessor != null) {
                this.xmlNodeMemberAccessor.SetValue(bean, navigator.UnderlyingObject);
            }

            if (this.lineMembers.Count > 0) {
                // Line members stay untouched unless the underlying node implements IXmlLineInfo
                // and reports that it carries line information.
                IXmlLineInfo xmlLineInfo = navigator.UnderlyingObject as IXmlLineInfo;
                if (xmlLineInfo != null && xmlLineInfo.HasLineInfo()) {
                    foreach (XmlMemberInfo info in this.lineMembers) {
                        info.SetValue(bean, xmlLineInfo);
                    }
                }
            }

            foreach (XmlMemberInfo info in this.textMembers) {
                // Goes through the checked SetValue, which throws ArgumentException if the
                // navigator is not positioned on an element.
                info.SetValue(bean, navigator, namespaceResolver);
            }

            {
                // Clones keep the caller's navigator on the element; MoveToFirstAttribute skips
                // namespace declarations, so xmlns attributes never reach the map.
                XPathNavigator cloneNavigator = navigator.Clone();
                if (cloneNavigator.MoveToFirstAttribute()) {
                    do {
                        SetValue(this.attributeMemberMap, bean, cloneNavigator, namespaceResolver);
                    } while (cloneNavigator.MoveToNextAttribute());
                }

                cloneNavigator = navigator.Clone();
                // Only direct element children are visited; with repeated children a collection
                // member adds each one, while a single-valued member ends up with the last.
                if (cloneNavigator.MoveToChild(XPathNodeType.Element)) {
                    do {
                        SetValue(this.elementMemberMap, bean, cloneNavigator, namespaceResolver);
                    } while (cloneNavigator.MoveToNext(XPathNodeType.Element));
                }
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        private void SaveImpl(XmlWriter writer, Object bean, String name, String namespaceURI, XmlBeanWriterSettings settings) {
            // settings is read here only when bean is null; a null bean that is not omitted
            // produces an empty element, because Convert returns early on a null source.
            if (bean == null && settings.OmitNullBean)
                return;

            writer.WriteStartElement(name, namespaceURI);
            // Relies on memberInfos holding attribute members first, so every attribute is written
            // before any content.
            foreach (XmlMemberInfo memberInfo in this.memberInfos) {
                memberInfo.Convert(bean, writer, settings);
            }
            
            writer.WriteEndElement();
        }
    }
}
