/*
 * Writes trace entries for the stages of a web request and classifies the exceptions that end one.
 * Each public Log method first checks whether its level is enabled and returns at once when it is
 * not, so no entry text is built. Otherwise it hands a lambda to the private Log, which creates a
 * fresh MultilineTraceStringBuilder, lets the lambda fill and write it, and turns any failure into
 * a warning. Entries carry the event ids 5101 to 5107, and 5108 marks an entry that failed. The
 * two Is...Exception methods walk the chain of inner exceptions and share no state with the
 * logging methods.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web
{
    /// <summary>
    /// Writes trace entries for requests, their parameters, the code that runs them and their
    /// results. Nothing thrown while building or writing an entry reaches the caller; it is logged
    /// as a warning instead.
    /// </summary>
    internal static class WebDebugging
    {
        /// <summary>
        /// The frame that Response.End leaves in the stack trace of the abort it raises.
        /// </summary>
        private static readonly Regex ResponseEndRegex = new Regex(@"\bSystem\.Web\.HttpResponse\.End\b", RegexOptions.Compiled);

        public static void LogRequest(ILogger logger, HttpRequest request)
        {
            // When information is off, Log is never called and nothing below runs.
            if (!logger.InformationEnabled())
                return;
            Log(logger, builder =>
            {
                // The request is the method and raw URL joined by a space, e.g. "GET
                // /app/page.aspx?id=1".
                builder.Append("Request", request.HttpMethod + " " + request.RawUrl);
                builder.Append("UserHostAddress", request.UserHostAddress);
                builder.Append("UserAgent", request.UserAgent);
                logger.Information(5101, builder.ToString());
            });
        }

        public static void LogParameter(ILogger logger, HttpContext context)
        {
            if (!logger.DebugEnabled())
                return;
            Log(logger, builder =>
            {
                // Query string values are appended before form values, each name under the
                // QueryString or Form key.
                AppendValues(builder, "QueryString", context.Request.QueryString);
                AppendValues(builder, "Form", WebUtility.GetFormSafe(context, logger));
                logger.Debug(5102, builder.ToString());
            });
        }

        public static void LogExecute(ILogger logger, Type type)
        {
            if (!logger.DebugEnabled())
                return;
            Log(logger, builder =>
            {
                builder.Append("Execute", type.FullName);
                logger.Debug(5103, builder.ToString());
            });
        }

        public static void LogAborted(ILogger logger, Exception exception, TimeSpan? elapsed)
        {
            if (!logger.InformationEnabled())
                return;
            Log(logger, builder =>
            {
                // A null exception still gives an Aborted entry, with a null message.
                builder.Append("Aborted", exception == null ? null : exception.Message);
                // Elapsed time is appended only when the caller measured it.
                if (elapsed != null)
                    builder.Append("Elapsed", elapsed.Value);
                logger.Information(5104, builder.ToString());
            });
        }

        /// <summary>
        /// The status comes from the response when there is one, else from the exception.
        /// </summary>
        public static void LogFinished(ILogger logger, HttpResponse response, string responseData, HttpException exception, TimeSpan? elapsed)
        {
            if (!logger.InformationEnabled())
                return;
            Log(logger, builder =>
            {
                // The response wins over the exception; with neither, the entry has no Finished
                // part and holds only response data and elapsed time, if given.
                if (response != null)
                    builder.Append("Finished", FormatStatus(response.StatusCode, response.StatusDescription));
                else if (exception != null)
                    builder.Append("Finished", FormatStatus(exception.GetHttpCode(), exception.Message));
                if (responseData != null)
                    builder.Append("ResponseData", responseData);
                if (elapsed != null)
                    builder.Append("Elapsed", elapsed.Value);
                logger.Information(5105, builder.ToString());
            });
        }

        public static void LogResponse(ILogger logger, HttpException exception)
        {
            if (!logger.InformationEnabled())
                return;
            Log(logger, builder =>
            {
                builder.Append("Response", FormatStatus(exception.GetHttpCode(), exception.Message));
                // Only the inner exception is collected, because the status line already carries
                // this exception's code and message.
                WebLogger.CollectException(builder, exception.InnerException);
                logger.Information(5106, builder.ToString());
            });
        }

        public static void LogResponse(ILogger logger, HttpResponse response, string responseData)
        {
            if (!logger.InformationEnabled())
                return;
            Log(logger, builder =>
            {
                builder.Append("Response", FormatStatus(response.StatusCode, response.StatusDescription));
                builder.Append("ResponseData", responseData);
                logger.Information(5107, builder.ToString());
            });
        }

        /// <summary>
        /// True for the thread abort that Response.End raises, found in the exception or in one
        /// of its inner exceptions.
        /// </summary>
        public static bool IsResponseEndException(Exception exception)
        {
            // Walks from the outermost exception inward; an exception that was never thrown has a
            // null StackTrace and cannot match.
            for (; exception != null; exception = exception.InnerException)
            {
                // Only a ThreadAbortException whose trace names HttpResponse.End counts, so any
                // other abort gives false.
                if (exception is ThreadAbortException && exception.StackTrace != null && ResponseEndRegex.IsMatch(exception.StackTrace))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the exception or one of its inner exceptions is a timeout while waiting for
        /// the client.
        /// </summary>
        public static bool IsReadTimeoutException(Exception exception)
        {
            for (; exception != null; exception = exception.InnerException)
            {
                SocketException socketException = exception as SocketException;
                // A socket exception counts only with the TimedOut error code, while any
                // TimeoutException counts whatever its source.
                if ((socketException != null && socketException.SocketErrorCode == SocketError.TimedOut) || exception is TimeoutException)
                    return true;
            }
            return false;
        }

        private static string FormatStatus(int statusCode, string statusDescription)
        {
            // For example, 404 and "Not Found" give "404 Not Found"; the invariant culture keeps
            // the digits the same under every server culture.
            return statusCode.ToString(CultureInfo.InvariantCulture) + " " + statusDescription;
        }

        private static void AppendValues(MultilineTraceStringBuilder builder, string key, NameValueCollection values)
        {
            // The NameValueCollection indexer joins repeated values of a name with commas, so each
            // name is appended once however often it was sent.
            foreach (string name in values.AllKeys)
                builder.Append(key, name, values[name]);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Needs for logging.")]
        private static void Log(ILogger logger, Action<MultilineTraceStringBuilder> write)
        {
            // The counter of a WebLogger tags the entry; any other logger gives 0.
            WebLogger webLogger = logger as WebLogger;
            try
            {
                write(new MultilineTraceStringBuilder(Resources.Log_Web_WebDebugging_TraceTag, webLogger == null ? 0 : webLogger.Counter));
            }
            catch (ThreadAbortException)
            {
                // A thread abort, such as the one Response.End raises, is passed on so the request
                // still ends instead of being reported as a failed entry.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, e.g. a null request reaching a lambda, is written as warning
                // 5108 to the trace target and goes no further.
                logger.Warning(LoggingTargets.Trace, 5108, Resources.Log_Web_WebDebugging_ErrorOccurred, ex);
            }
        }
    }
}
