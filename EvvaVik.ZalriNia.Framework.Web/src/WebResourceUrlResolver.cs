/*
 * Delegate that maps a resource type and name to a URL string.
 */
namespace EvvaVik.ZalriNia.Framework.Web
{
	using System;

	public delegate string WebResourceUrlResolver(Type resourceType, string resourceName);
}
