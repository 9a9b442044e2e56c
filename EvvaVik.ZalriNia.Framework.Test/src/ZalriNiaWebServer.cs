using System.Diagnostics;
using System.Net;
using global::EvvaVik.ZalriNia.Framework.Collection;
using global::EvvaVik.ZalriNia.Framework.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Provides a web server implementation based on the ZalriNia web application servers.
    /// </summary>
    public class ZalriNiaWebServer : WebServer
    {
        /// <summary>
        /// Listens on every local address with port 0, so the system picks a free port; read Port
        /// to learn which one.
        /// </summary>
        private readonly WebApplicationServer webApplicationServer;
        private readonly object syncRoot = new object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile WebApplicationHost webApplicationHost;

        /// <summary>
        /// Initializes a zalriNia web access server.
        /// </summary>
        public ZalriNiaWebServer()
        {
            // Initializes the web application server with a specific web application host.
            webApplicationServer = new WebApplicationServer(IPAddress.Any, 0);
            // A host is created here so requests work before any Restart; Restart later replaces
            // it.
            webApplicationHost = InMemoryWebServer.CreateWebApplicationHost();
            webApplicationServer.WebApplications.Add(webApplicationHost);
        }

        /// <summary>
        /// Gets the web application server that manages the web application.
        /// </summary>
        /// <value>A <see cref="WebApplicationServer"/> managing the web application hosting the web services.</value>
        public WebApplicationServer WebApplicationServer => webApplicationServer;

        /// <summary>
        /// Gets the web application that hosts the web services.
        /// </summary>
        /// <value>A <see cref="WebApplicationHost"/> hosting the web services.</value>
        public WebApplicationHost WebApplicationHost => webApplicationHost;

        /// <summary>
        /// Gets the listening port formt he web server.
        /// </summary>
        /// <value>An integer number representing the listening port of the web server.</value>
        protected override int Port => webApplicationServer.EndPoints[0].Port;

        /// <summary>
        /// Executes the specified request and returns the corresponding response.
        /// </summary>
        /// <param name="request">An <see cref="System.Net.HttpWebRequest"/> representing the request.</param>
        /// <returns>An <see cref="System.Net.HttpWebResponse"/> representing the corresponding response.</returns>
        public override HttpWebResponse Request(HttpWebRequest request)
        {
            // GetResponse throws WebException for error status codes, so callers see failures as
            // exceptions rather than as a response.
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Restarts the web server.
        /// </summary>
        public override void Restart()
        {
            // Kept outside the lock so the old host is disposed in the finally block even if
            // creating or registering the new one throws.
            WebApplicationHost oldWebApplicationHost = null;

            try
            {
                lock (syncRoot)
                {
                    // The new host is built before the old one is removed, so a failed creation
                    // leaves the current host registered.
                    var tempWebApplicationHost = InMemoryWebServer.CreateWebApplicationHost();

                    if (webApplicationHost != null)
                    {
                        oldWebApplicationHost = webApplicationHost;
                        webApplicationServer.WebApplications.Remove(oldWebApplicationHost);
                    }

                    // Assigned inside the lock; the field is volatile so readers outside the lock
                    // see the new host at once.
                    webApplicationHost = tempWebApplicationHost;
                    webApplicationServer.WebApplications.Add(tempWebApplicationHost);
                }
            }
            finally
            {
                // Disposal runs outside the lock, and runs with null when there was no previous
                // host.
                InMemoryWebServer.DisposeWebApplicationHost(oldWebApplicationHost);
            }
        }

        #region IDisposable Overrides

        /// <summary>
        /// Releases the managed and unmanaged resources used the current instance of the <see cref="ZalriNiaWebServer"/> class.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; otherwise, <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the server and host; the finalizer path
            // leaves them alone.
            if (!disposing)
                return;

            try
            {
                webApplicationServer.Dispose();
            }
            finally
            {
                // Runs even when disposing the server throws, so the current host is always
                // released.
                InMemoryWebServer.DisposeWebApplicationHost(webApplicationHost);
            }
        }

        #endregion IDisposable Overrides
    }
}
