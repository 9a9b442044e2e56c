/*
 * Reads localized documentation text from XML. DocumentationXmlBeanElement keeps the raw inner XML
 * of one entry and its language, taken from the xml:lang attribute.
 * DocumentationXmlBeanElementCollection indexes those entries by culture. Neither type can be
 * changed once it is filled.
 */
namespace EvvaVik.ZalriNia.Framework.Configuration {

	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using EvvaVik.ZalriNia.Framework.Collection;
	using EvvaVik.ZalriNia.Framework.Xml;


	// Elements
	[XmlBean]
	[DebuggerDisplay("Language = {language}")]
	public sealed class DocumentationXmlBeanElement : IXmlBeanConfigurationElement {

		/// <summary>
		/// This is the reserved namespace URI that is bound to the xml prefix, so the Lang member
		/// matches the standard xml:lang attribute.
		/// </summary>
		const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		CultureInfo language;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[XmlMember(XmlMemberType.Xml)]
		string content;

		public DocumentationXmlBeanElement() {
		}

		public CultureInfo Language {
			get { return language; }
		}

		public string Content {
			get { return content; }
		}

		[XmlMember(XmlMemberType.Attribute, "lang", XmlNamespace)]
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "OK, For deserialize.")]
		private string Lang {
			// Only the deserializer calls this setter. A value such as "ja-JP" becomes that
			// CultureInfo. A missing attribute leaves language null, and an unknown culture name
			// makes the CultureInfo constructor throw.
			set { language = value != null ? new CultureInfo(value) : null; }
		}

		#region IXmlBeanConfigurationElement メンバ

		bool IXmlBeanConfigurationElement.IsReadOnly() {
			return true;
		}

		#endregion
	}


	[DebuggerDisplay("Count = {Count}")]
	public sealed class DocumentationXmlBeanElementCollection :
		ReadOnlyKeyObjectCollection<CultureInfo, DocumentationXmlBeanElement>, IXmlBeanConfigurationElement {

		// Static Members

		[SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
		public static readonly DocumentationXmlBeanElementCollection Empty = new DocumentationXmlBeanElementCollection();

		public DocumentationXmlBeanElementCollection() :
			base(new KeyObjectCollection<CultureInfo, DocumentationXmlBeanElement>(ResolveKey)) {
		}

		// Internal Members

		internal IList<DocumentationXmlBeanElement> InnerList {
			get { return Items; }
		}

		#region IXmlBeanConfigurationElement メンバ

		bool IXmlBeanConfigurationElement.IsReadOnly() {
			return true;
		}

		#endregion

		// Private Members

		static CultureInfo ResolveKey(DocumentationXmlBeanElement source) {
			// An entry with no xml:lang is stored under the invariant culture. That lets
			// language-neutral text be looked up with CultureInfo.InvariantCulture.
			return source.Language ?? CultureInfo.InvariantCulture;
		}
	}
}
