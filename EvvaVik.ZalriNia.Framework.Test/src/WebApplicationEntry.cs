using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

using EvvaVik.ZalriNia.Framework.Test.Properties;

namespace EvvaVik.ZalriNia.Framework.Test {

	/// <summary>
	/// Represents an entry to be added to a web application.
	/// </summary>
	[DebuggerDisplay("{Target,nq}")]
	public class WebApplicationEntry {

		/// <summary>
		/// The constructor taking only a path leaves createStream null, which makes the entry a
		/// directory.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly string relativePath;

		readonly CreateStreamDelegate createStream;

		#region Target

		/// <summary>
		/// Set only by the assembly constructors. With AssemblyRelatedFile.None the path stays
		/// null, so the entry only registers the assembly for resolution.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly Assembly assembly;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="WebApplicationEntry" /> class.
		/// </summary>
		/// <param name="relativePath">The relative path.</param>
		/// <exception cref="ArgumentNullException">
		/// 	<paramref name="relativePath"/> is a <see langword="null" /> reference.
		/// </exception>
		public WebApplicationEntry(string relativePath) {
			if (relativePath == null) {
				throw new ArgumentNullException("relativePath");
			}
			this.relativePath = relativePath;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WebApplicationEntry" /> class.
		/// </summary>
		/// <param name="relativePath">The relative path.</param>
		/// <param name="assembly">The assembly.</param>
		/// <param name="resourceName">The manifest resource name.</param>
		/// <exception cref="ArgumentNullException">
		/// 	<paramref name="relativePath"/> or <paramref name="assembly"/> or <paramref name="resourceName"/>  is a <see langword="null" /> reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// 	Embedded resource with the specified name cannot be found in the specified assembly.
		/// </exception>
		public WebApplicationEntry(string relativePath, Assembly assembly, string resourceName) :
			this(relativePath, PrepareCreateStreamDelegate(assembly, resourceName)) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WebApplicationEntry" /> class.
		/// </summary>
		/// <param name="relativePath">The relative path.</param>
		/// <param name="createStream">The create stream delegate.</param>
		/// <exception cref="ArgumentNullException">
		///		<paramref name="relativePath"/> or <paramref name="createStream"/> is a <see langword="null" /> reference.
		/// </exception>
		public WebApplicationEntry(string relativePath, CreateStreamDelegate createStream) {
			if (relativePath == null) {
				throw new ArgumentNullException("relativePath");
			}
			if (createStream == null) {
				throw new ArgumentNullException("createStream");
			}
			this.relativePath = relativePath;
			this.createStream = createStream;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WebApplicationEntry" /> class.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <exception cref="ArgumentNullException">
		///		<paramref name="assembly" /> is a <see langword="null" /> reference.
		/// </exception>
		public WebApplicationEntry(Assembly assembly) :
			this(assembly, AssemblyRelatedFile.Resolver) {
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="WebApplicationEntry" /> class.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <param name="deploymentFile">One of the <see cref="AssemblyRelatedFile" /> enumeration values that specifies which file to include from the assembly deployment directory.</param>
		/// <exception cref="ArgumentNullException">
		/// 	<paramref name="assembly"/> is a <see langword="null" /> reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// 	<paramref name="assembly"/> Assembly is not a local file.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<paramref name="deploymentFile"/> has invalid value.
		/// </exception>
		public WebApplicationEntry(Assembly assembly, AssemblyRelatedFile deploymentFile) {
			if (assembly == null) {
				throw new ArgumentNullException("assembly");
			}
			// IsDefined rejects values that are not declared, including combinations of declared
			// values.
			if (!Enum.IsDefined(typeof(AssemblyRelatedFile), deploymentFile)) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.Argument_InvalidEnum, "deploymentFile", deploymentFile, typeof(AssemblyRelatedFile).FullName), "deploymentFile");
			}
			this.assembly = assembly;
			if (deploymentFile == AssemblyRelatedFile.None) {
				return;
			}
			// Deployed files go under "Bin", so the application can load them from there.
			this.relativePath = Path.Combine("Bin", GetRelativePath(assembly, deploymentFile, null));
			this.createStream = PrepareCreateStreamDelegate(assembly, deploymentFile, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WebApplicationEntry" /> class.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <param name="cultureName">The name of the culture.</param>
		/// <exception cref="ArgumentNullException">
		/// 	<paramref name="assembly"/> or <paramref name="cultureName"/> is a <see langword="null" /> reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// 	<paramref name="assembly"/> Assembly is not a local file.
		/// </exception>
		public WebApplicationEntry(Assembly assembly, string cultureName) {
			if (assembly == null) {
				throw new ArgumentNullException("assembly");
			}
			if (cultureName == null) {
				throw new ArgumentNullException("cultureName");
			}
			this.assembly = assembly;
			this.relativePath = Path.Combine("Bin", GetRelativePath(assembly, AssemblyRelatedFile.Assembly, cultureName));
			this.createStream = PrepareCreateStreamDelegate(assembly, AssemblyRelatedFile.Assembly, cultureName);
		}

		/// <summary>
		/// Gets the relative path.
		/// </summary>
		/// <value>The relative path.</value>
		public string RelativePath {
			get { return relativePath; }
		}

		/// <summary>
		/// Gets the assembly associated with this instance.
		/// </summary>
		/// <value>The assembly.</value>
		public Assembly Assembly {
			get { return assembly; }
		}

		/// <summary>
		/// Debugger label: a file path, a path ending in a separator for a directory, or the
		/// assembly name in angle brackets for a resolution-only entry.
		/// </summary>
		string Target {
			get {
				if (relativePath != null) {
					if (createStream != null) {
						return relativePath;
					}
					return relativePath + Path.DirectorySeparatorChar;
				}
				return "<" + assembly.FullName + ">";
			}
		}

		#region Implementation

		/// <summary>
		/// Creates a stream that can be used to read the referenced file, or <see langword="null" /> if the resulting entry should be a directory.
		/// </summary>
		/// <returns>The stream created.</returns>
		internal Stream CreateStream() {
			if (createStream == null) {
				return null;
			}
			return createStream();
		}

		static string GetRelativePath(Assembly assembly, AssemblyRelatedFile deploymentFile, string cultureName) {
			if (assembly == null) {
				throw new ArgumentNullException("assembly");
			}
			// CodeBase gives the location the assembly was loaded from, which may differ from
			// Location under shadow copying; only file URIs can be copied.
			Uri assemblyCodeUri = new Uri(assembly.CodeBase);
			if (!assemblyCodeUri.IsFile) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.Argument_WebApplicationEntry_AssemblyIsNotLocalFile, assembly.FullName), "assembly");
			}
			return GetRelativePath(assemblyCodeUri, deploymentFile, cultureName);
		}

