/*
 * Holds the per-member half of the XML binding: for one field or property marked with
 * XmlMemberAttribute it fixes the value type, converter, collection Add method and nullable base
 * type at construction. Reading goes through SetValue, which checks the node kind, then through
 * ConvertValueFrom, which prefers the navigator itself, a converter taking XmlNode, or a nested
 * bean, and otherwise reads the node's text or markup and converts it using schema type
 * information or the type converter. The result is assigned to the member, or added to its
 * existing collection. Writing goes through Convert, which turns the member's value into an XML
 * attribute, element, raw markup or text, or into one nested bean element per item of a
 * collection.
 */
#define CODE_ANALYSIS

namespace EvvaVik.ZalriNia.Framework.Xml {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;
    using System.Web;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using Framework.ComponentModel;
    using Framework.Properties;
    using Framework.Reflection;

    public class XmlMemberInfo : AttributeMemberInfo<XmlMemberAttribute> {
        /// <summary>
        /// For a collection member this is the item type, not the collection's own type; it drives
        /// conversion and the nested bean lookup.
        /// </summary>
        private readonly Type instanceType;
        private readonly bool instanceTypeIsXmlBean;
        private readonly TypeConverter typeConverter;
        private readonly bool typeConverterDeclared;
        /// <summary>
        /// Null for non-collection members.
        /// </summary>
        private readonly MethodInfo collectionAddMethod;
        /// <summary>
        /// Null for collection members and for non-nullable types: an Int32? member gives Int32, an
        /// Int32 member gives null.
        /// </summary>
        private readonly Type underlyingType;

        protected internal XmlMemberInfo(MemberInfo memberInfo)
            : base(memberInfo) {
            if (this.MemberAttribute.IsCollection) {
                // For a List<Item> member without an explicit Type this resolves to Item, and the
                // Add method found must accept an Item.
                this.instanceType = this.MemberAttribute.Type ?? TypeFinder.GetGenericCollectionMemberType(this.MemberValueAccessor.Type);
                this.collectionAddMethod = MemberFinder.FindAddMethod(this.MemberValueAccessor.Type, this.instanceType);
            } else {
                this.instanceType = this.MemberAttribute.Type ?? this.MemberValueAccessor.Type;
            }
            this.instanceTypeIsXmlBean = this.instanceType.IsDefined(typeof(XmlBeanAttribute), true);
            this.typeConverter = TypeExtendedDescriptor.GetConverter(memberInfo, this.instanceType);
            // An explicit TypeConverterAttribute on the member turns off the built-in DateTime
            // formatting in GetValueAsString.
            this.typeConverterDeclared = memberInfo.IsDefined(typeof(TypeConverterAttribute), true);
            if (this.MemberAttribute.IsCollection == false) {
                this.underlyingType = Nullable.GetUnderlyingType(this.instanceType);
            }
        }

        public virtual XmlMemberType MemberType {
            get {
                return this.MemberAttribute.MemberType;
            }
        }

