/*
 * Names two ways of forwarding a request: redirect or transfer.
 */
namespace EvvaVik.ZalriNia.Framework.Web
{
	public enum ForwardType
	{
		Redirect,
		Transfer,
	}
}
