namespace EvvaVik.ZalriNia.Framework.Reflection {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Reflection;

	/// <summary>
	/// Provides a collection of methods and objects for operating of namespace.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK.")]
	public static class Namespace {
		/// <summary>
		/// Gets a <see cref="BaseNamespaceAttribute.Namespace"/> for the specified assembly.
		/// </summary>
		/// <param name="assembly">The target <see cref="Assembly"/>.</param>
		/// <returns><see cref="String"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="assembly"/> is null.</exception>
		public static string GetBaseNamespace(Assembly assembly) {
			if (assembly == null) {
				throw new ArgumentNullException("assembly");
			}

			// Only the assembly itself is searched. AttributeUsage leaves AllowMultiple false, so
			// at most one instance can be declared.
			var attribute = (BaseNamespaceAttribute)Attribute.GetCustomAttribute(assembly, typeof(BaseNamespaceAttribute));

			// A null result means the attribute is absent. A declared attribute always yields a
			// non-null string, so callers can tell the two cases apart.
			if (attribute == null) {
				return null;
			}

			return attribute.Namespace;
		}
	}

	/// <summary>
	/// Specifies the base-namespace.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class BaseNamespaceAttribute : Attribute {
		/// <summary>
		/// Declarations.
		/// </summary>
		private readonly string @namespace;
	
		#region Constructor

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="namespace">The base namespace.</param>
		public BaseNamespaceAttribute(string @namespace) {
			// Null becomes empty so that Namespace never returns null once the attribute is
			// declared.
			this.@namespace = @namespace ?? string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The namespace value.</value>
		public string Namespace {
			get { return @namespace; }
		}

		#endregion
	}
}
