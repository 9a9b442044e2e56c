/*
 * Passes the service name, the raw arguments and a logger named after the service to the base
 * class's Run. Run acts on the first argument, and its result becomes the process exit code. The
 * two overrides supply the service instance to run and the usage text.
 */
using System;
using System.IO;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.ServiceProcess;

namespace EvvaVik.ZalriNia.Framework.Example
{
    /// <summary>
    /// Runs <see cref="WebSiteService"/> as a service, in debug mode with the service control dialog, or
    /// installs and uninstalls it, by the first argument.
    /// </summary>
    public class Program : ServiceProgramBase
    {
        private const string ServiceName = "ExampleService";

        public static int Main(string[] args)
        {
            // Run's result is cast to int, so its numeric value is what the process returns.
            return (int)new Program().Run(ServiceName, args, new LoggingHelper(ServiceName));
        }

        protected override IService CreateService(ServiceContext context)
        {
            return new WebSiteService(context);
        }

        protected override void PrintUsage()
        {
            // Only the file name of the running assembly is shown, so the usage text reads the
            // same wherever the program is installed.
            var exe = Path.GetFileName(typeof(Program).Assembly.Location);
            Console.WriteLine("Usage:");
            Console.WriteLine("  mono-service {0}         run as a service (SIGTERM stops it)", exe);
            Console.WriteLine("  mono {0} debug [--start] [--arguments=ARGS] [--exit]", exe);
            Console.WriteLine("                                 run with the service control dialog");
            Console.WriteLine("  mono {0} install [--name=NAME] ...   install the service", exe);
            Console.WriteLine("  mono {0} uninstall [--name=NAME] ... uninstall the service", exe);
            Console.WriteLine("  mono {0} help|COMMAND help   print this or a command's options", exe);
        }
    }
}
