/*
 * Registers an embedded GIF as a web resource of type image/gif, keeping its manifest name in one
 * constant shared with the attribute.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Reflection;

[assembly: WebResource(EvvaVik.ZalriNia.Framework.Web.UI.ImageUtility.ConfirmIconResourceName, "image/gif")]

namespace EvvaVik.ZalriNia.Framework.Web.UI
{
	internal static class ImageUtility
	{
		internal const string ConfirmIconResourceName = "EvvaVik.ZalriNia.Framework.Web.Resources.Image.UIConfirm.gif";
	}
}
