using System;

namespace EvvaVik.ZalriNia.Framework.Tests
{
    // Runs a callback in a domain of its own, with the given base folder and configuration file.
    internal static class TestDomain
    {
        // Gives what the callback left in the domain's data as "result".
        internal static string Run(string applicationBase, string configurationFile, CrossAppDomainDelegate callBack)
        {
            AppDomain domain = AppDomain.CreateDomain(callBack.Method.Name, null, new AppDomainSetup { ApplicationBase = applicationBase, ConfigurationFile = configurationFile });
            try
            {
                domain.DoCallBack(callBack);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
