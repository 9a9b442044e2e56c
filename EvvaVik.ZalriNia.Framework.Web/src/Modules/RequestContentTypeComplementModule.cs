/*
 * An HTTP module that, at the start of each request, gives a request with a body but no content
 * type the form-urlencoded type, so that its body can be read as form fields. It relies on a
 * private form cache field of HttpRequest, found by reflection, and does nothing when that field
 * is absent.
 */
using System;
using System.Web;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.Modules
{
    /// <summary>
    /// 请求内容类型补充。
    /// <para>为没有定义“Request.ContentType”属性并且有内容的请求，补充该属性的定义。</para>
    /// </summary>
    public class RequestContentTypeComplementModule : IHttpModule
    {
        #region 字段
        /// <summary>
        /// Private field of HttpRequest that caches the parsed form (Mono names it "form"); it is
        /// null if the running framework has no such field.
        /// </summary>
        private static readonly FieldInfo HttpRequestFormFieldInfo = typeof(HttpRequest).GetField("_form", BindingFlags.Instance | BindingFlags.NonPublic)
            ?? typeof(HttpRequest).GetField("form", BindingFlags.Instance | BindingFlags.NonPublic);
        #endregion

        #region 构造方法
        /// <summary>
        /// 初始化<see cref="RequestContentTypeComplementModule"/>类的一个新实例。
        /// </summary>
        public RequestContentTypeComplementModule()
        {

        }
        #endregion

        #region 方法
        public void Init(HttpApplication application)
        {
            // Without the field, the cache could not be reset after the type changes, so the
            // handler is not registered at all.
            if (RequestContentTypeComplementModule.HttpRequestFormFieldInfo == null)
            {
                return;
            }
            application.BeginRequest += RequestContentTypeComplementModule.HttpApplicationOnBeginRequestHandler;
        }

        public void Dispose()
        {

        }

        private static void HttpApplicationOnBeginRequestHandler(object sender, EventArgs e)
        {
            HttpApplication httpApplication = (HttpApplication)sender;
            HttpContext httpContext = httpApplication.Context;
            if (httpContext == null)
            {
                return;
            }
            HttpRequest httpRequest = httpContext.Request;
            // A content type sent by the client is never overwritten.
            if (!String.IsNullOrEmpty(httpRequest.ContentType))
            {
                return;
            }
            if (httpRequest.ContentLength == 0)
            {
                return;
            }
            httpRequest.ContentType = "application/x-www-form-urlencoded";
            // Clearing the cached form after setting the type discards any form collection parsed
            // earlier under the empty type.
            RequestContentTypeComplementModule.HttpRequestFormFieldInfo.SetValue(httpRequest, null);
        }
        #endregion
    }
}
