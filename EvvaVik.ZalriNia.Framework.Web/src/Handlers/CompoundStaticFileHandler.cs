/*
 * Serves a compound static file: one configured virtual path built from several resources, which
 * are assembly resources or files, sent as a single response. The instance ProcessServiceRequest
 * parses the virtual path, runs the overridable authority check and accepts only GET, POST and
 * HEAD. The static overload then finds the configured element, computes Last-Modified and an ETag
 * from the dependency files and resource lengths, and either answers 304 or sends the body. Raw
 * bytes go through TransmitResources with a Content-Length header; an encoding or any condition
 * filter sends the content through WriteResources, which reads it as text and applies string
 * filters. Failures become status codes through the two SendErrorResponse overloads, which change
 * nothing once headers are out.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Media;
using EvvaVik.ZalriNia.Framework.Security;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Modules;
using EvvaVik.ZalriNia.Framework.Web.Properties;

#endregion

namespace EvvaVik.ZalriNia.Framework.Web.Handlers {
    /// <summary>
    /// 复合静态文件处理器
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling.", Justification = "No problem.")]
    public class CompoundStaticFileHandler : HttpHandlerBase {
        /// <summary>
        /// App setting key, read once by InitializeCompoundStaticFileIndividually to fill
        /// CompoundStaticFileIndividually.
        /// </summary>
        private const string CompoundStaticFileIndividuallySettingName = "EvvaVik.ZalriNia.Framework.Web.CompoundStaticFile.Individually";
        /// <summary>
        /// Starting value for lastModified; a compound file with no dependency files reports this
        /// 1970 epoch as its Last-Modified.
        /// </summary>
        private static readonly DateTime DateTimeMin = new DateTime(1970, 1, 1);

        /// <summary>
        /// 复合静态文件逐一控制
        /// </summary>
        internal static readonly bool CompoundStaticFileIndividually = InitializeCompoundStaticFileIndividually();

        /// <summary>
        /// 初始化 <see cref="CompoundStaticFileHandler"/> 类的新实例.
        /// </summary>
        public CompoundStaticFileHandler()
            : base(Logging.StaticFile) {
        }

        /// <summary>
        /// 是否可以重用
        /// </summary>
        protected override bool IsReusable {
            // Returning true lets ASP.NET reuse one handler instance for more than one request.
            get { return true; }
        }

        /// <summary>
        /// 初始化文化
        /// </summary>
        protected override void InitializeCulture() {
            HttpRequest request = HttpContext.Current.Request;

            // Query string overrides: "culture" or the short "c" sets Culture, and "uiCulture" or
            // "uc" sets UICulture, falling back to the culture value. For example, ?c=fr-FR alone
            // sets both to fr-FR, and with neither parameter present both properties are left
            // untouched.
            string culture = request.QueryString["culture"] ?? request.QueryString["c"];
            if(culture != null) {
                this.Culture = culture;
            }

            string uiCulture = request.QueryString["uiCulture"] ?? request.QueryString["uc"] ?? culture;
            if(uiCulture != null) {
                this.UICulture = uiCulture;
            }
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        protected override void ProcessRequest(HttpContext context, ILogger logger) {
            // Both catch blocks try to write an error status and then rethrow, so the caller still
            // sees the original exception; the status write is skipped when headers have already
            // been sent.
            try {
                this.ProcessServiceRequest(context, logger);
            }
            catch(ThreadAbortException) {
                // A thread abort gets a fixed 500 rather than a status resolved from the
                // exception.
                SendErrorResponse(context, HttpStatusCode.InternalServerError, false, logger);

                throw;
            }
            catch(Exception exception) {
                SendErrorResponse(context, exception, logger);

                throw;
            }
        }

        /// <summary>
        /// 尝试分析虚拟路径
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/>.</param>
        /// <param name="virtualPath">The virtual path.</param>
        /// <param name="logger">The logger.</param>
        /// <returns><c>true</c> if 成功, otherwise, <c>false</c>.</returns>
        protected virtual bool TryParseVirtualPath(HttpContext context, out string virtualPath, ILogger logger) {
            HttpRequest request = context.Request;
            string pathInfo = request.PathInfo;
            // A non-empty PathInfo is itself taken as the virtual path after normalization; a null
            // result from GetNormalizedPath rejects the request.
            if(!string.IsNullOrEmpty(pathInfo)) {
                virtualPath = GetNormalizedPath(pathInfo);

                return (virtualPath != null);
            }

            string appPath = request.ApplicationPath ?? string.Empty;
            pathInfo = GetNormalizedPath(request.CurrentExecutionFilePath);

            // Otherwise the executing file path must start with the application path, ignoring
            // case, so that the prefix can be cut off below.
            if((pathInfo == null) || ((appPath.Length > 0) && !pathInfo.StartsWith(appPath, StringComparison.OrdinalIgnoreCase))) {
                virtualPath = null;

                return false;
            }

            // Example: application path "/app" and executing path "/app/js/all.js" give
            // "~/js/all.js"; for the root application "/" the trimmed prefix is empty, so
            // "/js/all.js" becomes "~/js/all.js".
            virtualPath = "~" + pathInfo.Substring(appPath.TrimEnd('/').Length);

            return true;
        }

        /// <summary>
        /// 验证权限
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/>.</param>
        /// <param name="virtualPath">The virtual path.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="HttpException">拒绝访问</exception>
        protected virtual void ValidateAuthority(HttpContext context, string virtualPath, ILogger logger) {
        }

        /// <summary>
        /// Missing, empty or non-boolean values give false; bool.TryParse accepts "true" and
        /// "false" in any letter case.
        /// </summary>
        private static bool InitializeCompoundStaticFileIndividually() {
            string settingValue = ConfigurationLoader.AppSettings[CompoundStaticFileIndividuallySettingName];
            if(string.IsNullOrEmpty(settingValue)) {
                return false;
            }

            bool compoundStaticFileIndividually;
            if(bool.TryParse(settingValue, out compoundStaticFileIndividually)) {
                return compoundStaticFileIndividually;
            }

            return false;
        }

        private static void ProcessServiceRequest(HttpContext context, string virtualPath, ILogger logger) {
            CompoundStaticFileElementCollection compoundStaticFiles = WebManager.Configuration.CompoundStaticFiles;
            // A missing collection and an unknown path both answer 404 with cacheable set, so the
            // no-cache headers are not added.
            if(compoundStaticFiles == null) {
                // 未找到文件
                SendErrorResponse(context, HttpStatusCode.NotFound, true, logger);

                return;
            }

            // The key is the virtual path from TryParseVirtualPath, such as "~/js/all.js".
            CompoundStaticFileElement compoundStaticFileElement = compoundStaticFiles[virtualPath];
            if(compoundStaticFileElement == null) {
                // 未找到文件
                SendErrorResponse(context, HttpStatusCode.NotFound, true, logger);

                return;
            }

            ProcessServiceRequest(context, compoundStaticFileElement, logger);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity.", Justification = "No problem.")]
        private static void ProcessServiceRequest(HttpContext context, CompoundStaticFileElement compoundStaticFileElement, ILogger logger) {
            HttpResponse response = context.Response;
            // The element's cache profile is applied first; the Last-Modified and ETag validators
            // are added to that policy further down.
            WebUtility.SetupCachePolicy(response, compoundStaticFileElement.CacheProfileName);

            // handled means the bytes can go out unchanged: the element has no output encoding and
            // no condition filters of its own. The loop also clears it when any resource has
            // filters. Only in that case is Content-Length known in advance, because filters can
            // change the text.
            bool handled = string.IsNullOrEmpty(compoundStaticFileElement.Encoding) && !compoundStaticFileElement.HasValidConditionFilters();

            StringBuilder contentBuilder = new StringBuilder();
            long contentLength = 0;
            DateTime lastModified = DateTimeMin;
            // Capacity is the resource count, the most dependency paths the loop can add.
            List<string> dependencyFilePaths = new List<string>(compoundStaticFileElement.Resources.Count);

            foreach(ResourceElement resourceElement in compoundStaticFileElement.Resources) {
                // 如果存在作为依赖的文件就取得依赖的文件
                string dependencyFilePath = resourceElement.GetDependencyFilePath();
                // A resource with a dependency file adds that path and its UTC write-time ticks to
                // the ETag input, and lastModified is raised to the newest write time among all
                // such files.
                if(dependencyFilePath != null) {
                    // 维护依赖项列表
                    dependencyFilePaths.Add(dependencyFilePath);

                    // 取得文件最后修改时间
                    DateTime fileLastWriteTimeUtc = File.GetLastWriteTimeUtc(dependencyFilePath);
                    if(lastModified < fileLastWriteTimeUtc) {
                        lastModified = fileLastWriteTimeUtc;
                    }

                    // 以元素文件名和最后修改时间构成内容
                    contentBuilder.AppendLine(dependencyFilePath);
                    // Ticks and lengths are written with the invariant culture, so the ETag input
                    // does not vary with the culture chosen in InitializeCulture.
                    contentBuilder.AppendLine(fileLastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture));
                }

                // 取得元素长度
                long resourceLength = resourceElement.GetContentLength();

                // 累计文件长度 (only resources whose condition holds are sent)
                if(resourceElement.ValidateCondition()) {
                    contentLength += resourceLength;
                }

                // 以文件长度构成内容
                contentBuilder.AppendLine(resourceLength.ToString(CultureInfo.InvariantCulture));

                // 不允许传送
                if(resourceElement.HasValidConditionFilters()) {
                    // One resource with its own filters is enough to send the whole compound file
                    // through the buffered text path.
                    handled = false;
                }
            }

            // 配置缓存依赖项
            response.AddFileDependencies(dependencyFilePaths.ToArray());

            // 生成ETag
            string eTag = SecurityUtility.HashData(contentBuilder.ToString());

            // HasChanges receives the request together with the computed lastModified and eTag; a
            // false result turns the response into a 304 with no content type or length.
            bool hasChanges = HasChanges(context.Request, lastModified, eTag);
            if(hasChanges) {
                // 设置响应头的内容类型
                response.ContentType = GetMimeType(compoundStaticFileElement);

                // Content-Length is sent only when bytes go out untouched; on the text path the
                // element's Encoding, if set, becomes the charset instead.
                if(handled) {
                    // 设置响应头的内容长度
                    response.AppendHeader("Content-Length", contentLength.ToString("0", CultureInfo.InvariantCulture));
                } else {
                    response.Charset = compoundStaticFileElement.Encoding;
                }
            } else {
                // 改写响应代码为“304”
                response.StatusCode = (int)HttpStatusCode.NotModified;
            }

            // 响应头中加入“Last-Modified”
            response.Cache.SetLastModified(lastModified);

            // 响应头中加入“ETag”
            response.Cache.SetETag(eTag);

            // 如果未修改或请求方法为“HEAD”就直接返回
            if(!hasChanges || context.Request.HttpMethod == "HEAD") {
                // 304 and HEAD responses still carry Last-Modified and ETag, set above, and end
                // here without a body.
                return;
            }

            // A false result means a resource failed while being sent. The 404 below takes effect
            // only if nothing was flushed yet, because SendErrorResponse skips responses whose
            // headers are already written.
            if(handled ? TransmitResources(response, compoundStaticFileElement, logger) : WriteResources(response, compoundStaticFileElement, logger)) {
                return;
            }

            // 未找到文件
            SendErrorResponse(context, HttpStatusCode.NotFound, false, logger);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "No problem.")]
        private static bool SendResources(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, SendResourceDelegate sendAssemblyResource, SendResourceDelegate sendFile, bool bufferOutput, ILogger logger) {
            // Set before any resource is written: the transmit path runs unbuffered and the write
            // path buffered.
            response.BufferOutput = bufferOutput;

            foreach(ResourceElement resourceElement in compoundStaticFileElement.Resources) {
                // Resources whose condition fails are skipped; they count toward the ETag computed
                // earlier but not toward the length.
                if(resourceElement.ValidateCondition()) {
                    try {
                        // Resource types other than AssemblyResource and File are passed over
                        // without output.
                        switch(resourceElement.ResourceType) {
                            case ResourceType.AssemblyResource:
                                sendAssemblyResource(response, compoundStaticFileElement, resourceElement);
                                break;

                            case ResourceType.File:
                                sendFile(response, compoundStaticFileElement, resourceElement);
                                break;
                        }
                    }
                    catch(Exception exception) {
                        // The first failing resource stops the loop. It is logged as event 5012
                        // with the compound path and the resource, and later resources are not
                        // sent, although earlier ones may already be in the response.
                        logger.Warning(LoggingTargets.File, 5012, string.Format(CultureInfo.CurrentCulture, Resources.Log_ErrorRelativeResource, compoundStaticFileElement.Path, resourceElement), exception);

                        return false;
                    }
                }
            }

            return true;
        }

        private static bool TransmitResources(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, ILogger logger) {
            return SendResources(response, compoundStaticFileElement, TransmitAssemblyResource, TransmitFile, false, logger);
        }

        private static void TransmitAssemblyResource(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, ResourceElement resourceElement) {
            using(Stream stream = resourceElement.CreateStream()) {
                if(stream != null) {
                    // Copies the resource stream into the output, passing its Length and 8192; a
                    // null stream sends nothing.
                    IOUtility.Copy(stream, response.OutputStream, stream.Length, 8192);
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No problem.")]
        [SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", Justification = "No problem.")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "No problem.")]
        private static void TransmitFile(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, ResourceElement resourceElement) {
            // A file resource is sent from its dependency path; without one, nothing is sent for
            // it.
            string filePath = resourceElement.GetDependencyFilePath();
            if(filePath == null) {
                return;
            }

            // The stream is opened only to learn the file length for TransmitFile. The cast
            // requires CreateStream to yield a FileStream here; an InvalidCastException would be
            // caught and logged by SendResources.
            using(FileStream stream = (FileStream)resourceElement.CreateStream()) {
                if(stream != null) {
                    response.TransmitFile(filePath, 0, stream.Length);
                }
            }
        }

        private static bool WriteResources(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, ILogger logger) {
            // Both resource types share WriteResource, because text is read through CreateStream
            // whatever the source.
            return SendResources(response, compoundStaticFileElement, WriteResource, WriteResource, true, logger);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No problem.")]
        [SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", Justification = "No problem.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No problem.")]
        [SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", Justification = "No problem.")]
        private static void WriteResource(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, ResourceElement resourceElement) {
            using(Stream stream = resourceElement.CreateStream()) {
                if(stream == null) {
                    return;
                }

                char[] buffer = new char[4096];

                // The reader is created with UTF-8 and 8192. Text written with response.Write is
                // encoded again using the response's ContentEncoding.
                using(TextReader reader = new AutoDetectEncodingStreamReader(stream, Encoding.UTF8, 8192)) {
                    // Resource filters run before the element's filters. If ApplyFilters returns
                    // text, the whole filtered string is written; null means no filters applied,
                    // and the content is copied unchanged in 4096-character chunks.
                    string text = ApplyFilters(reader, resourceElement.GetValidConditionFilters(), compoundStaticFileElement.GetValidConditionFilters());
                    if(text != null) {
                        response.Write(text);

                        return;
                    }

                    for(int readbytes = reader.Read(buffer, 0, 4096); readbytes > 0; readbytes = reader.Read(buffer, 0, 4096)) {
                        response.Write(buffer, 0, readbytes);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when every collection is null or empty, which tells WriteResource to stream
        /// the reader instead. The reader is read to the end at most once, at the first non-empty
        /// collection, and each filter's output feeds the next across all collections in order.
        /// Example: (null, [f1, f2]) reads all the text and returns f2(f1(text)).
        /// </summary>
        private static string ApplyFilters(TextReader reader, params StringFilterElementCollection[] filterCollections) {
            string text = null;

            for(int index = 0; index < filterCollections.Length; index++) {
                StringFilterElementCollection filterCollection = filterCollections[index];
                if(filterCollection == null || filterCollection.Count == 0) {
                    continue;
                }

                if(text == null) {
                    text = reader.ReadToEnd();
                }

                foreach(StringFilterElement filter in filterCollection) {
                    // Each Replace receives VariableStringUtility.DefaultResolver along with the
                    // current text.
                    text = filter.Replace(text, VariableStringUtility.DefaultResolver);
                }
            }

            return text;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "No problem.")]
        private static void SendErrorResponse(HttpContext context, Exception exception, ILogger logger) {
            HttpStatusCode httpStatusCode;
            try {
                ServiceErrorStatus serviceErrorStatus;
                string logMessage;
                // Only the status code is used; the resolved service error status and log message
                // are discarded.
                Utility.ResolveResponseStatus(context, exception, out httpStatusCode, out serviceErrorStatus, out logMessage);
            }
            catch(Exception resolveResponseStatusException) {
                // If resolving the status itself throws, event 5011 is logged with the URL and
                // client address, and a 500 is sent instead.
                logger.Warning(LoggingTargets.File, 5011, string.Format(CultureInfo.CurrentCulture, Resources.Log_ErrorResolveResponseStatus, context.Request.RawUrl, context.Request.UserHostAddress), resolveResponseStatusException);

                // 解析出错
                SendErrorResponse(context, HttpStatusCode.InternalServerError, false, logger);

                return;
            }

            SendErrorResponse(context, httpStatusCode, false, logger);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "No problem.")]
        private static void SendErrorResponse(HttpContext context, HttpStatusCode httpStatusCode, bool cacheable, ILogger logger) {
            try {
                HttpResponse response = context.Response;

                // 如果已经写出
                if(IsHeadersWritten(response) || !response.IsClientConnected) {
                    return;
                }

                // Headers set earlier in the request are cleared before the error status is
                // applied.
                response.ClearHeaders();
                response.StatusCode = (int)httpStatusCode;
                // Non-cacheable errors get no-cache, an expiry in 1970 and ValidUntilExpires.
                // Cacheable ones, the 404 for an unknown path and the 405 for a wrong verb, keep
                // whatever cache policy remains.
                if(!cacheable) {
                    response.Cache.SetCacheability(HttpCacheability.NoCache);
                    response.Cache.SetExpires(new DateTime(1970, 1, 1, 0, 0, 0));
                    response.Cache.SetValidUntilExpires(true);
                }
            }
            catch(Exception exception) {
                // Failures while sending the error are logged as event 5005 and swallowed rather
                // than rethrown.
                logger.Warning(LoggingTargets.File, 5005, string.Format(CultureInfo.CurrentCulture, Resources.Log_ErrorSendResponse, context.Request.RawUrl, context.Request.UserHostAddress), exception);
            }
        }

        /// <summary>
        /// Order: the configured MimeType, then a lookup by the extension of the element's Path,
        /// then ApplicationOctetStream. Example: "~/js/all.js" without a MimeType looks up ".js"; a
        /// path with no extension, or a lookup that throws or returns empty, falls back to
        /// octet-stream.
        /// </summary>
        private static string GetMimeType(CompoundStaticFileElement compoundStaticFileElement) {
            string mimeType = compoundStaticFileElement.MimeType;
            if(!string.IsNullOrEmpty(mimeType)) {
                return mimeType;
            }

            string extension = Path.GetExtension(compoundStaticFileElement.Path);
            if(!string.IsNullOrEmpty(extension)) {
                try {
                    mimeType = MimeManager.GetMimeType(extension);
                    if(!string.IsNullOrEmpty(mimeType)) {
                        return mimeType;
                    }
                }
                catch(Exception) {
                    // 静默异常
                }
            }

            return MimeManager.ApplicationOctetStream;
        }

        private void ProcessServiceRequest(HttpContext context, ILogger logger) {
            // 取得请求路径
            string virtualPath;
            // An unparsable path answers a cacheable 404 before any authority check runs.
            if(!TryParseVirtualPath(context, out virtualPath, logger)) {
                // 未找到服务
                SendErrorResponse(context, HttpStatusCode.NotFound, true, logger);

                return;
            }

            // 验证权限
            try {
                ValidateAuthority(context, virtualPath, logger);
                // An override can refuse a request without throwing by setting a non-200 status,
                // which ends processing here.
                if(context.Response.StatusCode != (int)HttpStatusCode.OK) {
                    return;
                }
            }
            catch(ThreadAbortException) {
                // Thread aborts are rethrown without logging, so ProcessRequest handles them.
                throw;
            }
            catch(Exception exception) {
                logger.Information(LoggingTargets.File, 5004, string.Format(CultureInfo.CurrentCulture, Resources.Log_ErrorValidateAuthority, context.Request.RawUrl, context.Request.UserHostAddress), exception);

                // Both cases are first logged as information event 5004. An HttpException keeps
                // its own status through SendErrorResponse(exception), and any other failure
                // becomes 403.
                if(exception is HttpException) {
                    SendErrorResponse(context, exception, logger);
                    return;
                }

                SendErrorResponse(context, HttpStatusCode.Forbidden, false, logger);
                return;
            }

            // GET, POST and HEAD are served the same way, with HEAD stopping before the body; any
            // other verb gets a cacheable 405.
            switch(context.Request.HttpMethod) {
                case "GET":
                case "POST":
                case "HEAD":
                    ProcessServiceRequest(context, virtualPath, logger);
                    break;

                default:
                    SendErrorResponse(context, HttpStatusCode.MethodNotAllowed, true, logger);
                    break;
            }
        }

        /// <summary>
        /// Shared signature for the transmit and write senders, so SendResources can take one
        /// sender per resource type.
        /// </summary>
        private delegate void SendResourceDelegate(HttpResponse response, CompoundStaticFileElement compoundStaticFileElement, ResourceElement resourceElement);
    }
}
