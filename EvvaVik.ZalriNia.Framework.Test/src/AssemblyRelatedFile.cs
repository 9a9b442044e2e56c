namespace EvvaVik.ZalriNia.Framework.Test {

	/// <summary>
	/// Specifies which file of an assembly a <see cref="WebApplicationEntry"/> puts into the "Bin" folder of the web application.
	/// </summary>
	public enum AssemblyRelatedFile {

		/// <summary>
		/// No file is copied; the assembly is only made resolvable in the domain of the web application.
		/// </summary>
		None,

		/// <summary>
		/// The assembly file, for the assembly resolver of the web application. This is the default.
		/// </summary>
		Resolver,

		/// <summary>
		/// The assembly file.
		/// </summary>
		Assembly,

		/// <summary>
		/// The debug symbols file (.pdb) of the assembly.
		/// </summary>
		DebugSymbols
	}
}
