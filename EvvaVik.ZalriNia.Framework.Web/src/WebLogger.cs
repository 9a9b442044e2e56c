using System;
using System.Globalization;
using System.Web;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Web
{
    /// <summary>
    /// The logger of one request: it forwards to a base logger and carries the request counter
    /// that tags the request's trace entries. One instance is kept in the context's items.
    /// </summary>
    public class WebLogger : CascadingLogger
    {
        /// <summary>
        /// GetInstance and SetInstance must share this one static key.
        /// </summary>
        private static readonly NamedObject WebLoggerKey = new NamedObject("ZalriNiaFramework:WebLogger");
        private readonly int counter;

        public WebLogger(ILogger logger, int counter)
            : base(logger)
        {
            this.counter = counter;
        }

        public int Counter
        {
            get { return counter; }
        }

        /// <summary>
        /// The logger of the current request, or null outside a request or before one is set.
        /// </summary>
        public static ILogger GetInstance()
        {
            HttpContext context = HttpContext.Current;
            return context == null ? null : GetInstance(context);
        }

        public static ILogger GetInstance(HttpContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            return context.Items[WebLoggerKey] as ILogger;
        }

        public static void SetInstance(HttpContext context, ILogger logger)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            context.Items[WebLoggerKey] = logger;
        }

        /// <summary>
        /// Writes without the enabled check, for callers that have made it already.
        /// </summary>
        public void WarningDirect(int id, string message)
        {
            PrintWarning(id, message);
        }

        /// <summary>
        /// Writes without the enabled check, for callers that have made it already.
        /// </summary>
        public void InformationDirect(LoggingTargets targets, int id, string message)
        {
            PrintInformation(targets, id, message);
        }

        /// <summary>
        /// Appends the type, message, properties and stack trace of the exception and of each
        /// inner exception, outermost first, as the server's own log entries have them.
        /// </summary>
        public static void CollectException(MultilineTraceStringBuilder builder, Exception exception)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");

            Hosting.WebApplicationServer.CollectException(builder, exception);
        }

        /// <summary>
        /// Appends what identifies the request. A not-found case gets the request line and the
        /// client only; otherwise the client's headers, the handler and the response status follow.
        /// </summary>
        public static void CollectContextInfo(MultilineTraceStringBuilder builder, HttpContext context, HttpRequest request, HttpResponse response, bool is404)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");

            if (request != null)
            {
                builder.Append("Request", request.HttpMethod + " " + request.RawUrl);
                builder.Append("UserHostAddress", request.UserHostAddress);
                if (!is404)
                {
                    builder.Append("UserAgent", request.UserAgent);
                    builder.Append("UrlReferrer", request.Headers["Referer"]);
                }
            }
            if (is404)
                return;
            if (context != null && context.CurrentHandler != null)
                builder.Append("CurrentHandler", context.CurrentHandler.GetType().FullName);
            if (response != null)
                builder.Append("Response", response.StatusCode.ToString(CultureInfo.InvariantCulture) + " " + response.StatusDescription);
        }
    }
}