		static string GetRelativePath(Uri uri, AssemblyRelatedFile deploymentFile, string cultureName) {
			// A culture name takes precedence over the file kind and gives the satellite path,
			// e.g. "de\\Foo.resources.dll" for Foo.dll.
			if (cultureName != null) {
				return Path.Combine(cultureName, Path.GetFileNameWithoutExtension(uri.LocalPath) + ".resources.dll");
			}
			switch (deploymentFile) {
				case AssemblyRelatedFile.DebugSymbols:
					return Path.GetFileNameWithoutExtension(uri.LocalPath) + ".pdb";
				default:
					return Path.GetFileName(uri.LocalPath);
			}
		}

		static CreateStreamDelegate PrepareCreateStreamDelegate(Assembly assembly, AssemblyRelatedFile deploymentFile, string cultureName) {
			if (assembly == null) {
				throw new ArgumentNullException("assembly");
			}
			Uri assemblyCodeUri = new Uri(assembly.CodeBase);
			if (!assemblyCodeUri.IsFile) {
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.Argument_WebApplicationEntry_AssemblyIsNotLocalFile, assembly.FullName), "assembly");
			}
			// The path is worked out now, but the file is opened only when the delegate runs, so
			// it must still exist at that point.
			string filePath = Path.Combine(Path.GetDirectoryName(assemblyCodeUri.LocalPath) ?? ".", GetRelativePath(assemblyCodeUri, deploymentFile, cultureName));
			return () => new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		static CreateStreamDelegate PrepareCreateStreamDelegate(Assembly assembly, string resourceName) {
			if (assembly == null) {
				throw new ArgumentNullException("assembly");
			}
			if (resourceName == null) {
				throw new ArgumentNullException("resourceName");
			}
			// Opens the resource once only to confirm it exists, so a wrong name fails in the
			// constructor and not later while copying.
			using (Stream stream = assembly.GetManifestResourceStream(resourceName)) {
				if (stream == null) {
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.Argument_WebApplicationEntry_ResourceNotFound, assembly, resourceName), "resourceName");
				}
			}
			// Each call opens a fresh stream, and the caller disposes it.
			return () => assembly.GetManifestResourceStream(resourceName);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Represents a method to create a <see cref="Stream"/>.
		/// </summary>
		/// <returns>A stream that can be used to read. This may be a <see langword="null"/> reference.</returns>
		/// <remarks>A caller is responsible for closing returned stream.</remarks>
		public delegate Stream CreateStreamDelegate();

		#endregion
	}
}
