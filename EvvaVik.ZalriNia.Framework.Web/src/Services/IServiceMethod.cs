/*
 * Contract for work run against an HTTP context and a logger that returns an object.
 */
using System.Web;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Web.Services
{
	public interface IServiceMethod
	{
		object Execute(HttpContext context, ILogger logger);
	}
}
