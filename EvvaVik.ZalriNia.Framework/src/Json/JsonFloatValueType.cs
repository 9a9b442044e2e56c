/*
 * Floating-point representation choice; Auto, being zero, is the default.
 */
namespace EvvaVik.ZalriNia.Framework.Json {
	public enum JsonFloatValueType {
		Auto,
		Single,
		Double,
		Decimal
	}
}
