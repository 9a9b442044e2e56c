using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
	/// <summary>
	/// Loads the assemblies that an application domain cannot find from the paths it was given,
	/// looked up by full name and then by simple name.
	/// </summary>
	/// <remarks>
	/// The resolver is serializable, so when it is registered with another application domain it
	/// is copied there and loads the assemblies into that domain.
	/// </remarks>
	[Serializable]
	public sealed class AssemblyResolver
	{
		private readonly Dictionary<string, string> nameToPath;

		public AssemblyResolver(IDictionary<string, string> nameToPath)
		{
			if (nameToPath == null)
			{
				throw new ArgumentNullException("nameToPath");
			}

			this.nameToPath = new Dictionary<string, string>(nameToPath, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Hooks <see cref="AppDomain.AssemblyResolve"/> of <paramref name="appDomain"/>.
		/// </summary>
		public void Register(AppDomain appDomain)
		{
			if (appDomain == null)
			{
				throw new ArgumentNullException("appDomain");
			}

			appDomain.AssemblyResolve += Resolve;
		}

		private Assembly Resolve(object sender, ResolveEventArgs args)
		{
			string path;
			if (nameToPath.TryGetValue(args.Name, out path) || nameToPath.TryGetValue(new AssemblyName(args.Name).Name, out path))
			{
				return Assembly.LoadFrom(path);
			}

			return null;
		}
	}
}
