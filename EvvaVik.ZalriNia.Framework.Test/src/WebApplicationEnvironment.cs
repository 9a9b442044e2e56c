using System;
using System.Collections.Generic;
using System.IO;

using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Test {
	/// <summary>
	/// Represents an prepared environment to start a web application.
	/// </summary>
	public class WebApplicationEnvironment {

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		readonly string rootPath;

		readonly AssemblyResolver assemblyResolver;

		/// <summary>
		/// The resolver is built only when at least one assembly was registered, so
		/// SetupAssemblyResolver does nothing otherwise.
		/// </summary>
		WebApplicationEnvironment(string rootPath, IDictionary<string, string> resolvableAssemblies) {
			this.rootPath = rootPath;
			if (resolvableAssemblies != null && resolvableAssemblies.Count > 0) {
				this.assemblyResolver = new AssemblyResolver(resolvableAssemblies);
			}
		}

		/// <summary>
		/// Gets the root path to this environment.
		/// </summary>
		/// <value>The root path.</value>
		public string RootPath {
			get { return rootPath; }
		}

		#region Creation

		/// <summary>
		/// Prepares an environment to start a web application.
		/// </summary>
		/// <param name="rootPath">The root path.</param>
		/// <param name="entries">The entires.</param>
		/// <returns>A web application environment object.</returns>
		/// <exception cref="ArgumentNullException">
		///		<paramref name="rootPath" /> is a <see langword="null" /> reference.
		/// </exception>
		public static WebApplicationEnvironment Create(string rootPath, params WebApplicationEntry[] entries) {
			if (rootPath == null) {
				throw new ArgumentNullException("rootPath");
			}
			// An existing root is emptied first, so files left from an earlier run cannot clash
			// with the CreateNew writes in Save.
			if (!Directory.Exists(rootPath)) {
				Directory.CreateDirectory(rootPath);
			} else {
				IOUtility.DeleteAllEntries(rootPath);
			}

			IDictionary<string, string> resolvableAssemblies = null;
			foreach (WebApplicationEntry entry in entries) {
				string relativePath = entry.RelativePath;
				if (relativePath != null) {
					// A null stream means a directory entry; Save creates the folder in that case.
					using (Stream stream = entry.CreateStream()) {
						Save(stream, Path.Combine(rootPath, relativePath));
					}
					continue;
				}
				System.Reflection.Assembly assembly = entry.Assembly;
				if (assembly != null) {
					if (resolvableAssemblies == null) {
						resolvableAssemblies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					}
					// Both the full name and the simple name map to the location. The first
					// assembly with a given simple name keeps that key, and keys ignore case.
					resolvableAssemblies[assembly.FullName] = assembly.Location;
					string simple = assembly.GetName().Name;
					if (!resolvableAssemblies.ContainsKey(simple)) {
						resolvableAssemblies[simple] = assembly.Location;
					}
					continue;
				}
			}

			return new WebApplicationEnvironment(rootPath, resolvableAssemblies);
		}

		/// <summary>
		/// Gets the recommended directory name.
		/// </summary>
		/// <param name="virtualPath">The virtual path.</param>
		/// <param name="basePath">The base path.</param>
		/// <returns>The recommended directory name.</returns>
		public static string GetRecommendedDirectoryName(string virtualPath, string basePath) {
			// The hash is not stable across runtimes, so the name may change between processes.
			return (virtualPath + basePath).GetHashCode().ToString("x");
		}

		#endregion

		#region Implementation

		internal void SetupAssemblyResolver(AppDomain appDomain) {
			if (assemblyResolver == null) {
				return;
			}
			assemblyResolver.Register(appDomain);
		}

		static void Save(Stream stream, string path) {
			if (stream == null) {
				Directory.CreateDirectory(path);
				return;
			}
			string directory = Path.GetDirectoryName(path);
			if (directory != null && !Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}
			// CreateNew throws when two entries target the same path, so duplicates show up
			// instead of being silently overwritten.
			using (FileStream fileStream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 0x1000)) {
				IOUtility.Copy(stream, fileStream, 0x1000);
			}
		}
		#endregion

	}

}
