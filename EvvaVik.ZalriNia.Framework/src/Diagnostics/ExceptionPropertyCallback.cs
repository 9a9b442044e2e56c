/*
 * Callback taking a property name, an index object and a value.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public delegate void ExceptionPropertyCallback(string name, object index, object value);
}
