/*
 * Builds one multicast variable resolver when the type is first initialized and shares it for the
 * rest of the AppDomain's life. The resolver combines app settings, process, date-time,
 * environment and special-folder resolvers, plus an assembly resolver when one is found.
 */
using System;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Text;

namespace EvvaVik.ZalriNia.Framework.Web
{
    internal static class VariableStringUtility
    {
        private static readonly VariableResolveDelegate DefaultResolverInstance = InitializeDefaultResolver();

        internal static VariableResolveDelegate DefaultResolver
        {
            get { return DefaultResolverInstance; }
        }

        private static VariableResolveDelegate InitializeDefaultResolver()
        {
            // Combining them with + sets the order of the delegate's invocation list.
            VariableResolveDelegate resolveDelegate = AppSettingsVariableResolver.Default +
                                                       ProcessVariableResolver.Default +
                                                       DateTimeVariableResolver.Default +
                                                       EnvironmentVariableResolver.Default +
                                                       SpecialFolderVariableResolver.Default;

            // Only the first loaded assembly that carries WebApplicationAttribute gets a resolver,
            // and assemblies loaded after this scan are never included.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (Attribute.IsDefined(assembly, typeof (WebApplicationAttribute)))
                {
                    resolveDelegate += new AssemblyVariableResolver(assembly);
                    break;
                }
            }

            return resolveDelegate;
        }
    }
}
