/*
 * Answers web-service calls with JSON. ProcessRequest first prepares the response, then resolves a
 * service and a method name. It tries the configured JsonServices by path segment first; failing
 * that, it maps the executing file to a physical service file and takes the method name from
 * PathInfo. The method name is looked up in the service's Methods, the method's Type is invoked
 * through ServiceMethodManager, and a non-null result is written to the response as JSON. Failed
 * lookups throw HttpException with 404.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Json;
using EvvaVik.ZalriNia.Framework.Net;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Handlers.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using EvvaVik.ZalriNia.Framework.Web.Services;

#endregion

namespace EvvaVik.ZalriNia.Framework.Web.Handlers {

    /// <summary>
    /// 提供作为Web服务的JavaScript兼容的JSON应答的处理器
    /// </summary>
    public class JsonServiceHandler : HttpHandlerBase {
        /// <summary>
        /// Takes everything after the leading slash of PathInfo as the method name: "/GetUser"
        /// gives "GetUser", "/a/b" gives "a/b", and "/" alone does not match.
        /// </summary>
        private static readonly Regex MethodNameRegex = new Regex(@"^/(?<name>.+)$", RegexOptions.Compiled);

        /// <summary>
        /// 初始化 <see cref="JsonServiceHandler"/> 类的新实例.
        /// </summary>
        public JsonServiceHandler()
            : base(Logging.Service) {
        }

        /// <summary>
        /// 是否可以重用
        /// </summary>
        protected override bool IsReusable {
            get { return true; }
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No problem.")]
        protected override void ProcessRequest(HttpContext context, ILogger logger) {
            // For OPTIONS the response is already a 204 with content suppressed, yet the service
            // is still resolved and invoked; the SuppressContent check below keeps any JSON from
            // being written.
            InitializeResponse(context);

            HttpRequest request = context.Request;
            string serviceFilePath;
            ServiceElement serviceElement;
            string methodName;

            // The file-path fallback runs whenever the configured lookup returns false, including
            // when a configured entry matched but its service file was missing.
            if(!GetServiceElementFromConfig(request, logger, out serviceFilePath, out serviceElement, out methodName) && !GetServiceElementFromFilePath(request, logger, out serviceFilePath, out serviceElement, out methodName)) {
                // 无法获取服务
                throw new HttpException((int)HttpStatusCode.NotFound, HttpWorkerRequest.GetStatusDescription((int)HttpStatusCode.NotFound));
            }

            if(serviceElement == null) {
                throw new HttpException((int)HttpStatusCode.InternalServerError, HttpWorkerRequest.GetStatusDescription((int)HttpStatusCode.InternalServerError));
            }

            MethodElement methodElement;
            // An unknown method name is logged as event 5305 with the service path and answers
            // 404.
            if(!serviceElement.Methods.TryGetValue(methodName, out methodElement)) {
                logger.Warning(LoggingTargets.File, 5305, Resources.Log_Service_JsonServiceHandler_MethodNameNotDefined, serviceFilePath, methodName);

                // 无法获取服务方法
                throw new HttpException((int)HttpStatusCode.NotFound, HttpWorkerRequest.GetStatusDescription((int)HttpStatusCode.NotFound));
            }

            // 调用
            object returnValue = ServiceMethodManager.Invoke<object>(methodElement.Type, context, logger);
            // Nothing is written for a null result, a disconnected client or suppressed content,
            // such as an OPTIONS response.
            if(ReferenceEquals(returnValue, null) || !context.Response.IsClientConnected || context.Response.SuppressContent) {
                return;
            }

            JsonWriterSettings settings = new JsonWriterSettings {
                BigNumericToString = true
            };
            // The result is serialized with BigNumericToString enabled.
            JsonOperator.Write(context.Response.Output, returnValue, settings);
        }

        private static void InitializeResponse(HttpContext context) {
            HttpResponse response = context.Response;

            // Non-OPTIONS responses declare UTF-8 JSON in both the charset and the actual content
            // encoding, so the written bytes match the header.
            if(!Utility.IsOptionsMethod(context.Request)) {
                response.ContentType = "application/json";
                response.Charset = Encoding.UTF8.WebName;
                response.ContentEncoding = Encoding.UTF8;
            } else {
                response.StatusCode = (int)HttpStatusCode.NoContent;
                response.StatusDescription = HttpWorkerRequest.GetStatusDescription((int)HttpStatusCode.NoContent);
                response.SuppressContent = true;
            }
        }

        private static bool GetServiceElementFromConfig(HttpRequest request, ILogger logger, out string serviceFilePath, out ServiceElement serviceElement, out string methodName) {
            // 取得web服务程序的配置集合
            JsonServiceElementCollection jsonServiceElementCollection = WebManager.Configuration.JsonServices;

            // 遍历路径分段
            foreach(KeyValuePair<string, string> splitPath in NetUtility.GetSplitPathEnumerable(request.AppRelativeCurrentExecutionFilePath.Substring(1) + request.PathInfo)) {
                // 取得web服务程序的配置指向
                JsonServiceElement jsonServiceElement = jsonServiceElementCollection[splitPath.Key];
                // The searched path is the app-relative path without its leading "~", followed by
                // PathInfo. The first segment key that has a configured service wins, and its
                // paired value becomes the method name.
                if(jsonServiceElement != null) {
                    // Name and assembly are joined here for log messages only.
                    serviceFilePath = jsonServiceElement.Name + ", " + jsonServiceElement.Assembly;
                    methodName = splitPath.Value;

                    try {
                        serviceElement = JsonServiceManager.Get(jsonServiceElement.Assembly, jsonServiceElement.Name);
                    }
                    catch(System.IO.FileNotFoundException exception) {
                        // Only FileNotFoundException becomes a false result, logged as event 5304;
                        // other exceptions from JsonServiceManager.Get propagate to the caller.
                        logger.Warning(LoggingTargets.File, 5304, string.Format(CultureInfo.CurrentCulture, Resources.Log_Service_JsonServiceHandler_ServiceFileNotFound, serviceFilePath), exception);
                        serviceElement = null;

                        return false;
                    }

                    // A configured entry whose service resolves to null also returns false, which
                    // lets the file-path fallback run.
                    return (serviceElement != null);
                }
            }

            serviceFilePath = null;
            serviceElement = null;
            methodName = null;

            return false;
        }

        private static bool GetServiceElementFromFilePath(HttpRequest request, ILogger logger, out string serviceFilePath, out ServiceElement serviceElement, out string methodName) {
            // 取得附加路径字符串
            string pathInfo = request.PathInfo;
            // Without PathInfo no method name can be taken; this is logged as event 5302.
            if(string.IsNullOrEmpty(pathInfo)) {
                logger.Warning(LoggingTargets.File, 5302, Resources.Log_Service_JsonServiceHandler_PathInfoIsNull);

                serviceFilePath = null;
                serviceElement = null;
                methodName = null;

                return false;
            }

            // 获取方法名称
            Match match = MethodNameRegex.Match(pathInfo);
            // PathInfo that is only "/" fails the pattern and is logged as event 5303.
            if(!match.Success) {
                logger.Warning(LoggingTargets.File, 5303, Resources.Log_Service_JsonServiceHandler_MethodNameNotFound);

                serviceFilePath = null;
                serviceElement = null;
                methodName = null;

                return false;
            }

            // 取得方法名称
            methodName = match.Groups[@"name"].Value;

            // 获取服务文件的物理路径
            serviceFilePath = request.MapPath(request.AppRelativeCurrentExecutionFilePath);

            try {
                serviceElement = JsonServiceManager.Get(serviceFilePath);
            }
            catch(System.IO.FileNotFoundException exception) {
                logger.Warning(LoggingTargets.File, 5304, string.Format(CultureInfo.CurrentCulture, Resources.Log_Service_JsonServiceHandler_ServiceFileNotFound, serviceFilePath), exception);
                serviceElement = null;

                return false;
            }

            return (serviceElement != null);
        }
    }
}
