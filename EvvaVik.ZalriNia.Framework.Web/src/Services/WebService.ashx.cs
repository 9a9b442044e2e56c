/*
 * An empty ASMX web service class with only a default constructor.
 */
using System.Web;
using System.Web.Services;


namespace EvvaVik.ZalriNia.Framework.Web.Services
{
	public class WebService : System.Web.Services.WebService
	{
		public WebService()
		{
		}
			
	}
}
