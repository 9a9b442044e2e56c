namespace EvvaVik.ZalriNia.Framework.Configuration {

	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using EvvaVik.ZalriNia.Framework.Xml;


	/// <summary>
	/// The annotation of a configuration element: its "documentation" children, keyed by language.
	/// Empty is a shared instance for elements without annotation.
	/// </summary>
	[XmlBean]
	[DebuggerDisplay("Count = {Documentations.Count}")]
	public sealed class AnnotationXmlBeanElement : IXmlBeanConfigurationElement {

		// Static Members

		[SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
		public static readonly AnnotationXmlBeanElement Empty = new AnnotationXmlBeanElement();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly DocumentationXmlBeanElementCollection documentations = new DocumentationXmlBeanElementCollection();

		public AnnotationXmlBeanElement() {
		}

		public DocumentationXmlBeanElementCollection Documentations {
			get { return documentations; }
		}

		/// <summary>
		/// Each "documentation" child element is added here while the bean is read.
		/// </summary>
		[XmlMember(XmlMemberType.Element, "documentation", IsCollection = true)]
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "OK, For deserialize.")]
		private IList<DocumentationXmlBeanElement> DocumentationInnerList {
			get { return documentations.InnerList; }
		}

		#region IXmlBeanConfigurationElement メンバ

		bool IXmlBeanConfigurationElement.IsReadOnly() {
			return true;
		}

		#endregion
	}
}
