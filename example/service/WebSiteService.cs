/*
 * Serves a folder as a web site while the service runs. The worker loop blocks on service
 * commands. On a start request it builds an application host and a server from three appSettings,
 * and it leaves on a stop or shutdown request. The finally block then disposes the server, then
 * the host, and unloads the host's application domain. This clean-up also runs when reading or
 * parsing a setting throws partway through a start.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.ServiceProcess;
using EvvaVik.ZalriNia.Framework.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Example
{
    /// <summary>
    /// Serves the site folder named by the appSettings (site.path, server.address, server.port) with
    /// the framework's web server while the service runs.
    /// </summary>
    public class WebSiteService : Service
    {
        public WebSiteService(ServiceContext context)
            : base(context)
        {
        }

        protected override int ServiceWorkerMethod(string[] args)
        {
            WebApplicationServer server = null;
            WebApplicationHost host = null;
            try
            {
                ServiceCommand command;
                // Timeout.Infinite makes each wait block until a command arrives; the loop ends as
                // soon as the status is anything but Success.
                while (GetServiceCommand(Timeout.Infinite, out command) == ServiceCommandStatus.Success)
                {
                    switch (command.ServiceCommandType)
                    {
                        case ServiceCommandType.StartRequest:
                            var settings = ConfigurationLoader.AppSettings;
                            var sitePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(WebSiteService).Assembly.Location), settings["site.path"]));
                            host = WebApplicationHost.CreateWebApplicationHost("/", sitePath, null);
                            // IPAddress.Parse and int.Parse throw on a missing or malformed
                            // setting, and the finally block then disposes whatever was already
                            // created.
                            server = new WebApplicationServer(IPAddress.Parse(settings["server.address"]), int.Parse(settings["server.port"]));
                            server.WebApplications.Add(host);
                            // The URL in the log line is built from the server's first end point.
                            Context.Logger.Information(1, "Serving {0} at http://{1}/", sitePath, server.EndPoints[0]);
                            break;
                        case ServiceCommandType.StopRequest:
                        case ServiceCommandType.ShutdownRequest:
                            // The stop is answered once this method returns.
                            return 0;
                    }
                    // Only commands that fell through the switch get here, since stop and shutdown
                    // have already returned.
                    command.Notify(ServiceCommandResponse.Completed);
                }
                return 0;
            }
            finally
            {
                // The server is disposed before the host that it serves.
                if (server != null)
                {
                    server.Dispose();
                }
                if (host != null)
                {
                    ((IDisposable)host).Dispose();
                    // The host is disposed before its application domain is unloaded.
                    AppDomain.Unload(host.AppDomain);
                }
            }
        }
    }
}
