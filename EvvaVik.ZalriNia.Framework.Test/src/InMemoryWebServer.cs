/*
 * Hosts a web application in a WebApplicationHost with its own AppDomain and serves test requests
 * in process instead of over the network. The host is built from the configured virtual and deploy
 * paths, or from a WebApplicationEnvironment whose root path and assembly resolver are applied to
 * the host's AppDomain. Restart builds a replacement host and swaps it in before disposing the old
 * one. Dispose tears down whichever host is current. The internal static helpers create and
 * dispose a host with the same defaults without a server object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;

using EvvaVik.ZalriNia.Framework.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Test
{
    public class InMemoryWebServer : WebServer
    {
        private readonly string virtualPath;
        private readonly string physicalPath;
        private readonly IDictionary<string, object> appDomainData;
        /// <summary>
        /// Null when the server is built by the parameterless constructor; Restart checks this
        /// before setting up an assembly resolver.
        /// </summary>
        private readonly WebApplicationEnvironment environment;
        /// <summary>
        /// Volatile because Restart replaces it, so readers on other threads see the new host once
        /// it is assigned.
        /// </summary>
        private volatile WebApplicationHost webApplicationHost;

        public InMemoryWebServer()
            : this(VirtualPath, DeployPath, CreateHostAppDomainData())
        {
        }

        public InMemoryWebServer(string virtualPath, WebApplicationEnvironment environment)
            : this(virtualPath, environment, CreateHostAppDomainData())
        {
        }

        public InMemoryWebServer(string virtualPath, WebApplicationEnvironment environment, IDictionary<string, object> appDomainData)
        {
            if (virtualPath == null) { throw new ArgumentNullException("virtualPath"); }
            if (environment == null) { throw new ArgumentNullException("environment"); }

            this.virtualPath = virtualPath;
            // appDomainData is not checked and may be null, which is what CreateHostAppDomainData
            // returns when no logger redirect name is configured.
            this.appDomainData = appDomainData;
            this.physicalPath = environment.RootPath;
            this.environment = environment;
            this.webApplicationHost = CreateWebApplicationHost(virtualPath, environment.RootPath, appDomainData);
            // The resolver is attached after the host's AppDomain exists, and Restart repeats this
            // for each replacement host.
            environment.SetupAssemblyResolver(this.webApplicationHost.AppDomain);
        }

        private InMemoryWebServer(string virtualPath, string physicalPath, IDictionary<string, object> appDomainData)
        {
            if (virtualPath == null) { throw new ArgumentNullException("virtualPath"); }
            if (physicalPath == null) { throw new ArgumentNullException("physicalPath"); }

            this.virtualPath = virtualPath;
            this.physicalPath = physicalPath;
            this.appDomainData = appDomainData;
            this.webApplicationHost = CreateWebApplicationHost(virtualPath, physicalPath, appDomainData);
        }

        public WebApplicationHost WebApplicationHost
        {
            get { return this.webApplicationHost; }
        }

        public override HttpWebResponse Request(HttpWebRequest request)
        {
            return this.webApplicationHost.ProcessRequest(request);
        }

        public HttpWebResponse Request(WebApplicationHostRequest request)
        {
            return this.webApplicationHost.ProcessRequest(request);
        }

        public override void Restart()
        {
            WebApplicationHost oldWebApplicationHost = null;
            try
            {
                // The new host is built before the old one is touched. If creation or resolver
                // setup throws, oldWebApplicationHost is still null, the finally disposes nothing,
                // and the running host stays current.
                WebApplicationHost newWebApplicationHost = CreateWebApplicationHost(this.virtualPath, this.physicalPath, this.appDomainData);
                if (this.environment != null)
                {
                    this.environment.SetupAssemblyResolver(newWebApplicationHost.AppDomain);
                }
                oldWebApplicationHost = this.webApplicationHost;
                this.webApplicationHost = newWebApplicationHost;
            }
            finally
            {
                // On success this disposes the host that was just swapped out.
                DisposeWebApplicationHost(oldWebApplicationHost);
            }
        }

        public virtual void UnloadAppDomain()
        {
            this.webApplicationHost.UnloadAppDomain();
        }

        /// <summary>
        /// Builds a host from the configured defaults with no owning server, so the caller must
        /// release it through DisposeWebApplicationHost.
        /// </summary>
        internal static WebApplicationHost CreateWebApplicationHost()
        {
            return CreateWebApplicationHost(VirtualPath, DeployPath, CreateHostAppDomainData());
        }

        internal static void DisposeWebApplicationHost(WebApplicationHost webApplicationHost)
        {
            if (webApplicationHost == null)
            {
                return;
            }

            try
            {
                ((IndefiniteMarshalByRefObject)webApplicationHost).Dispose();
            }
            finally
            {
                // The AppDomain is unloaded even if Dispose throws. Any failure of Unload is
                // swallowed, while an exception from Dispose still propagates after the unload
                // attempt.
                try
                {
                    AppDomain.Unload(webApplicationHost.AppDomain);
                }
                catch (Exception)
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the Close path, which passes disposing as true, tears down the host.
            if (!disposing)
            {
                return;
            }

            DisposeWebApplicationHost(this.webApplicationHost);
        }

        private static Dictionary<string, object> CreateHostAppDomainData()
        {
            string loggerRedirectName = LoggerRedirectName;
            // A null or empty redirect name means no AppDomain data, and null is passed on to the
            // host.
            if (string.IsNullOrEmpty(loggerRedirectName))
            {
                return null;
            }

            // A single entry maps the configured name to UnitTestUtility.Logger.
            return new Dictionary<string, object> { { loggerRedirectName, UnitTestUtility.Logger } };
        }

        private static WebApplicationHost CreateWebApplicationHost(string virtualPath, string physicalPath, IDictionary<string, object> appDomainData)
        {
            return WebApplicationHost.CreateWebApplicationHost(virtualPath, physicalPath, appDomainData);
        }
    }
}
