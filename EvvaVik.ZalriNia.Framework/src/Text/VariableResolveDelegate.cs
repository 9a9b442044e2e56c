/*
 * Resolves a variable name to text given both a culture and a UI culture.
 */
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Text {
	public delegate string VariableResolveDelegate(string variable, CultureInfo culture, CultureInfo uiCulture);
}
