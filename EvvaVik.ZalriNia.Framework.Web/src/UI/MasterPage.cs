/*
 * Master page base class. Its constructor applies the control initializer's property defaults and
 * looks up process type information for the concrete master page type. In OnInit that information
 * initializes the page from the request, and argument or validation failures become HTTP 400. View
 * state is kept as a Pair: First holds the base view state and Second the state saved through the
 * process type information. SaveViewState builds the pair and LoadViewState splits it, and
 * malformed state is logged and also answered with 400.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Validator;
using EvvaVik.ZalriNia.Framework.Web.Process;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI
{
    /// <summary>
    /// 提供母版的服务端控制。
    /// </summary>
    [ControlInitializerTarget]
    public class MasterPage : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Looked up by the runtime type, so each derived master page gets the information for its
        /// own class.
        /// </summary>
        private readonly WebProcessTypeInfo webProcessTypeInfo;

        /// <summary>
        /// 初始化<see cref="EvvaVik.ZalriNia.Framework.Web.UI.MasterPage"/>实例。
        /// </summary>
        public MasterPage()
        {
            // Property defaults are applied before the type information is fetched, while the
            // control is still being constructed.
            ControlInitializer.ApplyProperties(this);

            webProcessTypeInfo = WebProcessTypeInfoManager<MasterPage>.Get(GetType());
        }

        /// <summary>
        /// 获取位于页面标记中的指定资源项，并指定它的数据类型。
        /// </summary>
        /// <typeparam name="T">要获取的资源项的数据类型。</typeparam>
        /// <param name="resourceKey">资源项的名称。</param>
        /// <returns>返回的对象。</returns>
        public virtual T GetLocalResource<T>(string resourceKey)
        {
            // Resource lookups delegate to ResourceUtility with this master page as the owning
            // control.
            return ResourceUtility.GetLocalResource<T>(this, resourceKey);
        }

        /// <summary>
        /// 获取本地化为所指定区域性的位于页面标记中的指定资源项，并指定它的数据类型。
        /// </summary>
        /// <typeparam name="T">要获取的资源项的数据类型。</typeparam>
        /// <param name="resourceKey">资源项的名称。</param>
        /// <param name="uiCulture">资源本地化依据的区域性。</param>
        /// <returns>返回的对象。</returns>
        public virtual T GetLocalResource<T>(string resourceKey, CultureInfo uiCulture)
        {
            return ResourceUtility.GetLocalResource<T>(this, resourceKey, uiCulture);
        }

        /// <summary>
        /// 获取位于页面标记中的指定格式的资源项。
        /// </summary>
        /// <param name="resourceKey">资源项的名称。</param>
        /// <param name="args">参数数组。</param>
        /// <returns>指定格式的资源项。</returns>
        public virtual string GetLocalResource(string resourceKey, params object[] args)
        {
            return ResourceUtility.GetLocalResource(this, resourceKey, args);
        }

        /// <summary>
        /// 获取位于页面标记中的指定格式的资源项。
        /// </summary>
        /// <param name="provider">提供格式化信息的对象。</param>
        /// <param name="resourceKey">资源项的名称。</param>
        /// <param name="uiCulture">资源<see cref="CultureInfo"/>。</param>
        /// <param name="args">参数数组。</param>
        /// <returns>指定格式的资源项。</returns>
        public virtual string GetLocalResource(IFormatProvider provider, string resourceKey, CultureInfo uiCulture, params object[] args)
        {
            return ResourceUtility.GetLocalResource(provider, this, resourceKey, uiCulture, args);
        }

        /// <summary>
        /// 引发<see cref="EvvaVik.ZalriNia.Framework.Web.UI.MasterPage.Init"/>事件。
        /// </summary>
        /// <param name="e">事件参数。</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            try
            {
                // The third argument is true only on the first request, not on postbacks.
                webProcessTypeInfo.InitializeTarget(Context, this, !IsPostBack, null);
            }
            catch (Exception ex)
            {
                // Only these two exception types become 400 Bad Request, with the original
                // exception as the inner one.
                if (ex is ArgumentException || ex is ValidationException)
                {
                    // 验证参数合法性失败。
                    throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), ex);
                }
                // Any other failure is rethrown as it is, keeping its stack trace.
                throw;
            }
        }

        /// <summary>
        /// 将以前保存的视图状态还原到 System.Web.UI.Page 对象的服务器控件。
        /// </summary>
        /// <param name="savedState">System.Web.UI.Page.SaveViewState() 方法保存的状态。</param>
        protected override void LoadViewState(object savedState)
        {
            // Null means nothing was saved. SaveViewState returns null when both parts are null.
            if (savedState == null)
            {
                return;
            }

            Pair savedStatePair;
            try
            {
                savedStatePair = savedState as Pair;
                // A state that is not a Pair is rejected here, and the catch below turns it into a
                // 400.
                if (savedStatePair == null)
                {
                    throw new ArgumentException(Resources.Argument_InvalidObject, "savedState");
                }

                if (savedStatePair.Second != null)
                {
                    // Second holds the members saved by the process type information and is loaded
                    // before the base state.
                    webProcessTypeInfo.LoadViewStateMember(this, savedStatePair.Second);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown untouched, so an aborted request is neither logged nor wrapped as a
                // 400.
                throw;
            }
            catch (Exception ex)
            {
                WebUtility.GetPageLogger().Debug(5202, Resources.Log_Page_MasterPage_InvalidViewState, Request.Path, AppRelativeVirtualPath);

                if (ex is HttpException)
                {
                    // An HttpException already carries a status and passes through after the debug
                    // log.
                    throw;
                }

                throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), ex);
            }

            // The base state is restored only after the pair has been checked, and only when it is
            // present.
            if (savedStatePair.First != null)
            {
                base.LoadViewState(savedStatePair.First);
            }
        }

        /// <summary>
        /// 保存呈现所需的服务器控件视图状态信息。
        /// </summary>
        /// <returns>保存的状态。</returns>
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            // The pair order, base first and process state second, must match what LoadViewState
            // reads.
            object webState = webProcessTypeInfo.SaveViewStateMember(this);
            if (baseState == null && webState == null)
            {
                return null;
            }
            return new Pair(baseState, webState);
        }
    }
}
