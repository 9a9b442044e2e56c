/*
 * Static entry point for the web framework: it holds the web configuration section, returns named
 * connections, and numbers requests. The section is loaded once at type load, and a default
 * WebSection is used when none is configured, so Configuration is never null. PrepareCounter gives
 * each request one number and stores it in the request for later calls.
 */
using System.Security.Principal;
using System.Threading;
using System.Web;

using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Properties;

using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.Web
{
    public static class WebManager
    {
        private static readonly WebSection ConfigurationInstance = InitializeConfiguration();
        private static int globalCounter;

        public static WebSection Configuration
        {
            get
            {
                return ConfigurationInstance;
            }
        }

        public static ICommonDbConnection GetConnection(string connectionName)
        {
            return GetConnection(connectionName, null);
        }

        internal static ICommonDbConnection GetConnection(string connectionName, object handlerObject)
        {
            // An unknown name throws ArgumentException instead of returning null; handlerObject is
            // passed on to the connection element.
            ConnectionElement connectionElement = Configuration.Connections[connectionName];
            if (connectionElement == null)
                throw new ArgumentException(Utility.Format(Resources.Argument_WebManager_ConnectionElementNotFound, connectionName), "connectionName");

            return connectionElement.GetConnection(handlerObject);
        }

        /// <summary>
        /// The first call in a request takes the next global number; later calls in the same
        /// request return the stored one. Outside a request, each call takes a new number.
        /// Interlocked keeps the numbers distinct across threads, and they wrap around to negative
        /// values after int.MaxValue.
        /// </summary>
        internal static int PrepareCounter()
        {
            HttpContext context = HttpContext.Current;
            int identity;
            if (context != null && RequestIdentity.GetInstance(context, out identity))
                return identity;

            identity = Interlocked.Increment(ref globalCounter);
            if (context != null)
                RequestIdentity.SetInstance(context, identity);

            return identity;
        }

        private static WebSection InitializeConfiguration()
        {
            // The section is not required: a missing section gives a default-constructed
            // WebSection.
            return ConfigurationLoader.GetSection<WebSection>(WebSection.SectionName, false) ?? new WebSection();
        }
    }
}
