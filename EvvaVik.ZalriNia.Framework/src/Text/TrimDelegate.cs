/*
 * Internal signature mapping one string to another string.
 */
namespace EvvaVik.ZalriNia.Framework.Text {
	internal delegate string TrimDelegate(string value);
}
