/*
 * Three rendering modes, numbered 0 to 2: default, browser and client script.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	public enum RenderingMode
	{
		Default = 0,
		Browser = 1,
		ClientScript = 2,
	}
}
