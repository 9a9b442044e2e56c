/*
 * Autocomplete value modes: a single value (0) or multiple values (1).
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	public enum AutocompleteValueMode
	{
		Single = 0,
		Multiple = 1,
	}
}
