/*
 * Names two resource sources: an assembly resource or a file.
 */
namespace EvvaVik.ZalriNia.Framework.Web.Configuration
{
	public enum ResourceType
	{
		AssemblyResource,
		File,
	}
}
