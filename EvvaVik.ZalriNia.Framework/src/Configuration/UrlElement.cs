/*
 * Reads a list of URLs from configuration and keys each one by BaseUrl joined with the element's
 * url attribute. The indexer, Remove and GetRawElementKey all use ResolveAbsoluteUrl, so lookups
 * see the same combined key that was stored. Adding a duplicate key does not throw, and assigning
 * through the indexer replaces any existing entry.
 */
namespace EvvaVik.ZalriNia.Framework.Configuration {

	using System;
	using System.Configuration;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;


	[DebuggerDisplay("{Url}")]
	public class UrlElement : AnonymouseParameterGenericConfigurationElement<string> {

		const string UrlAttributeName = "url";

		public UrlElement() {
		}

		[SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "OK, Url have a chance of Xml namespace.")]
		public UrlElement(string url) {
			if (url == null)
				throw new ArgumentNullException(UrlAttributeName);
			Url = url;
		}

		public UrlElement(Uri uri) {
			if (uri == null)
				throw new ArgumentNullException("uri");
			// The Uri is stored in its string form, so both constructors produce the same kind of
			// element.
			Url = uri.ToString();
		}

		[ConfigurationProperty(UrlAttributeName, IsRequired = true)]
		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "OK.")]
		public string Url {
			get { return (string)base[UrlAttributeName]; }
			set { base[UrlAttributeName] = value; }
		}
	}


	[DebuggerDisplay("Count = {Count}")]
	public class UrlElementCollection : GenericConfigurationElementCollection<string, UrlElement> {

		const string BaseUrlAttributeName = "baseUrl";

		public UrlElementCollection() {
		}

		public override ConfigurationElementCollectionType CollectionType {
			get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
		}

		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "OK.")]
		[ConfigurationProperty(BaseUrlAttributeName)]
		public string BaseUrl {
			get { return this.GetPropertyValue<string>(BaseUrlAttributeName); }
			set { this.SetPropertyValue<string>(BaseUrlAttributeName, value); }
		}

		protected override bool ThrowOnDuplicate {
			get { return false; }
		}

		/// <summary>
		/// Every key, both on read and on write, is combined with BaseUrl before it reaches the
		/// base collection.
		/// </summary>
		public override UrlElement this[string key] {
			get {
				if (key == null)
					throw new ArgumentNullException("key");

				return (UrlElement)BaseGet(ResolveAbsoluteUrl(key));
			}
			set {
				if (key == null)
					throw new ArgumentNullException("key");
				if (value == null)
					throw new ArgumentNullException("value");
				string absoluteUrl = ResolveAbsoluteUrl(key);
				// The assigned element must combine to the same string as the key, or an
				// ArgumentException is thrown.
				if (!absoluteUrl.Equals(GetElementKey(value)))
					throw new ArgumentException(Framework.Properties.Resources.Argument_NotMatchKeyAndElementKey);
				if (BaseGet(absoluteUrl) != null)
					BaseRemove(absoluteUrl);
				BaseAdd(value);
			}
		}

		public override void Remove(string key) {
			if (key == null)
				throw new ArgumentNullException("key");
			BaseRemove(ResolveAbsoluteUrl(key));
		}

		[SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings", Justification = "OK, Must string.")]
		public string ResolveAbsoluteUrl(string name) {
			return System.IO.Path.Combine(BaseUrl, name);
		}

		protected override string GetRawElementKey(UrlElement element) {
			return ResolveAbsoluteUrl(element.Url);
		}
	}
}
