/*
 * Any class's inherited public ToString already satisfies this redeclared member.
 */
namespace EvvaVik.ZalriNia.Framework.Json {
	public interface IJsonRawValue {
		new string ToString();
	}
}
