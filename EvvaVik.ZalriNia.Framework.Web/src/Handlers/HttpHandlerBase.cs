/*
 * Abstract base for HTTP handlers. IHttpHandler.ProcessRequest passes through three layers. The
 * outer layer saves the thread cultures and restores them afterwards, and wraps unexpected
 * exceptions as HttpUnhandledException. The middle layer attaches a per-request WebLogger to the
 * context, times the request and logs its start, finish or abort. The inner layer calls
 * FrameworkInitialize and then the abstract ProcessRequest(context, logger), and records the
 * exception for the finish log. Static helpers support conditional GET checks, header-state
 * probing and path normalization.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Web.Modules;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using TraceContext = System.Web.TraceContext;

namespace EvvaVik.ZalriNia.Framework.Web.Handlers {

    /// <summary>
    /// HTTP 处理程序支持类。
    /// </summary>
    public abstract class HttpHandlerBase : IHttpHandler, IWebHandler {
        /// <summary>
        /// HTTP dates carry whole seconds, so times are compared after dividing their ticks by this
        /// value.
        /// </summary>
        private const long TicksOfOneSecond = TimeSpan.TicksPerSecond;

        #region HeadersWrittenProxy

        /// <summary>
        /// Matches an open-instance getter, with the response as the first argument.
        /// </summary>
        private delegate bool GetHeadersWrittenDelegate(HttpResponse response);

        /// <summary>
        /// HeadersWritten (public since .NET 4.5.2; Mono's internal HeadersSent) is bound by
        /// reflection once per process. If it cannot be found or bound, headers are always
        /// reported as written.
        /// </summary>
        private static readonly GetHeadersWrittenDelegate GetHeadersWritten = InitializeGetHeadersWritten() ?? new GetHeadersWrittenDelegate(GetTrueValue);

        /// <summary>
        /// Tries the property by both names, requiring a bool with no index parameters.
        /// CreateDelegate with throwOnBindFailure false returns null instead of throwing, and the
        /// field initializer then uses the fallback.
        /// </summary>
        private static GetHeadersWrittenDelegate InitializeGetHeadersWritten() {
            PropertyInfo property = typeof(System.Web.HttpResponse).GetProperty("HeadersWritten", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(bool), Type.EmptyTypes, null)
                ?? typeof(System.Web.HttpResponse).GetProperty("HeadersSent", BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(bool), Type.EmptyTypes, null);
            if (property == null) {
                return null;
            }
            MethodInfo getMethod = property.GetGetMethod(true);
            if (getMethod == null) {
                return null;
            }
            return (GetHeadersWrittenDelegate)Delegate.CreateDelegate(typeof(GetHeadersWrittenDelegate), getMethod, false);
        }

        private static bool GetTrueValue(HttpResponse response) {
            return true;
        }

        #endregion

        /// <summary>
        /// Collapses runs of "/" and "/./" into one "/": "/a//./b" becomes "/a/b". A "/../" segment
        /// is not collapsed.
        /// </summary>
        private static readonly Regex PathFixRegex = new Regex(@"/([.]?/)+", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Matches paths that do not start with "/"; that end in space, "/" or "."; that have a
        /// space beside a "/"; that have a segment of two or more dots; or that contain control
        /// characters or any of the characters " &lt; &gt; | : * ?. For example "/a/../b", "a/b"
        /// and "/dir/" all match and are rejected.
        /// </summary>
        private static readonly Regex InvalidPathRegex = new Regex(@"(^[^/]|[ /.]$|/ |[ .]/|/\.{2,}/|[\x00-\x1F""<>|:*?])", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        private readonly ILogger baseLogger;

        /// <summary>
        /// 初始化 <see cref="HttpHandlerBase"/> 类的新实例。
        /// </summary>
        /// <param name="baseLogger">基础日志记录器。</param>
        protected HttpHandlerBase(ILogger baseLogger) {
            this.baseLogger = baseLogger;
        }

        #region properties

        /// <summary>
        /// 获取或设置当前请求的区域性。
        /// </summary>
        public string Culture {
            get {
                // Returns the culture's DisplayName rather than the string that was assigned.
                return Thread.CurrentThread.CurrentCulture.DisplayName;
            }
            set {
                // When the value cannot be converted to a culture, the setter leaves the thread's
                // culture unchanged.
                var culture = Utility.ConvertToCultureInfo(HttpContext.Current, value, true);
                if (culture == null) {
                    return;
                }
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// 获取或设置当前请求的 UI 区域性。
        /// </summary>
        public string UICulture {
            get {
                return Thread.CurrentThread.CurrentUICulture.DisplayName;
            }
            set {
                var culture = Utility.ConvertToCultureInfo(HttpContext.Current, value, false);
                if (culture == null) {
                    return;
                }
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
        #endregion

        #region IHttpModue

        /// <summary>
        /// 获取一个值，该值指示是否可以重用其他请求的 <see cref="IHttpHandler"/> 实例。
        /// </summary>
        bool IHttpHandler.IsReusable {
            get { return IsReusable; }
        }

        ILogger IWebHandler.Logger {
            get { return WebLogger.GetInstance(); }
        }
        #endregion

        #region abstract member

        protected abstract bool IsReusable { get; }

        protected abstract void ProcessRequest(HttpContext context, ILogger logger);
        #endregion

        /// <summary>
        /// Routes the platform call into the private wrapper that restores cultures and wraps
        /// errors.
        /// </summary>
        void IHttpHandler.ProcessRequest(HttpContext context) {
            ProcessRequest(context);
        }

        #region static members

        protected static bool IsHeadersWritten(HttpResponse response) {
            return GetHeadersWritten(response);
        }

        /// <summary>
        /// Returns true at once if a parseable If-Modified-Since differs from modifiedDateTime in
        /// UTC at whole-second precision. A file time 700 ms past the header's second counts as the
        /// same. An unparseable date is ignored. If entityTag is not null, an If-None-Match header
        /// that differs from it as a whole, ordinal string also returns true. The result is false
        /// only when at least one validator is present and every present one matches.
        /// </summary>
        protected static bool HasChanges(HttpRequest request, DateTime modifiedDateTime, string entityTag) {
            bool hasChanges = true;
            string modifiedSince = request.Headers["If-Modified-Since"];
            if (!string.IsNullOrEmpty(modifiedSince)) {
                DateTime lastCachedTime;
                if (DateTime.TryParseExact(modifiedSince, new[] { "R", "F" }, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastCachedTime)) {
                    if (lastCachedTime.Ticks / TicksOfOneSecond != modifiedDateTime.ToUniversalTime().Ticks / TicksOfOneSecond) {
                        return true;
                    }
                    hasChanges = false;
                }
            }
            if (entityTag != null) {
                string otherEntityTag = request.Headers["If-None-Match"];
                if (!string.IsNullOrEmpty(otherEntityTag)) {
                    if (otherEntityTag != entityTag) {
                        return true;
                    }
                    hasChanges = false;
                }
            }
            return hasChanges;
        }
        #endregion

        /// <summary>
        /// Turns backslashes into slashes, collapses redundant separators, then returns null if the
        /// result is invalid: "\dir\\file.txt" becomes "/dir/file.txt".
        /// </summary>
        protected virtual string GetNormalizedPath(string path) {
            string normalizedPath = PathFixRegex.Replace(path.Replace('\\', '/'), "/");

            if (InvalidPathRegex.IsMatch(normalizedPath)) {
                return null;
            }
            return normalizedPath;
        }

        /// <summary>
        /// Runs on every request just before ProcessRequest(context, logger). By default it only
        /// calls InitializeCulture, which is empty here and is the place where derived classes set
        /// Culture or UICulture.
        /// </summary>
        protected virtual void FrameworkInitialize() {
            InitializeCulture();
        }
        #region FrameworkInitialize methods

        /// <summary>
        /// 初始化区域性处理。
        /// </summary>
        protected virtual void InitializeCulture() {
        }
        #endregion

        /// <summary>
        /// Writes one trace warning per level of the inner-exception chain, titled by each
        /// exception's type name.
        /// </summary>
        private static void TraceUnhandledException(HttpContext context, Exception ex) {
            TraceContext trace = context.Trace;
            string category = Resources.Trace_Category_UnhandledExecution;

            while (ex != null) {
                trace.Warn(category, ex.GetType().FullName, ex);
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// The cultures are captured first so that changes made through Culture or UICulture during
        /// the request are undone in finally, even when it fails.
        /// </summary>
        private void ProcessRequest(HttpContext context) {
            Thread currentThread = Thread.CurrentThread;
            CultureInfo currentCulture = currentThread.CurrentCulture;
            CultureInfo currentUICulture = currentThread.CurrentUICulture;
            try {
                try {
                    ProcessRequestImpl(context);
                }
                catch (HttpException) {
                    throw;
                }
                catch (ThreadAbortException) {
                    throw;
                }
                catch (Exception ex) {
                    TraceUnhandledException(context, ex);
                    throw new HttpUnhandledException(null, ex);
                }
            }
            finally {
                Utility.RestoreCultures(currentThread, currentCulture, currentUICulture);
            }
        }

        private void ProcessRequestImpl(HttpContext context) {
            // One logger is kept per request context; it is created here only when none exists,
            // wrapping baseLogger with a fresh counter from WebManager.PrepareCounter.
            ILogger logger = WebLogger.GetInstance(context);
            if (logger == null) {
                logger = new WebLogger(baseLogger, WebManager.PrepareCounter());
                WebLogger.SetInstance(context, logger);
            }

            // The request is timed only when information logging is enabled; otherwise the elapsed
            // time is passed on as null.
            Stopwatch watch = logger.InformationEnabled() ? Stopwatch.StartNew() : null;
            WebDebugging.LogRequest(logger, context.Request);
            HttpResponse response = null;
            HttpException exception = null;
            bool isAborted = false;
            try {
                ProcessRequestImpl(context, out response, out exception, logger);
            }
            catch (ThreadAbortException ex) {
                // An abort caused by Response.End returns normally, and the finally block still
                // logs the request as finished.
                if (WebDebugging.IsResponseEndException(ex)) {
                    return;
                }
                WebDebugging.LogAborted(logger, null, watch == null ? default(TimeSpan?) : watch.Elapsed);
                // Cancels the abort so the thread survives, and reports it as an
                // HttpAbortException instead. isAborted stops the finally block from logging a
                // finish after LogAborted has already run.
                Thread.ResetAbort();
                isAborted = true;
                throw new HttpAbortException(ex);
            }
            catch (HttpException ex) {
                // Request read timeouts are logged and reported as aborts, the same way as thread
                // aborts.
                if (WebDebugging.IsReadTimeoutException(ex)) {
                    WebDebugging.LogAborted(logger, null, watch == null ? default(TimeSpan?) : watch.Elapsed);
                    isAborted = true;
                    throw new HttpAbortException(ex);
                }
                throw;
            }
            finally {
                if (!isAborted) {
                    WebDebugging.LogFinished(logger, response, null, exception, watch == null ? default(TimeSpan?) : watch.Elapsed);
                }
            }
        }

        /// <summary>
        /// response is set only on success, so the finish log receives null after a failure.
        /// exception records the HttpException that leaves this method so that the caller's finally
        /// block can log it.
        /// </summary>
        private void ProcessRequestImpl(HttpContext context, out HttpResponse response, out HttpException exception, ILogger logger) {
            response = null;
            exception = null;

            WebDebugging.LogParameter(logger, context);
            try {
                FrameworkInitialize();
                ProcessRequest(context, logger);
            }
            catch (HttpException ex) {
                // The finally block logs the response while the exception is propagating; this
                // logging is skipped when ServiceErrorHandlerModule.Registered is true.
                try {
                    exception = ex;
                    throw;
                }
                finally {
                    if (!ServiceErrorHandlerModule.Registered) {
                        WebDebugging.LogResponse(logger, ex);
                    }
                }
            }
            catch (ThreadAbortException) {
                throw;
            }
            catch (Exception ex) {
                // Other exceptions become an HttpUnhandledException that is traced here, so the
                // outer wrapper sees an HttpException and rethrows it without tracing it again.
                HttpUnhandledException httpEx = new HttpUnhandledException(null, ex);
                try {
                    exception = httpEx;
                    throw httpEx;
                }
                finally {
                    TraceUnhandledException(context, ex);
                    if (!ServiceErrorHandlerModule.Registered) {
                        WebDebugging.LogResponse(logger, httpEx);
                    }
                }
            }
            response = context.Response;
        }
    }
}
