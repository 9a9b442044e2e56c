namespace EvvaVik.ZalriNia.Framework.IO {
	/// <summary>
	/// Whether a mark applies to reading or writing.
	/// </summary>
	public enum MarkTarget {
		Read,
		Write,

		/// <summary>
		/// Another name of Read: pushing back bytes already read.
		/// </summary>
		PushBack = Read
	}
}