        /// <summary>
        /// Serves as the key in XmlBeanInfo's name tables and as the written element or attribute
        /// name; null for member kinds that have no XML name of their own.
        /// </summary>
        public virtual String Name {
            get {
                switch (this.MemberType) {
                    case XmlMemberType.Xml:
                    case XmlMemberType.Text:
                    case XmlMemberType.LineNumber:
                    case XmlMemberType.LinePosition:
                        return null;
                    default:
                        return this.MemberAttribute.Name ?? this.MemberInfo.Name;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        public string NamespaceURI {
            get {
                switch (this.MemberType) {
                    case XmlMemberType.Xml:
                    case XmlMemberType.Text:
                        return null;
                    default:
                        return this.MemberAttribute.NamespaceURI;
                }
            }
        }

        public virtual Type InstanceType {
            get {
                return this.instanceType;
            }
        }

        public virtual Type UnderlyingType {
            get {
                return this.underlyingType;
            }
        }

        /// <summary>
        /// A null source bean writes nothing at all for this member.
        /// </summary>
        public virtual void Convert(Object sourceBean, XmlWriter writer, XmlBeanWriterSettings settings) {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (sourceBean == null)
                return;

            this.ConvertInternal(sourceBean, writer, settings);
        }

        /// <summary>
        /// Checked entry point used for Text and Xml members; the name-table path calls
        /// SetValueInternal directly because it only visits matching node kinds.
        /// </summary>
        internal void SetValue(Object bean, XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            if (bean == null)
                throw new ArgumentNullException("bean");

            if (navigator == null)
                throw new ArgumentNullException("navigator");

            switch (this.MemberType) {
                case XmlMemberType.Element:
                case XmlMemberType.Xml:
                case XmlMemberType.Text:
                    if (navigator.NodeType != XPathNodeType.Element)
                        throw new ArgumentException(Resources.Argument_XmlMemberInfo_InvalidXmlNode, "navigator");

                    break;
                case XmlMemberType.Attribute:
                    if (navigator.NodeType != XPathNodeType.Attribute)
                        throw new ArgumentException(Resources.Argument_XmlMemberInfo_InvalidXmlNode, "navigator");

                    break;
                default:
                    // Line members are rejected here; they are filled through the IXmlLineInfo
                    // overload instead.
                    throw new InvalidImplementException(Utility.Format("Unknown MemberType '{0}'.", this.MemberType));
            }

            this.SetValueInternal(bean, navigator, namespaceResolver);
        }

        internal void SetValueInternal(Object bean, XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            if (this.MemberAttribute.IsCollection) {
                this.SetValueForCollection(bean, navigator, namespaceResolver);
            } else {
                this.SetValueForNoCollection(bean, navigator, namespaceResolver);
            }
        }

        internal void SetValue(Object bean, IXmlLineInfo xmlLineInfo) {
            if (bean == null)
                throw new ArgumentNullException("bean");

            // A null line-info source leaves the member unchanged instead of failing.
            if (xmlLineInfo == null)
                return;

            Int32 value;
            switch (this.MemberType) {
                case XmlMemberType.LineNumber:
                    value = xmlLineInfo.LineNumber;

                    break;
                case XmlMemberType.LinePosition:
                    value = xmlLineInfo.LinePosition;

                    break;
                default:
                    throw new InvalidImplementException(Utility.Format("Unknown MemberType '{0}'.", this.MemberType));
            }

            try {
                this.MemberValueAccessor.SetValue(bean, value);
            } catch (ArgumentException exception) {
                // Wraps the accessor's failure so the message names the value and the member.
                throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, value, this.MemberInfo.Name), "bean", exception);
            }
        }

        /// <summary>
        /// The collection is never created here: the bean must already hold a non-null collection,
        /// otherwise ArgumentException is thrown after the value has been converted.
        /// </summary>
        private void SetValueForCollection(Object bean, XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            Object value = this.ConvertValueFrom(navigator, namespaceResolver);

            Object collection;
            if ((collection = this.MemberValueAccessor.GetValue(bean)) == null)
                throw new ArgumentException(Utility.Format(Resources.Argument_MemberCollectionIsNull, this.MemberInfo.Name, "bean"));

            try {
                // Called through reflection, so an exception thrown by Add arrives wrapped; its
                // inner exception becomes the cause of the ArgumentException.
                this.collectionAddMethod.Invoke(collection, new Object[]{ value });
            } catch (TargetInvocationException exception) {
                throw new ArgumentException(Utility.Format(Resources.Argument_CannotAddToCollection, navigator.Name, this.MemberInfo.Name), exception.InnerException);
            }
        }

        /// <summary>
        /// Assigns directly, so each later matching node replaces the earlier value.
        /// </summary>
        private void SetValueForNoCollection(Object bean, XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            Object value = this.ConvertValueFrom(navigator, namespaceResolver);

            try {
                this.MemberValueAccessor.SetValue(bean, value);
            } catch (ArgumentException exception) {
                throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, value, this.MemberInfo.Name), "bean", exception);
            }
        }

