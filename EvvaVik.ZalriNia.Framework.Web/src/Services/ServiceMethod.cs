using System;
using System.Reflection;
using System.Threading;
using System.Security.Principal;
#if MONO
using System.Web.UI;
#endif
using System.Web;
using System.Web.SessionState;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Validator;
using EvvaVik.ZalriNia.Framework.Web.Handlers;
using EvvaVik.ZalriNia.Framework.Web.Process;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Services
{
    /// <summary>
    /// 服务调用的基类。除函数 System.Object.ToString() 等遵从 .NET 使用规范外，其他函数可重写。
    /// </summary>
    /// <typeparam name="TResponse">引用本次方法的响应类型，该泛型参数必须和当前子类本身一致，不可继承或跳跃性继承。</typeparam>
    public abstract class ServiceMethod<TResponse> : IServiceMethod, IWebHandler, IDisposable
    {
        private static readonly PropertyInfo HttpContextTempErrorPropertyInfo = typeof(HttpContext).GetProperty("TempError", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(Exception), new Type[0], null);

        /// <summary>当前的请求上下文。</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private HttpContext currentContext;
        /// <summary>日志。</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ILogger serviceLogger;
        /// <summary>Web 进程类型信息。</summary>
        private WebProcessTypeInfo webProcessTypeInfo;
        /// <summary>数据库连接。</summary>
        private IDictionary<string, ICommonDbConnection> connections;
        /// <summary>只读的数据库连接。</summary>
        private ReadOnlyDictionary<string, ICommonDbConnection> readOnlyConnections;
        /// <summary>是否已被处理过 (Dispose)。[重要][表示一个请求可能同时命中本对象多次]</summary>
        private bool alreadyDisposed = false;

        /// <summary>创建服务并调用当前的服务实现重写。</summary>
        /// <returns>返回调用的结果。</returns>
        protected abstract TResponse Execute();

        #region 事件
        /// <summary>对象初始化时发生。</summary>
        public event EventHandler Init;
        /// <summary>开始执行时发生。</summary>
        public event EventHandler Load;
        /// <summary>执行后发生。</summary>
        public event EventHandler Unload;
        /// <summary>发生错误时发生。</summary>
        public event EventHandler Error;
        #endregion

        #region 属性
        /// <summary>获取 System.Web.HttpApplicationState 对象。</summary>
        /// <returns>当前的 System.Web.HttpApplicationState。</returns>
        public HttpApplicationState Application
        {
            get { return currentContext.Application; }
        }

        /// <summary>获取 System.Web.HttpServerUtility 对象。</summary>
        /// <returns>当前的 System.Web.HttpServerUtility。</returns>
        public HttpServerUtility Server
        {
            get { return currentContext.Server; }
        }

        /// <summary>获取 System.Web.SessionState.HttpSessionState 对象。</summary>
        /// <returns>当前的 System.Web.HttpSessionState。</returns>
        public virtual HttpSessionState Session
        {
            get { return currentContext.Session; }
        }

        /// <summary>获取对当前的 HTTP 请求进行访问的 System.Web.HttpRequest 对象。</summary>
        /// <returns>当前的 System.Web.HttpRequest。</returns>
        public HttpRequest Request
        {
            get { return currentContext.Request; }
        }

        /// <summary>获取当前 HTTP 响应的 System.Web.HttpResponse 对象。</summary>
        /// <returns>当前的 System.Web.HttpResponse。</returns>
        public HttpResponse Response
        {
            get { return currentContext.Response; }
        }

        /// <summary>获取由某个身份标识对象表示的用户的相关安全信息。</summary>
        /// <returns>当前用户的安全主体。</returns>
        public IPrincipal User
        {
            get { return currentContext.User; }
        }

        /// <summary>日志。</summary>
        public ILogger Logger
        {
            get { return serviceLogger; }
        }

        /// <summary>与框架有关的数据库连接。</summary>
        public virtual IDictionary<string, ICommonDbConnection> Connections
        {
            get
            {
                EnsureConnectionDictionary();
                return readOnlyConnections;
            }
        }

        /// <summary>获取或设置所有区域设置的线程的默认区域。</summary>
        /// <returns>实现 System.Globalization.CultureInfo 的对象，它表示当前线程在运行所有区域设置的默认区域。</returns>
        public string Culture
        {
            get { return ((HttpHandlerBase)Context.Handler).Culture; }
            set { ((HttpHandlerBase)Context.Handler).Culture = value; }
        }

        /// <summary>获取或设置当前线程的当前用户界面区域性。</summary>
        /// <returns>System.Globalization.CultureInfo，用于为当前线程定义当前的区域性和当前用户界面区域性。</returns>
        public string UICulture
        {
            get { return ((HttpHandlerBase)Context.Handler).UICulture; }
            set { ((HttpHandlerBase)Context.Handler).UICulture = value; }
        }

        /// <summary>当前的请求上下文。</summary>
        protected virtual HttpContext Context
        {
            get { return currentContext; }
        }
        #endregion


        /// <summary>执行与释放或重置非托管资源关联的应用程序定义的任务。</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        object IServiceMethod.Execute(HttpContext context, ILogger logger)
        {
            return ProcessRequest(context, logger);
        }

        /// <summary>引发 Init 事件。</summary>
        /// <param name="e">一个包含事件数据的 System.EventArgs。</param>
        protected virtual void OnInit(EventArgs e)
        {
            EventHandler handler = Init;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>引发 Load 事件。</summary>
        /// <param name="e">一个包含事件数据的 System.EventArgs。</param>
        protected virtual void OnLoad(EventArgs e)
        {
            EventHandler handler = Load;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>引发 Unload 事件。</summary>
        /// <param name="e">一个包含事件数据的 System.EventArgs。</param>
        protected virtual void OnUnload(EventArgs e)
        {
            EventHandler handler = Unload;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>引发 Error 事件。</summary>
        /// <param name="e">一个包含事件数据的 System.EventArgs。</param>
        protected virtual void OnError(EventArgs e)
        {
            EventHandler handler = Error;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>协议初始化。</summary>
        protected virtual bool ProtocolInitialize()
        {
            #region OPTIONS
            return !Utility.IsOptionsMethod(Request);
            #endregion
        }

        /// <summary>基础结构初始化。</summary>
        protected virtual void FrameworkInitialize()
        {
            EnsureConnectionDictionary();
            webProcessTypeInfo.InitializeByConfiguration(this, connections);
            InitializeCulture();
        }

        protected virtual void InitializeCulture()
        {
        }

        /// <summary>请求初始化。</summary>
        protected virtual void RequestInitialize()
        {
            try
			{
				webProcessTypeInfo.InitializeByRequest(Context, this, true);
			}
            catch (Exception exception)
            {
                if ((exception is System.ArgumentException) || (exception is ValidationException))
                    throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), exception);
                throw;
            }
        }

        /// <summary>服务方法初始化。</summary>
        protected virtual void ServiceMethodInitialize()
        {
            try
            {
                ValidateParameters();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                if (exception is HttpException)
                    throw;
                throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), exception);
            }
            try
            {
                ValidateAuthority();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                if (exception is HttpException)
                    throw;
                throw new HttpException(403, HttpWorkerRequest.GetStatusDescription(403), exception);
            }
        }

        /// <summary>服务方法释放。</summary>
        /// <remarks>服务方法释放发生在服务请求序列执行之后和服务请求释放之前。</remarks>
        protected virtual void ServiceMethodDispose(bool disposing)
        {
        }

        /// <summary>验证参数。</summary>
        /// <remarks>一旦发生异常将验证失败。</remarks>
        protected virtual void ValidateParameters()
        {
        }

        /// <summary>验证权限。</summary>
        /// <remarks>一旦发生异常将验证失败。</remarks>
        protected virtual void ValidateAuthority()
        {
        }


        #region 私有方法
        private object ProcessRequest(HttpContext httpContext, ILogger logger)
        {
            currentContext = httpContext;
            serviceLogger = logger;
            try
            {
                return ProcessRequest();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                try
                {
                    SetHttpContextTempError(exception);
                    OnError(EventArgs.Empty);
                }
                finally
                {
                    SetHttpContextTempError(null);
                }
                throw;
            }
        }

        private object ProcessRequest()
        {
            ILogger log = serviceLogger;
            TraceContext trace = currentContext.Trace;
            bool tracing = trace.IsEnabled;
            WebDebugging.LogExecute(log, GetType());
            if (tracing)
                trace.Write("service", "Begin ProtocolInitialize");
            bool protocolExecuted = ProtocolInitialize();
            if (tracing)
                trace.Write("service", "End ProtocolInitialize");
            if (!protocolExecuted)
            {
                trace.Write("service", "Exit (Protocol)");
                return null;
            }
            if (tracing)
                trace.Write("service", "Begin FrameworkInitialize");
            webProcessTypeInfo = WebProcessTypeInfoManager<ServiceMethod<TResponse>>.Get(GetType());
            FrameworkInitialize();
            if (tracing)
                trace.Write("service", "End FrameworkInitialize");
            if (tracing)
                trace.Write("service", "Begin RequestInitialize");
            RequestInitialize();
            if (tracing)
                trace.Write("service", "End RequestInitialize");
            if (tracing)
                trace.Write("service", "Begin ServiceMethodInitialize");
            ServiceMethodInitialize();
            if (tracing)
                trace.Write("service", "End ServiceMethodInitialize");
            if (tracing)
                trace.Write("service", "Begin Init");
            OnInit(EventArgs.Empty);
            if (tracing)
                trace.Write("service", "End Init");
            if (tracing)
                trace.Write("service", "Begin Load");
            OnLoad(EventArgs.Empty);
            if (tracing)
                trace.Write("service", "End Load");
            if (tracing)
                trace.Write("service", "Begin Execute");
            TResponse result = Execute();
            if (tracing)
                trace.Write("service", "End Execute");
            if (tracing)
                trace.Write("service", "Begin Unload");
            OnUnload(EventArgs.Empty);
            if (tracing)
                trace.Write("service", "End Unload");
            return result;
        }

        /// <summary>释放资源。</summary>
        /// <param name="disposing">是否正在释放 (该参数等于 true 即 <c>disposing</c> 等于 true) 或终止。</param>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                ServiceMethodDispose(false);
                return;
            }
            if (alreadyDisposed)
                return;
            alreadyDisposed = true;
            if (Context != null && Context.Trace.IsEnabled)
                Context.Trace.Write("service", "Begin Dispose");
            try
            {
                ServiceMethodDispose(true);
            }
            finally
            {
                if (connections != null)
                {
                    foreach (KeyValuePair<string, ICommonDbConnection> pair in connections)
                    {
                        try
                        {
                            pair.Value.Dispose();
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                        catch (Exception exception)
                        {
                            (serviceLogger ?? Logging.Service).Warning(LoggingTargets.All, 5312, Resources.Log_ConnectionCannotDispose, Request.Path, pair.Key, exception);
                        }
                    }
                    connections = null;
                    readOnlyConnections = null;
                }
            }
            if (Context != null && Context.Trace.IsEnabled)
                Context.Trace.Write("service", "End Dispose");
        }

        private void EnsureConnectionDictionary()
        {
            if (connections == null)
            {
                connections = new Dictionary<string, ICommonDbConnection>();
                readOnlyConnections = new ReadOnlyDictionary<string, ICommonDbConnection>(connections);
            }
        }

        private void SetHttpContextTempError(Exception exception)
        {
            if (HttpContextTempErrorPropertyInfo == null)
                return;
            try
            {
                HttpContextTempErrorPropertyInfo.SetValue(currentContext, exception, null);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception setErrorException)
            {
                // 记录异常 To Log System
                serviceLogger.Debug(5311, Utility.Format(Resources.Log_CannotSetHttpContextTempErrorProperty, (exception != null) ? exception.Message : null), setErrorException);
            }
        }
        #endregion
    }
}
