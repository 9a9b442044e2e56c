/*
 * Logs unhandled exceptions from two sources: the AppDomain's UnhandledException event, subscribed
 * once per AppDomain by the first Init, and each HttpApplication's Error event, subscribed by
 * every module instance for its own application. Both handlers lead into HandleError. That method
 * either takes the AppDomain path, which logs at error level, or the request path. The request
 * path classifies the exception as fatal (warning), non-fatal (information) or ignored, adds
 * request, response and status details, and writes through the current handler's logger when it
 * has one. Static fields shared by all instances hold the AppDomain subscription flag, the
 * application id and a one-shot counter for AppDomain errors.
 */
using System;
using System.Web;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Security.Principal;
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.Web.Modules
{
    /// <summary>
    /// 未处理异常模块。
    /// <para>记录由 <see cref="AppDomain"/> 引发的未处理异常（以错误级别记录），以及由 <see cref="HttpApplication"/> 引发的未处理异常：对于致命的异常以警告级别记录，对于非致命异常以信息级别记录。</para>
    /// </summary>
    /// <remarks>
    /// 该模块在初始化时注册 <see cref="HttpApplication.Error"/> 事件和 <see cref="AppDomain.UnhandledException"/> 事件。
    /// 之后无论是否调用 <see cref="HttpApplication.CompleteRequest"/> 方法，
    /// 在向客户端发送响应之前都会发生 <see cref="HttpApplication.Error"/> 事件，该事件的发送者就是 <see cref="HttpApplication"/>。
    /// 但如果没有任何请求，无论是否调用 <see cref="HttpApplication.CompleteRequest"/>，则不会发生该类型事件。
    /// 如果使用了自定义错误处理程序（任意一种方式：<see cref="HttpApplication.Error"/>、<see cref="HttpServerUtility.ClearError"/>、
    /// <see cref="HttpServerUtility.Transfer(String)"/>、<see cref="HttpServerUtility.Execute(String)"/>），则不会发生该类型事件。
    /// 如果某一 <see cref="IHttpHandler"/> 没有捕获或无法处理 <see cref="AppDomain.UnhandledException"/> 事件发送者引发的异常，则发生该类型事件，该事件的发送者是 <see cref="AppDomain"/>。
    /// </remarks>
    public class UnhandledExceptionModule : IHttpModule
    {
        #region 字段
        /// <summary>
        /// Null when the non-public framework method is missing; the logger then falls back to
        /// the HttpException's own code, or 500.
        /// </summary>
        private static readonly MethodInfo HttpExceptionGetHttpCodeForExceptionMethod = InitializeHttpExceptionGetHttpCodeForExceptionMethod();
        /// <summary>
        /// Set by Init and used by ErrorHandler and the request logging path to reach the current
        /// context; Dispose clears it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HttpApplication httpApplication;
        #endregion

        #region 构造方法
        /// <summary>
        /// 初始化<see cref="UnhandledExceptionModule"/>类的一个新实例。
        /// </summary>
        public UnhandledExceptionModule()
        {
        }
        #endregion

        #region 属性
        /// <summary>
        /// 获取正在处理请求的应用程序 URL 标识符。
        /// </summary>
        protected string ApplicationId
        {
            get
            {
                // Static, so every module instance reports the value read by whichever Init first
                // succeeded in this AppDomain; null before that, or if the stored data is not a
                // string.
                return UnhandledExceptionModule.applicationId;
            }
        }

        /// <summary>
        /// 获取关联的 <see cref="HttpApplication"/> 对象。
        /// </summary>
        protected HttpApplication Application
        {
            get 
            { 
                return this.httpApplication; 
            }
        }
        #endregion

        #region 方法
        public void Dispose()
        {
            this.Dispose(true);
        }

        public void Init(HttpApplication context)
        {
            // Double-checked lock: the outer test skips the lock once the flag is set, and the
            // inner test stops two concurrent Init calls from both subscribing to the AppDomain
            // event.
            if (!UnhandledExceptionModule.appDomainInitialized)
            {
                lock (UnhandledExceptionModule.SyncRoot)
                {
                    if (!UnhandledExceptionModule.appDomainInitialized)
                    {
                        AppDomain appDomain = AppDomain.CurrentDomain;
                        try
                        {
                            // If the AppDomain is unloading, Init returns here without subscribing
                            // to either event or storing the application, and the flag stays false
                            // so a later Init tries again.
                            UnhandledExceptionModule.applicationId = appDomain.GetData(".appId") as string;
                        }
                        catch (AppDomainUnloadedException)
                        {
                            // Nothing to initialize
                            return;
                        }
                        // The handler is bound to this instance, but on the AppDomain path
                        // HandleError only calls static logging, so it serves every application in
                        // the AppDomain.
                        appDomain.UnhandledException += this.UnhandledExceptionHandler;
                        UnhandledExceptionModule.appDomainInitialized = true;
                    }
                }
            }
            this.httpApplication = context;
            // Every instance subscribes to its own application's Error event, whatever the state
            // of the AppDomain flag.
            context.Error += this.ErrorHandler;
        }

        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
        /// </summary>
        /// <param name="disposing">如果为<b>true</b>，则释放托管和非托管资源；否则仅释放非托管资源。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed cleanup is done, so a call with false has no effect.
            if (!disposing)
            {
                return;
            }

            // Unsubscribes this instance's handler and clears the shared flag, so the next Init in
            // the AppDomain subscribes again.
            if (UnhandledExceptionModule.appDomainInitialized)
            {
                lock (UnhandledExceptionModule.SyncRoot)
                {
                    if (UnhandledExceptionModule.appDomainInitialized)
                    {
                        AppDomain appDomain = AppDomain.CurrentDomain;
                        appDomain.UnhandledException -= this.UnhandledExceptionHandler;
                        UnhandledExceptionModule.appDomainInitialized = false;
                    }
                }
            }
            if (this.httpApplication != null)
            {
                // The finally clears the application reference even if removing the handler
                // throws.
                try
                {
                    this.httpApplication.Error -= this.ErrorHandler;
                }
                finally
                {
                    this.httpApplication = null;
                }
            }
        }

        /// <summary>
        /// 将指定的异常记录到日志中。
        /// </summary>
        /// <param name="sender">事件的发送者。</param>
        /// <param name="exception">引发错误的异常。</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK.")]
        protected virtual void HandleError(object sender, Exception exception)
        {
            try
            {
                // Only AppDomain-sourced calls use the static path; any other sender is treated as
                // coming from this module's application.
                if (sender is AppDomain)
                {
                    LoggingForAppDomain(exception);
                }
                else
                {
                    LoggingForHttpApplication(httpApplication.Context, exception);
                }
            }
            catch (Exception loggingException)
            {
                // If logging itself fails, the time, the logging failure and the original
                // exception go to Trace, and any error there is swallowed so the handler never
                // throws.
                InvokeIgnoreException(
                    delegate()
                    {
                        Trace.WriteLine(DateTime.Now);
                        Trace.WriteLine(loggingException);
                        Trace.WriteLine(exception);
                    });
            }
        }
        #endregion

        #region 私有方法
        private static MethodInfo InitializeHttpExceptionGetHttpCodeForExceptionMethod()
        {
            // Looks for a static non-public GetHttpCodeForException(Exception) on HttpException;
            // the result is null when no such overload exists.
            return typeof(HttpException).GetMethod("GetHttpCodeForException", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Exception) }, null);
        }

        private static void LoggingForAppDomain(Exception exception)
        {
            // The header carries the collected message chain; the record uses counter 0 and false
            // as the last constructor argument, and is written at error level with event id 5001
            // with no classification step.
            MultilineTraceStringBuilder builder = new MultilineTraceStringBuilder(Resources.Log_Error_UnhandledExceptionModule_AppDomainTraceTag, 0,
                Utility.Format(Resources.Log_Error_UnhandledExceptionModule_AppDomainErrorHeader, CollectMessage(exception)), false);

            if (UnhandledExceptionModule.applicationId != null)
            {
                builder.Append("ApplicationId", UnhandledExceptionModule.applicationId);
            }
            builder.Append("IsFinalizingForUnload", AppDomain.CurrentDomain.IsFinalizingForUnload());
            WebLogger.CollectException(builder, exception);
            Logging.Error.Error(5001, builder.ToString());
        }

        private static void LoggingForHttpApplication(HttpContext context, Exception exception)
        {
            // Exceptions that WebDebugging recognises as coming from ending the response are not
            // logged.
            if (WebDebugging.IsResponseEndException(exception))
            {
                return;
            }

            //
            // Fatal Exception	    : Logger.Warning
            // Non Fatal Exception  : Logger.Information
            //

            IWebHandler webHandler = context.CurrentHandler as IWebHandler;
            // A handler that implements IWebHandler supplies its own logger; otherwise the shared
            // error logger is used, and webLogger is set only when the handler's logger is a
            // WebLogger.
            ILogger logger = webHandler == null ? null : webHandler.Logger;
            WebLogger webLogger = logger as WebLogger;
            if (logger == null)
            {
                logger = Logging.Error;
            }

            // 几乎所有的错误都是无法恢复的，但其中的少数错误却允许继续发送响应：
            // 1. HTTP 400，没有找到适用于该请求的主机名；
            // 2. HTTP 400，对支持代理的请求提供了 URL，但该 URL 在该服务器上不可用；
            // 3. HTTP 401，由于凭据无效而未授予访问权限；
            // 4. HTTP 403，禁止访问。
            // 5. HTTP 404，找不到文件。
            // 参见：http://technet.microsoft.com/en-us/library/cc772291.aspx。

            const int HttpProtocolErrorLowerBound = (int)HttpStatusCode.BadRequest;
            const int HttpServerErrorLowerBound = (int)HttpStatusCode.InternalServerError;

            // Classification by status: 500 and above is fatal, except a read timeout on 500,
            // which sets is404 and becomes non-fatal; 408 is fatal, with an HttpAbortException
            // unwrapped to its inner exception; other codes from 400 up, except 401, 403 and 404,
            // are non-fatal; anything else is not logged. Exceptions that are not an HttpException
            // are fatal.
            bool isFatal;
            bool is404 = false;
            HttpException httpException = exception as HttpException;
            if (httpException != null)
            {
                int statusCode = httpException.GetHttpCode();
                if (statusCode >= HttpServerErrorLowerBound)
                {
                    isFatal = true;
                    if (statusCode == (int)HttpStatusCode.InternalServerError)
                    {
                        if (WebDebugging.IsReadTimeoutException(httpException))
                        {
                            is404 = true; 
                        }
                    }
                }
                else if (statusCode == (int)HttpStatusCode.RequestTimeout)
                {
                    isFatal = true;
                    HttpAbortException httpAbortException = exception as HttpAbortException;
                    if (httpAbortException != null)
                    {
                        exception = httpAbortException.InnerException;
                        // From here on, the inner exception replaces the wrapper for the socket
                        // check, messages and details, while httpException still refers to the
                        // wrapper.
                        is404 = WebDebugging.IsReadTimeoutException(exception);
                    }
                }
                else if (statusCode >= HttpProtocolErrorLowerBound
                    && statusCode != (int)HttpStatusCode.Unauthorized
                    && statusCode != (int)HttpStatusCode.Forbidden
                    && statusCode != (int)HttpStatusCode.NotFound)
                {
                    isFatal = false;
                }
                else
                {
                    // For example, 401, 403, 404 or any code below 400 ends here with nothing
                    // logged.
                    return;
                }
                if (is404)
                {
                    isFatal = false;
                }
            }
            else
            {
                isFatal = true;
            }

            // Example: a fatal 500 whose inner chain holds a SocketException with ConnectionReset
            // is logged as information instead.
            switch (GetSocketError(exception))
            {
                case SocketError.ConnectionAborted:
                case SocketError.ConnectionReset:
                case SocketError.TimedOut:
                case SocketError.HostDown:
                case SocketError.HostUnreachable:
                    // The connection to the client has been closed.
                    isFatal = false;
                    break;
            }
            // Checked before any record is built, so a disabled level costs no formatting.
            if (isFatal ? !logger.WarningEnabled() : !logger.InformationEnabled(LoggingTargets.Default))
            {
                return;
            }

            // The header message comes from the possibly unwrapped exception, so an
            // HttpAbortException shows its cause's messages.
            MultilineTraceStringBuilder builder = new MultilineTraceStringBuilder(Resources.Log_Web_WebDebugging_TraceTag,
                webLogger == null ? 0 : webLogger.Counter,
                Utility.Format(Resources.Log_Web_UnhandledExceptionModule_HttpApplicationErrorHeader, CollectMessage(exception)), webLogger != null);

            HttpRequest request;
            HttpResponse response;
            // Either out value may be null when reading it from the context throws; a note is then
            // added to the record instead.
            GetRequestAndResponse(builder, context, out request, out response);

            // Mono lacks the private lookup: an HttpException then gives its own code.
            HttpStatusCode httpStatusCode = HttpExceptionGetHttpCodeForExceptionMethod == null ? (HttpStatusCode)(httpException != null ? httpException.GetHttpCode() : 500)
                : (HttpStatusCode)HttpExceptionGetHttpCodeForExceptionMethod.Invoke(null, new object[] { exception });
            // OPTIONS requests whose execution path ends with a slash are dropped after
            // classification, before any context details are collected.
            if (request != null)
            {
                if (request.HttpMethod == "OPTIONS"
                   && request.CurrentExecutionFilePath.EndsWith("/", StringComparison.InvariantCultureIgnoreCase))
                {
                    // 忽略对目录的 OPTIONS 探查请求。
                    return;
                }
            }

            WebLogger.CollectContextInfo(builder, context, request, response, is404);

            builder.Append(Resources.Log_Web_UnhandledExceptionModule_ExceptionStatus, String.Format(CultureInfo.InvariantCulture, Resources.Log_Web_UnhandledExceptionModule_StatusCodeFormat,
                httpStatusCode, HttpWorkerRequest.GetStatusDescription((int)httpStatusCode)));

            // Unwrapped only for the detail section; the status line above was computed from the
            // outer exception.
            HttpUnhandledException httpUnhandledException = exception as HttpUnhandledException;
            if (httpUnhandledException != null && httpUnhandledException.InnerException != null)
            {
                exception = httpUnhandledException.InnerException;
            }

            WebLogger.CollectException(builder, exception);

            string text = builder.ToString();
            // A WebLogger gets the Direct variants and other loggers get the plain calls; event id
            // 5111 marks fatal records and 5112 non-fatal ones.
            if (webLogger != null)
            {
                if (isFatal)
                {
                    webLogger.WarningDirect(5111, text);
                }
                else
                {
                    webLogger.InformationDirect(LoggingTargets.Default, 5112, text);
                }
            }
            else
            {
                if (isFatal)
                {
                    logger.Warning(5111, text);
                }
                else
                {
                    logger.Information(LoggingTargets.Default, 5112, text);
                }
            }
        }



        /// <summary>
        /// Each property is read in its own try, so a failure on one still leaves the other usable.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK.")]
        private static void GetRequestAndResponse(MultilineTraceStringBuilder builder, HttpContext context, out HttpRequest request, out HttpResponse response)
        {
            try
            {
                request = context.Request;
            }
            catch
            {
                request = null;
                builder.Append("Request", Resources.Log_Web_UnhandledExceptionModule_CannotGetRequest);
            }
            try
            {
                response = context.Response;
            }
            catch
            {
                response = null;
                builder.Append("Response", Resources.Log_Web_UnhandledExceptionModule_CannotGetResponse);
            }
        }

        /// <summary>
        /// Walks the inner-exception chain and returns the first SocketException's code; Success
        /// means none was found, which matches no case in the caller's switch.
        /// </summary>
        private static SocketError GetSocketError(Exception exception)
        {
            while (exception != null)
            {
                SocketException socketException = exception as SocketException;
                if (socketException != null)
                {
                    return socketException.SocketErrorCode;

                }
                exception = exception.InnerException;
            }
            return SocketError.Success;
        }

        /// <summary>
        /// Builds one line from the chain, prefixing each message with the join resource and
        /// skipping any message already contained in the text. Example: messages A, A, B give
        /// join+A+join+B. A leading HttpUnhandledException is skipped; null gives an empty string.
        /// </summary>
        private static string CollectMessage(Exception exception)
        {
            if (exception is HttpUnhandledException)
            {
                exception = exception.InnerException;
            }

            string message = String.Empty;
            while (exception != null)
            {
                if (message.Length > 0)
                {
                    if (!message.Contains(exception.Message))
                    {
                        message += Resources.Log_Web_UnhandledExceptionModule_MessageJoin
                            + exception.Message;
                    }
                }
                else
                {
                    message = Resources.Log_Web_UnhandledExceptionModule_MessageJoin
                        + exception.Message;
                }
                exception = exception.InnerException;
            }
            return message;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK.")]
        private static void InvokeIgnoreException(Action action)
        {
            try
            {
                // Used only for the Trace fallback, where a further failure must not escape the
                // error handler.
                action.Invoke();
            }
            catch
            {

            }
        }

        private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // Only the first AppDomain unhandled exception is ever logged: the counter is set to 1
            // and nothing in this class resets it.
            if (System.Threading.Interlocked.Exchange(ref UnhandledExceptionModule.appDomainUnhandledExceptionCount, 1) != 0)
            {
                return;
            }
            // ExceptionObject may not be an Exception, in which case null is passed on.
            this.HandleError(sender, e.ExceptionObject as Exception);
        }

        private void ErrorHandler(object sender, EventArgs e)
        {
            // Prefers the context's error and falls back to the server's last error.
            this.HandleError(sender, this.httpApplication.Context.Error ?? this.httpApplication.Server.GetLastError());
        }
        #endregion

        #region 静态初始化与成员
        private static readonly object SyncRoot = new object();
        private static bool appDomainInitialized;
        private static string applicationId;
        private static int appDomainUnhandledExceptionCount;
        #endregion
    }
}
