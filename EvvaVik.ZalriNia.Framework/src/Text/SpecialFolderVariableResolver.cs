/*
 * Resolves variables of the form namespace:FolderName to the path of an Environment.SpecialFolder,
 * returning false when the namespace differs or the name is not a folder.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Text
{
	[DebuggerDisplay(@"\{{Name}\}")]
	public class SpecialFolderVariableResolver : VariableResolver
	{
		#region Fields

		[SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
		public static readonly SpecialFolderVariableResolver Default = new SpecialFolderVariableResolver();

		public const string DefaultNamespace = "specialFolder";

		#endregion

		#region Constructor

		public SpecialFolderVariableResolver(string @namespace)
			: base(@namespace)
		{
		}

		protected SpecialFolderVariableResolver()
			: this(DefaultNamespace)
		{
		}

		#endregion

		#region VariableResolver

		protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value)
		{
			// command: specialFolder:MyDocuments

			string ns, key;
			// The namespace match ignores case.
			if (!Parse(command, out ns, out key) || !string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase))
				return false;

			Environment.SpecialFolder specialFolder;

			try
			{
				// Case-insensitive, so "mydocuments" works; Enum.Parse also accepts a numeric
				// string. An unknown name throws ArgumentException, which is reported as no match.
				specialFolder = (Environment.SpecialFolder) Enum.Parse(typeof (Environment.SpecialFolder), key, true);
			}
			catch (ArgumentException)
			{
				return false;
			}

			// Reported as found even if GetFolderPath returns an empty path.
			value = Environment.GetFolderPath(specialFolder);

			return true;
		}

		#endregion
	}
}