        /// <summary>
        /// Element and attribute members are tried in this order first: a member type that the
        /// navigator is an instance of, such as XPathNavigator or Object, a converter claiming to
        /// accept XmlNode, then a nested XML bean.
        /// </summary>
        private Object ConvertValueFrom(XPathNavigator navigator, IXmlNamespaceResolver namespaceResolver) {
            switch (this.MemberType) {
                case XmlMemberType.Element:
                case XmlMemberType.Attribute:
                    if (this.instanceType.IsInstanceOfType(navigator)) {
                        return navigator;
                    } else if (this.typeConverter.CanConvertFrom(typeof(XmlNode))) {
                        return this.ConvertSafe(navigator);
                    } else if (this.instanceTypeIsXmlBean) {
                        // The nested bean's type may be narrowed from the node, and its instance
                        // is built and filled recursively.
                        return XmlBeanInfoManager.Get(XmlBeanManager.GetBeanType(navigator, this.instanceType)).Create(navigator, namespaceResolver);
                    }

                    break;
            }

            String value;
            // Attributes, Element and Text members read the node value, which for an element joins
            // all descendant text; Xml members (always on an element) read the inner markup, so
            // child tags are kept.
            if (this.MemberType != XmlMemberType.Xml) {
                value = navigator.Value;
            } else {
                value = navigator.InnerXml;
            }

            if (value == null)
                return null;

            // Covers String and Object members of Text and Xml kind, which receive the text
            // unchanged.
            if (this.instanceType.IsInstanceOfType(value)) {
                return value;
            } else if (navigator.SchemaInfo != null && navigator.SchemaInfo.SchemaType != null && navigator.SchemaInfo.SchemaType.TypeCode != XmlTypeCode.String) {
                // A navigator without a name table gets a fresh one so that parsing QName-like
                // values still has a table to use.
                Object parsedValue = navigator.SchemaInfo.SchemaType.Datatype.ParseValue(value, (navigator.NameTable ?? new NameTable()), namespaceResolver);

                if (this.instanceType.IsInstanceOfType(parsedValue)) {
                    return parsedValue;
                } else if (this.typeConverter.CanConvertFrom(parsedValue.GetType())) {
                    return this.ConvertSafe(parsedValue);
                }
            }

            // Reached when there is no schema type or the parsed value fits neither the member nor
            // the converter.
            if (this.typeConverter.CanConvertFrom(typeof(String))) {
                return this.ConvertSafe(value);
            }

            // With no usable conversion the raw string is returned, and assigning it to a
            // non-string member then fails inside the accessor and is rethrown as
            // ArgumentException.
            return value;
        }

        /// <summary>
        /// Any converter exception, not just format errors, is reported as an ArgumentException
        /// naming the value and the member.
        /// </summary>
        private Object ConvertSafe(Object value) {
            try {
                return this.typeConverter.ConvertFrom(value);
            } catch (Exception exception) {
                throw new ArgumentException(Utility.Format(Resources.Argument_CannotSetMemberValue, value, this.MemberInfo.Name), exception);
            }
        }

        private void ConvertInternal(Object sourceBean, XmlWriter writer, XmlBeanWriterSettings settings) {
            if (this.MemberAttribute.IsCollection) {
                this.ConvertForCollection(sourceBean, writer, settings);
            } else {
                this.ConvertForNoCollection(sourceBean, writer, settings);
            }
        }

