/*
 * Contract for a writer filter that can be switched off on demand.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI
{
	public interface IHtmlTextWriterFilter
	{
		void DisableFilter();
	}
}
