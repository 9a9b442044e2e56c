/*
 * Signature for handlers of the Stop event of IWebApplication.
 */
namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	public delegate void WebApplicationStopEventHandler(object sender, WebApplicationStopEventArgs e);
}