        /// <summary>
        /// A null collection writes nothing; a non-null value that is not IEnumerable throws.
        /// </summary>
        private void ConvertForCollection(Object sourceBean, XmlWriter writer, XmlBeanWriterSettings settings) {
            Object value;
            if ((value = this.MemberValueAccessor.GetValue(sourceBean)) == null)
                return;

            IEnumerable enumerable;
            if ((enumerable = value as IEnumerable) == null)
                throw new ArgumentException(Utility.Format(Resources.Argument_XmlMemberInfo_MemberValueIsNotEnumerable, this.MemberInfo.Name), "sourceBean");

            foreach (Object item in enumerable) {
                // Each item is written with the bean info of the declared item type under this
                // member's name and namespace; a null item becomes an empty element unless
                // OmitNullBean is set.
                XmlBeanInfoManager.Get(this.instanceType).Save(writer, item, this.Name, this.NamespaceURI, settings);
            }
        }

        private void ConvertForNoCollection(Object sourceBean, XmlWriter writer, XmlBeanWriterSettings settings) {
            switch (this.MemberType) {
                case XmlMemberType.Element: {
                        Object value;
                        // Unlike collection items, a single nested bean is written with the bean
                        // info of its runtime type.
                        if (this.instanceTypeIsXmlBean) {
                            if ((value = this.MemberValueAccessor.GetValue(sourceBean)) == null)
                                return;

                            XmlBeanInfoManager.Get(value).Save(writer, value, this.Name, this.NamespaceURI, settings);
                            return;
                        }

                        // A null value omits the element entirely; an empty string still writes an
                        // empty element.
                        String innerText = this.GetValueAsString(sourceBean, settings);
                        if (innerText == null)
                            return;

                        writer.WriteStartElement(this.Name, this.NamespaceURI);
                        // WriteValue escapes the text, so a value like "a<b" is written as
                        // character data, not markup.
                        writer.WriteValue(innerText);
                        writer.WriteEndElement();
                        return;
                    }
                case XmlMemberType.Attribute: {
                        String value = this.GetValueAsString(sourceBean, settings);

                        // When not omitted, a null value is written as an attribute with an empty
                        // value.
                        if (value == null && settings.OmitNullAttribute)
                            return;

                        writer.WriteAttributeString(this.Name, this.NamespaceURI, value);
                        return;
                    }
                case XmlMemberType.Xml: {
                        String xml = this.GetValueAsString(sourceBean, settings);
                        if (String.IsNullOrEmpty(xml))
                            return;

                        // WriteRaw writes the string unescaped, so it must already be well-formed
                        // markup.
                        writer.WriteRaw(xml);
                        return;
                    }
                case XmlMemberType.Text: {
                        String value = this.GetValueAsString(sourceBean, settings);
                        if (String.IsNullOrEmpty(value))
                            return;

                        // Written escaped, as direct text of the enclosing bean element.
                        writer.WriteValue(value);
                        return;
                    }
            }
        }

        /// <summary>
        /// Conversion order: null, string unchanged, DateTime with the settings formats, the type
        /// converter, and finally ToString.
        /// </summary>
        private String GetValueAsString(Object sourceBean, XmlBeanWriterSettings settings) {
            Object value = this.MemberValueAccessor.GetValue(sourceBean);
            if (value == null)
                return null;

            if (value is string)
                return (string)value;

            if (this.typeConverterDeclared == false && value is DateTime) {
                DateTime dateTime = (DateTime)value;
                // A DateTime of Kind Unspecified uses DateTimeFormatWithoutTimeZone, while Utc or
                // Local values use DateTimeFormatWithTimeZone, both formatted with the invariant
                // culture.
                return dateTime.ToString((dateTime.Kind == DateTimeKind.Unspecified ? settings.DateTimeFormatWithoutTimeZone : settings.DateTimeFormatWithTimeZone), CultureInfo.InvariantCulture);
            }

            if (this.typeConverter.CanConvertTo(typeof(String))) {
                return (String)this.typeConverter.ConvertTo(value, typeof(String));
            }

            return value.ToString();
        }
    }
}
