/*
 * Turns unhandled errors on service requests into a JSON error response, and can reset a private
 * flag on the forms authentication module during authentication. Init looks for a
 * FormsAuthenticationModule among the application's modules. It hooks AuthenticateRequest only
 * when that module and the reflected bool field both exist, and it always hooks Error. On Error,
 * the handler works out an HTTP status and a service status from the exception, clears the
 * response but keeps the configured headers, writes the body from GetResponseData, logs it through
 * the handler's logger and clears the server error. Subclasses choose which requests and status
 * codes get an answer by overriding the CanRespond overloads.
 */
using System;
using System.Reflection;
using System.Configuration;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.Globalization;
using System.Web;
using System.Web.Security;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Web.Handlers;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Modules
{
    public class ServiceErrorHandlerModule : IHttpModule
    {
        /// <summary>
        /// Looked up once per AppDomain; it is null when the field is missing or isn't a bool, and
        /// then the AuthenticateRequest hook is never added.
        /// </summary>
        private static readonly FieldInfo FormsAuthenticationModuleOnEnterCalledField = InitializeFormsAuthenticationModuleOnEnterCalledField();
        /// <summary>
        /// Set by every Init call and never reset; volatile so that other threads reading
        /// Registered see the write.
        /// </summary>
        private static volatile bool registered;

        /// <summary>
        /// Holds the last cast result from Init, so it stays null when no FormsAuthenticationModule
        /// is registered.
        /// </summary>
        private FormsAuthenticationModule formsAuthenticationModule;


        public ServiceErrorHandlerModule()
		{
		}


        internal static bool Registered
        {
            get { return registered; }
        }

        public static void MarkNeedAuthorization(HttpContext context)
        {
            context.Items[Utility.NeedAuthorizationKey] = true;
        }


        #region IHttpModule 成员

        public void Init(HttpApplication context)
        {
            // The scan stops at the first FormsAuthenticationModule; without the reflected field,
            // no scan is done at all.
            if (FormsAuthenticationModuleOnEnterCalledField != null)
                for (int index = 0; index < context.Modules.Count; index++)
                    if ((formsAuthenticationModule = context.Modules[index] as FormsAuthenticationModule) != null)
                    {
                        context.AuthenticateRequest += AuthenticateRequestHandler;
                        break;
                    }
            context.Error += ErrorHandler;
            registered = true;
        }

        public void Dispose()
        {
        }

        #endregion


        /// <summary>
        /// By default only requests whose handler is a JsonServiceHandler are answered; both event
        /// handlers check this first.
        /// </summary>
        protected virtual bool CanRespond(HttpContext context)
        {
            return context.Handler is Handlers.JsonServiceHandler;
        }

        /// <summary>
        /// Checked after the status is resolved; returning false leaves the response untouched and
        /// the error uncleared.
        /// </summary>
        protected virtual bool CanRespond(HttpStatusCode httpStatusCode)
        {
            return true;
        }

        /// <summary>
        /// Override this to shape the body; the default uses only the numeric service status and
        /// the message, not the exception.
        /// </summary>
        protected virtual string GetResponseData(HttpContext context, ServiceErrorStatus serviceErrorStatus, string serviceErrorMessage, Exception exception)
        {
            return Utility.GetJsonServiceDefaultResponse((int)serviceErrorStatus, serviceErrorMessage);
        }

        private static FieldInfo InitializeFormsAuthenticationModuleOnEnterCalledField()
        {
            FieldInfo field = typeof(FormsAuthenticationModule).GetField("_fOnEnterCalled", BindingFlags.NonPublic | BindingFlags.Instance);
            // A missing or non-bool field logs warning 5321 and returns null, so type
            // initialization doesn't fail.
            if (field == null || field.FieldType != typeof(bool))
            {
                Logging.Service.Warning(5321, Resources.Log_Service_ServiceErrorHandlerModule_OnEnterCalledFieldNotFound);
                return null;
            }
            return field;
        }

        /// <summary>
        /// Copies each configured header found on the response, with every value of a multi-valued
        /// header. It returns null when no headers are configured, none are present, or the host
        /// can't read response headers.
        /// </summary>
        private static NameValueCollection SaveKeepResponseHeaders(HttpResponse response)
        {
            NameElementCollection collection = WebManager.Configuration.ServiceErrorHandler.KeepResponseHeaders;
            if (collection.Count == 0)
                return null;
            NameValueCollection headers;
            try
            {
                // HttpResponse.Headers throws PlatformNotSupportedException outside the IIS
                // integrated pipeline.
                headers = response.Headers;
            }
            catch (PlatformNotSupportedException)
            {
                return null;
            }
            NameValueCollection keepHeaders = null;
            foreach (NameElement element in collection)
            {
                string key = element.Name;
                string[] values = headers.GetValues(key);
                if (values != null)
                {
                    // Created lazily, so a response with none of the configured headers yields
                    // null and nothing is restored.
                    if (keepHeaders == null)
                        keepHeaders = new NameValueCollection(headers.Count);
                    for (int index = 0; index < values.Length; index++)
                        keepHeaders.Add(key, values[index]);
                }
            }
            return keepHeaders;
        }

        private static void RestoreKeepResponseHeaders(HttpResponse response, NameValueCollection keepHeaders)
        {
            if (keepHeaders == null)
                return;
            // Runs after ClearHeaders, so the saved headers are the only ones kept from the failed
            // response.
            response.Headers.Add(keepHeaders);
        }


        #region 事件处理程序

        private void ErrorHandler(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            // Requests this module can't answer are left to other error handling, and their error
            // isn't cleared.
            if (context == null || !CanRespond(context))
                return;
            bool ok = false;
            try
            {
                Exception lastException = context.Error ?? context.Server.GetLastError();
                if (lastException == null)
                    return;
                // Response.End aborts the thread by design, so it isn't reported as a service
                // error.
                if (WebDebugging.IsResponseEndException(lastException))
                    return;
                HttpResponse response = context.Response;
                // Nothing is written to a disconnected client, and ok stays false, so the error is
                // kept.
                if (!response.IsClientConnected)
                    return;
                HttpStatusCode statusCode;
                ServiceErrorStatus serviceErrorStatus;
                string serviceErrorMessage;
                Utility.ResolveResponseStatus(context, lastException, out statusCode, out serviceErrorStatus, out serviceErrorMessage);
                if (!CanRespond(statusCode))
                    return;
                string statusDescription = HttpWorkerRequest.GetStatusDescription((int)statusCode);
                string responseDataString = null;
                try
                {
                    // Set before any response work, so the error is cleared even if building or
                    // writing the response throws.
                    ok = true;
                    NameValueCollection keepHeaders = SaveKeepResponseHeaders(response);
                    // Removes whatever the failed handler had already written, both headers and
                    // partial output.
                    response.ClearHeaders();
                    response.ClearContent();
                    RestoreKeepResponseHeaders(response, keepHeaders);
                    response.StatusCode = (int)statusCode;
                    response.StatusDescription = statusDescription;
                    response.ContentType = "application/json";
                    response.Charset = Encoding.UTF8.WebName;
                    response.ContentEncoding = Encoding.UTF8;
                    response.Cache.SetCacheability(HttpCacheability.NoCache);
                    // A past expiry together with NoCache stops clients and proxies from reusing
                    // the error response.
                    response.Cache.SetExpires(new DateTime(1970, 1, 1, 0, 0, 0));
                    response.Cache.SetValidUntilExpires(true);
                    responseDataString = GetResponseData(context, serviceErrorStatus, serviceErrorMessage, lastException);
                    byte[] responseData = Encoding.UTF8.GetBytes(responseDataString);
                    // The length counts UTF-8 bytes, not characters: {"m":"é"} has 9 characters
                    // but 10 bytes.
                    response.AppendHeader("Content-Length", responseData.Length.ToString("0", CultureInfo.InvariantCulture));
                    response.OutputStream.Write(responseData, 0, responseData.Length);
                    response.OutputStream.Flush();
                }
                finally
                {
                    // Runs in finally, so the response is logged even if writing failed;
                    // responseDataString is still null if GetResponseData never returned.
                    IWebHandler webHandler = context.Handler as IWebHandler;
                    if (webHandler != null)
                    {
                        ILogger logger = webHandler.Logger;
                        if (logger != null)
                            WebDebugging.LogResponse(logger, context.Response, responseDataString);
                    }
                }
            }
            finally
            {
                // Clearing the error stops ASP.NET's own error page from replacing the JSON just
                // written.
                if (ok)
                    context.Server.ClearError();
            }
        }

        private void AuthenticateRequestHandler(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            if (context == null || !CanRespond(context))
                return;
            // Resets the reflected bool on the forms authentication module, only for requests this
            // module can answer.
            FormsAuthenticationModuleOnEnterCalledField.SetValue(formsAuthenticationModule, false);
        }

        #endregion
    }
}
