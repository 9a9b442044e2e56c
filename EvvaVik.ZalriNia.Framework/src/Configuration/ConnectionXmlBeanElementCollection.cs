/*
 * Holds connection elements in a read-only collection keyed by each element's Name, and the XML
 * bean serializer fills it. The serializer reads the default connection name from an XML
 * attribute. It adds each "connection" child element to the keyed list that InnerList exposes.
 */
namespace EvvaVik.ZalriNia.Framework.Configuration {
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using EvvaVik.ZalriNia.Framework.Collection;
	using EvvaVik.ZalriNia.Framework.Xml;


	[XmlBean]
	[DebuggerDisplay("\\{Count = {Count} DefaultConnectionName = {defaultConnectionName}\\}")]
	public abstract class ConnectionXmlBeanElementCollection<T> : ReadOnlyKeyObjectCollection<string, T>,
		IXmlBeanConfigurationElement where T : ConnectionXmlBeanElement {

		[XmlMember(XmlMemberType.Attribute)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string defaultConnectionName = null;

		/// <summary>
		/// The inner KeyObjectCollection is given ResolveKey, so it indexes every element by its
		/// Name.
		/// </summary>
		protected ConnectionXmlBeanElementCollection() :
			base((new KeyObjectCollection<string, T>(ResolveKey))) {
		}

		protected ConnectionXmlBeanElementCollection(string defaultConnectionName)
			: this() {
			this.defaultConnectionName = defaultConnectionName;
		}

		public string DefaultConnectionName {
			get { return defaultConnectionName; }
		}

		[XmlMember(XmlMemberType.Element, "connection", null, IsCollection = true)]
		private IKeyObjectCollection<string, T> InnerList {
			get { return Items; }
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		bool IXmlBeanConfigurationElement.IsReadOnly() {
			return true;
		}

		/// <summary>
		/// Gets the lookup key for one element. Two connections with the same Name produce the same
		/// key.
		/// </summary>
		static string ResolveKey(T source) {
			return source.Name;
		}

	}

}
