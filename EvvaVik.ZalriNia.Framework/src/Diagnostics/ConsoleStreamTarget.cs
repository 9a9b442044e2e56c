/*
 * Stream choice; None is zero, so default(ConsoleStreamTarget) selects no stream.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public enum ConsoleStreamTarget {
		None,
		Out,
		Error
	}
}
