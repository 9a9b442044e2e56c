/*
 * Reads a list of file-system paths from configuration and stores each one under its absolute
 * form. A path is made absolute against the folder of the configuration file that declared it,
 * plus the optional basePath attribute. The collection's indexer, Remove and element key all go
 * through ResolveAbsolutePath. A relative name and its absolute equivalent therefore address the
 * same entry.
 */
namespace EvvaVik.ZalriNia.Framework.Configuration {

	using System;
	using System.Configuration;
	using System.Diagnostics;


	[DebuggerDisplay("{Path}")]
	public class PathElement : AnonymouseParameterGenericConfigurationElement<string> {

		const string PathAttributeName = "path";

		public PathElement() {
		}

		public PathElement(string path) {
			Path = path;
		}

		[ConfigurationProperty(PathAttributeName, IsRequired = true)]
		public string Path {
			get { return (string)base[PathAttributeName]; }
			set { base[PathAttributeName] = value; }
		}
	}


	[DebuggerDisplay("Count = {Count}")]
	public class PathElementCollection : GenericConfigurationElementCollection<string, PathElement> {

		const string BasePathAttributeName = "basePath";

		public PathElementCollection() {
		}

		public override ConfigurationElementCollectionType CollectionType {
			get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
		}

		[ConfigurationProperty(BasePathAttributeName)]
		public string BasePath {
			get { return this.GetPropertyValue<string>(BasePathAttributeName); }
			set { this.SetPropertyValue<string>(BasePathAttributeName, value); }
		}

		/// <summary>
		/// Adding a second element with the same absolute key does not throw.
		/// </summary>
		protected override bool ThrowOnDuplicate {
			get { return false; }
		}

		public override PathElement this[string key] {
			get {
				if (key == null)
					throw new ArgumentNullException("key");

				return (PathElement)BaseGet(ResolveAbsolutePath(key));
			}
			set {
				if (key == null)
					throw new ArgumentNullException("key");
				if (value == null)
					throw new ArgumentNullException("value");
				string absolutePath = ResolveAbsolutePath(key);
				// The element being assigned must resolve to the same absolute path as the key.
				// Otherwise the stored key and the lookup key would differ.
				if (!absolutePath.Equals(GetElementKey(value)))
					throw new ArgumentException(Framework.Properties.Resources.Argument_NotMatchKeyAndElementKey);
				// Removing the old entry and then adding the new one replaces it in place.
				if (BaseGet(absolutePath) != null)
					BaseRemove(absolutePath);
				BaseAdd(value);
			}
		}

		public override void Remove(string key) {
			if (key == null)
				throw new ArgumentNullException("key");
			BaseRemove(ResolveAbsolutePath(key));
		}

		/// <summary>
		/// Example: source "C:\app\web.config", BasePath "data" and name "a.txt" give
		/// "C:\app\data\a.txt". A rooted name such as "D:\x.txt" is returned unchanged by
		/// Path.Combine.
		/// </summary>
		public string ResolveAbsolutePath(string name) {
			// Under Mono the element names no source: it is then the running configuration file.
			string source = ElementInformation.Source;
			if (string.IsNullOrEmpty(source))
				source = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			return System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source) ?? string.Empty, BasePath), name);
		}

		/// <summary>
		/// Element keys are stored already resolved, so lookups must resolve the caller's key the
		/// same way.
		/// </summary>
		protected override string GetRawElementKey(PathElement element) {
			return ResolveAbsolutePath(element.Path);
		}
	}
}
