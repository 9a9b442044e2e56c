/*
 * Holds one command-line argument, either a bare positional value (empty name) or a named option
 * in short or long form with an optional value, and renders it back in command-line shape for the
 * debugger and ToString. Equality and hashing compare name, form and value together.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
	using System.Diagnostics;

	[DebuggerDisplay("{DisplayValue}")]
	internal class CommandLineArgumentEntry
	{

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string name;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool isShort;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string value;

		/// <summary>
		/// Positional entry: name becomes empty, so DisplayValue shows only the value, and isShort
		/// stays false.
		/// </summary>
		internal CommandLineArgumentEntry(string value)
		{
			name = string.Empty;
			this.value = value;
		}

		internal CommandLineArgumentEntry(string name, bool isShort, string value)
		{
			this.name = name;
			this.isShort = isShort;
			this.value = value;
		}

		internal string Name => name;

		internal bool IsShort => isShort;

		internal string Value => value;

		private string DisplayValue
		{
			get
			{
				if (string.IsNullOrEmpty(name))
				{
					return value;
				}

				if (isShort)
				{
					// Short options join the value directly: name "v" with value "3" gives "-v3",
					// while the long form below gives "--v=3".
					return value != null ? "-" + name + value : "-" + name;
				}

				return value != null ? "--" + name + "=" + value : "--" + name;
			}
		}

		public static bool operator ==(CommandLineArgumentEntry o1, CommandLineArgumentEntry o2)
		{
		    // A null left operand is equal only to another null, so Equals is never called on
		    // null.
		    return !ReferenceEquals(o1, null) ? o1.Equals(o2) : ReferenceEquals(o2, null);
		}

		public static bool operator !=(CommandLineArgumentEntry o1, CommandLineArgumentEntry o2)
		{
			return !(o1 == o2);
		}

		public override int GetHashCode()
		{
			// A null value contributes 0; name must not be null here.
			return name.GetHashCode() ^ isShort.GetHashCode() ^ (value != null ? value.GetHashCode() : 0);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CommandLineArgumentEntry);
		}

		public override string ToString()
		{
			return DisplayValue;
		}

		private bool Equals(CommandLineArgumentEntry other)
		{
			return !ReferenceEquals(other, null) &&
				name == other.name && isShort == other.isShort && value == other.value;
		}
	}
}
