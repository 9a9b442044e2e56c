/*
 * Reads SQL template text from a manifest resource embedded in an assembly, addressed by a path
 * made of the "resource" scheme, a colon, the assembly's full name, a slash and the resource name.
 * One constructor builds that path from an assembly and a resource name. The path-based
 * constructors parse the path back, splitting it at its last slash and loading the named assembly.
 * GetStream opens the resource. ResolveAbsolutePath and CombinePath turn a bare relative name into
 * a sibling resource in the same assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// A SqlTemplate class that appears as a resource.
    /// </summary>
    public class SqlTemplateResource : SqlTemplate
    {
        public static readonly string Scheme = "resource";

        /// <summary>
        /// Paths are split at the last occurrence of this character, so the assembly part ends at
        /// the final slash.
        /// </summary>
        private const char Separator = '/';
        private readonly Assembly assembly;
        private readonly string resourceName;

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateResource(Assembly assembly, string resourceName, bool throwOnError)
            : base(Utility.Format("{0}:{1}{2}{3}", Scheme, assembly != null ? assembly.FullName : string.Empty, Separator, resourceName), throwOnError, false)
        {
            // The base constructor has already run with an empty assembly name when assembly is
            // null, so these checks can only follow it.
            if (assembly == null) throw new ArgumentNullException("assembly");
            if (resourceName == null) throw new ArgumentNullException("resourceName");
            // The resource is checked only when throwOnError is set; otherwise a missing resource
            // is reported later, by GetStream.
            if (throwOnError && assembly.GetManifestResourceInfo(resourceName) == null)
            {
                throw new ArgumentException(Utility.Format(Resources.FileNotFound_SqlTemplateResource_InvalidResourceName, Path), resourceName);
            }
            this.assembly = assembly;
            this.resourceName = resourceName;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateResource(string path)
            : this(path, true)
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateResource(string path, bool throwOnError) : this(path, throwOnError, false) { }

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        internal SqlTemplateResource(string path, bool throwOnError, bool useManager) : base(Utility.NormalizeScheme(Scheme, path), throwOnError, useManager)
        {
            int lastIndex = Path.LastIndexOf(Separator);
            if (lastIndex == -1)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_SqlTemplateResource_NoSeparator, path), "path");
            }
            // Skips the scheme and its colon (9 characters). For example
            // "resource:MyLib/Queries.Get.sql" gives the assembly name "MyLib" and the resource
            // "Queries.Get.sql".
            string assemblyName = Path.Substring(Scheme.Length + 1, lastIndex - (Scheme.Length + 1));
            string resourceName = Path.Substring(lastIndex + 1);
            assembly = Assembly.Load(assemblyName);
            if (assembly == null)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_SqlTemplateResource_InvalidAssemblyName, path), "path");
            }
            if (throwOnError && assembly.GetManifestResourceInfo(resourceName) == null)
            {
                throw new FileNotFoundException(Utility.Format(Resources.FileNotFound_SqlTemplateResource_InvalidResourceName, path), resourceName);
            }
            this.resourceName = resourceName;
        }

        protected override Stream GetStream()
        {
            // A null stream means the name is unknown. It becomes a FileNotFoundException here
            // even when the instance was built with throwOnError false.
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new FileNotFoundException(Utility.Format(Resources.FileNotFound_SqlTemplateResource_InvalidResourceName, Path), resourceName);
            }
            return stream;
        }

        protected override string ResolveAbsolutePath(string relativePath)
        {
            // Resources inside assembly doesn't support Path type, like ../SomePath.
            // If it has '/' let the SqlTemplate class do the default work.
            if (relativePath.LastIndexOf(Separator) == -1)
                return Utility.Format("{0}:{1}{2}{3}", Scheme, assembly != null ? assembly.FullName : string.Empty, Separator, CombinePath(resourceName, relativePath));
            // A relative path that contains a slash is taken to name its own assembly and
            // resource.
            return Scheme + ':' + relativePath;
        }

        private string CombinePath(string path1, string path2)
        {
            // The default behavior of System.IO.Combine(), like Combine("a.b", "c") => "a.b/c" and it's not what we wanted.
            // The default behavior of core type System.Uri is followed.
            if (assembly.GetManifestResourceInfo(path2) != null) return path2;
            // Tries ever shorter dot-separated prefixes of path1. With path1 "Q.Orders.Get.sql"
            // and path2 "List.sql", it tries "Q.Orders.Get.List.sql", then "Q.Orders.List.sql",
            // then "Q.List.sql", and returns the first that exists, else "List.sql".
            int pos = path1.Length;
            while ((pos = path1.LastIndexOf('.', pos - 1)) != -1)
            {
                string path3 = path1.Substring(0, pos + 1) + path2;
                if (assembly.GetManifestResourceInfo(path3) != null) return path3;
            }
            return path2;
        }
    }
}
