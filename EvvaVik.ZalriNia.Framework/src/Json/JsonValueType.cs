/*
 * JSON value kind; Auto is zero, so an unset field holds it.
 */
namespace EvvaVik.ZalriNia.Framework.Json {
	public enum JsonValueType {
		Auto,
		Boolean,
		Object,
		Array,
		Number,
		String,
		Raw
	}
}
