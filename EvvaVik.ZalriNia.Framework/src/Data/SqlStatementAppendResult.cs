/*
 * Outcome of an append; Success is zero, so it is the default value.
 */
namespace EvvaVik.ZalriNia.Framework.Data {
	public enum SqlStatementAppendResult {
		Success,
		Empty,
		NotFound
	}
}
