using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
    /// <summary>
    /// An ASP.NET application in its own application domain. The instance lives in that domain;
    /// callers hold a proxy to it.
    /// </summary>
    public sealed class WebApplicationHost : IndefiniteMarshalByRefObject, IWebApplication, IRegisteredObject
    {
        /// <summary>
        /// Created by ApplicationHost inside the new domain, which registers it with the hosting
        /// environment so that a shutdown raises Stop.
        /// </summary>
        public WebApplicationHost()
        {
            HostingEnvironment.RegisterObject(this);
            // Mono registers objects only for hosts made by its ApplicationManager, so the unload
            // of the domain raises Stop as well.
            AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
        }

        public event WebApplicationStopEventHandler Stop;

        public AppDomain AppDomain
        {
            get { return AppDomain.CurrentDomain; }
        }

        public string ApplicationId
        {
            get { return HttpRuntime.AppDomainAppId; }
        }

        public string VirtualPath
        {
            get { return HttpRuntime.AppDomainAppVirtualPath; }
        }

        public string PhysicalPath
        {
            get { return HttpRuntime.AppDomainAppPath; }
        }

        /// <summary>
        /// Only Windows has process tokens; elsewhere this is zero.
        /// </summary>
        public IntPtr ProcessToken
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? WindowsIdentity.GetCurrent().Token : IntPtr.Zero; }
        }

        public string ProcessUser
        {
            get { return WindowsIdentity.GetCurrent().Name; }
        }

        /// <summary>
        /// Creates the application's domain for the site folder, creates the host in it and puts
        /// the given entries into the domain's data.
        /// </summary>
        public static WebApplicationHost CreateWebApplicationHost(string virtualPath, string physicalPath, IDictionary<string, object> appDomainData)
        {
            WebApplicationHost host = (WebApplicationHost)ApplicationHost.CreateApplicationHost(typeof(WebApplicationHost), virtualPath, physicalPath);
            if (appDomainData != null)
            {
                host.SetAppDomainData(new Dictionary<string, object>(appDomainData));
            }
            return host;
        }

        /// <summary>
        /// Returns once the response has ended, even when ASP.NET finishes the request on another
        /// thread.
        /// </summary>
        public void ProcessRequest(IWebWorkerConnection connection)
        {
            using (ConnectionWorkerRequest workerRequest = new ConnectionWorkerRequest(this, connection))
            {
                HttpRuntime.ProcessRequest(workerRequest);
                workerRequest.EndOfRequestHandle.WaitOne();
            }
        }

        public HttpWebResponse ProcessRequest(HttpWebRequest request)
        {
            return ProcessRequest(new WebApplicationHostRequest(request));
        }

        public HttpWebResponse ProcessRequest(WebApplicationHostRequest request)
        {
            HttpWebWorkerRequest workerRequest = new HttpWebWorkerRequest(this, request);
            HttpRuntime.ProcessRequest(workerRequest);
            return workerRequest.Response;
        }

        public void UnloadAppDomain()
        {
            HttpRuntime.UnloadAppDomain();
        }

        void IRegisteredObject.Stop(bool immediate)
        {
            try
            {
                WebApplicationStopEventHandler handler = Stop;
                if (handler != null)
                {
                    handler(this, new WebApplicationStopEventArgs(ApplicationId, immediate, HostingEnvironment.ShutdownReason));
                }
            }
            finally
            {
                // The second call, with immediate set, is the last chance to unregister.
                if (immediate)
                {
                    HostingEnvironment.UnregisterObject(this);
                    AppDomain.CurrentDomain.DomainUnload -= OnDomainUnload;
                }
            }
        }

        private void OnDomainUnload(object sender, EventArgs e)
        {
            ((IRegisteredObject)this).Stop(true);
        }

        private void SetAppDomainData(IDictionary<string, object> appDomainData)
        {
            foreach (KeyValuePair<string, object> pair in appDomainData)
            {
                AppDomain.CurrentDomain.SetData(pair.Key, pair.Value);
            }
        }
    }
}
