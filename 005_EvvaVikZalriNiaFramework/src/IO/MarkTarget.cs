namespace EvvaVik.ZalriNia.Framework.IO {
	/// <summary>
	/// Whether a mark applies to reading or writing.
	/// </summary>
	public enum MarkTarget {
		Read,
		Write
	}
}
