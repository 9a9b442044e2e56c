/*
 * Assembly marker that the default variable resolver looks for among loaded assemblies.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Web
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class WebApplicationAttribute : Attribute
    {
    }
}
