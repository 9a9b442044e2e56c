namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Web.Hosting;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// One part of a compound static file: a file of the application ("~/js/a.js") or a resource
    /// embedded in an assembly. It is included only under the configured culture and UI culture
    /// (an empty one matches any).
    /// </summary>
    [DebuggerDisplay(@"\{ResourceType = {ResourceType} Resource = {ToString()}\}")]
    public class ResourceElement : GenericConfigurationElement<string> {
        private const string ResourceTypeAttributeName = "resourceType";
        private const string PathAttributeName = "path";
        private const string NameAttributeName = "name";
        private const string AssemblyAttributeName = "assembly";
        private const string CultureAttributeName = "culture";
        private const string UICultureAttributeName = "uiCulture";
        private const string FiltersElementName = "filters";

        public ResourceElement() {
        }

        [ConfigurationProperty(ResourceTypeAttributeName, DefaultValue = ResourceType.File)]
        public ResourceType ResourceType {
            get { return (ResourceType)this[ResourceTypeAttributeName]; }
        }

        /// <summary>
        /// The virtual path of a file resource.
        /// </summary>
        [ConfigurationProperty(PathAttributeName)]
        public string Path {
            get { return (string)this[PathAttributeName]; }
        }

        /// <summary>
        /// The manifest name of an assembly resource.
        /// </summary>
        [ConfigurationProperty(NameAttributeName)]
        public string Name {
            get { return (string)this[NameAttributeName]; }
        }

        /// <summary>
        /// The name of the assembly that holds an assembly resource.
        /// </summary>
        [ConfigurationProperty(AssemblyAttributeName)]
        public string Assembly {
            get { return (string)this[AssemblyAttributeName]; }
        }

        [ConfigurationProperty(CultureAttributeName)]
        public string Culture {
            get { return (string)this[CultureAttributeName]; }
        }

        [ConfigurationProperty(UICultureAttributeName)]
        public string UICulture {
            get { return (string)this[UICultureAttributeName]; }
        }

        [ConfigurationProperty(FiltersElementName)]
        public StringFilterElementCollection Filters {
            get { return (StringFilterElementCollection)base[FiltersElementName]; }
        }

        /// <summary>
        /// True when the current thread's culture and UI culture match the configured ones.
        /// </summary>
        public bool ValidateCondition() {
            Thread thread = Thread.CurrentThread;
            return Utility.EqualsCulture(thread.CurrentCulture, Culture) && Utility.EqualsCulture(thread.CurrentUICulture, UICulture);
        }

        /// <summary>
        /// A resource can be referred to on its own when it applies now and no filter changes it.
        /// </summary>
        public bool CanInclude() {
            return ValidateCondition() && !HasValidConditionFilters();
        }

        public bool HasValidConditionFilters() {
            return Utility.HasValidConditionFilters(Filters);
        }

        public StringFilterElementCollection GetValidConditionFilters() {
            return Utility.GetValidConditionFilters(Filters);
        }

        /// <summary>
        /// The physical path of a file resource that exists; null for a missing file and for an
        /// assembly resource.
        /// </summary>
        public string GetDependencyFilePath() {
            if (ResourceType != ResourceType.File) {
                return null;
            }
            string physicalPath = HostingEnvironment.MapPath(Path);
            return physicalPath != null && File.Exists(physicalPath) ? physicalPath : null;
        }

        /// <summary>
        /// The length in bytes; 0 for a resource that does not exist.
        /// </summary>
        public long GetContentLength() {
            if (ResourceType == ResourceType.File) {
                string filePath = GetDependencyFilePath();
                return filePath == null ? 0 : new FileInfo(filePath).Length;
            }
            using (Stream stream = CreateStream()) {
                return stream == null ? 0 : stream.Length;
            }
        }

        /// <summary>
        /// Opens the resource for reading; null for a resource that does not exist.
        /// </summary>
        public Stream CreateStream() {
            if (ResourceType == ResourceType.AssemblyResource) {
                return System.Reflection.Assembly.Load(Assembly).GetManifestResourceStream(Name);
            }
            string filePath = GetDependencyFilePath();
            return filePath == null ? null : new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Any type of the resource's assembly, for the APIs that name an assembly by a type.
        /// </summary>
        public Type GetSomeoneTypeInAssembly() {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(Assembly);
            Type[] types = assembly.GetExportedTypes();
            return types.Length > 0 ? types[0] : assembly.GetTypes()[0];
        }

        /// <summary>
        /// The virtual path of a file, or "name, assembly" of an assembly resource.
        /// </summary>
        public override string ToString() {
            return ResourceType == ResourceType.AssemblyResource ? Name + ", " + Assembly : Path;
        }
    }

    [DebuggerDisplay("Count = {Count}")]
    public class ResourceElementCollection : GenericConfigurationElementCollection<string, ResourceElement> {
        public ResourceElementCollection() {
        }

        protected override string GetRawElementKey(ResourceElement element) {
            return element.ToString();
        }
    }
}
