/*
 * Base page that wraps the ASP.NET page life cycle with request logging, configuration-driven
 * setup, request value binding, extra member state in view state, and per-page database
 * connections. ProcessRequest attaches a logger to the context and logs the start and end of the
 * request. FrameworkInitialize obtains the type's WebProcessTypeInfo and fills the connection map
 * from configuration. OnPreInit then binds request values, applies configured properties and runs
 * the parameter and authority hooks, turning their failures into 400 or 403. Each life-cycle
 * override records the first ThreadAbortException and OnError records the first error, both for
 * the final log. Dispose runs the PageDispose hook once and then disposes the connections.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using EvvaVik.ZalriNia.Framework;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Collection;
    using EvvaVik.ZalriNia.Framework.Data;
    using EvvaVik.ZalriNia.Framework.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Reflection;
    using EvvaVik.ZalriNia.Framework.Validator;
    using EvvaVik.ZalriNia.Framework.Web.Process;
    using WebProperties = EvvaVik.ZalriNia.Framework.Web.Properties;

    /// <summary>
    /// ページモデルへの基本的な実装を提供するページクラスです。
    /// </summary>
    [ControlInitializerTargetAttribute]
    public class Page : VerbosePage, IWebHandler {

        /// <summary>
        /// Taken from, or attached to, the current HttpContext in ProcessRequest and null until
        /// then. The members that log (FrameworkInitialize, LoadViewState, DisposeConnections)
        /// therefore depend on ProcessRequest having run first.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ILogger logger;

        /// <summary>
        /// Per-type metadata set in FrameworkInitialize. RequestInitialize, LoadViewState and
        /// SaveViewState dereference it, so they must run after FrameworkInitialize.
        /// </summary>
        WebProcessTypeInfo webProcessTypeInfo;

        /// <summary>
        /// Mutable map keyed by connection name. It is filled by InitializeByConfiguration and
        /// emptied by DisposeConnections, and it is null before EnsureConnectionDictionary runs and
        /// again after disposal.
        /// </summary>
        IDictionary<string, ICommonDbConnection> connections;

        /// <summary>
        /// Read-only wrapper over connections and the only form handed out through the Connections
        /// property. It is created and cleared together with connections.
        /// </summary>
        ReadOnlyDictionary<string, ICommonDbConnection> readOnlyConnections;

        /// <summary>
        /// Groups passed to Validate, in call order with duplicates kept. It stays null when
        /// Validate was never called, so CheckedValidationGroups can return null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IList<string> validationGroups;

        /// <summary>
        /// First error seen by OnError, always held as an HttpException; later errors do not
        /// replace it. ProcessRequest passes it to LogFinished and then leaves the response out of
        /// that log.
        /// </summary>
        HttpException firstHttpException;

        /// <summary>
        /// First abort caught by any life-cycle override. ProcessRequest logs it in place of the
        /// abort that reaches it, so the log reports where the abort first surfaced.
        /// </summary>
        ThreadAbortException firstThreadAbortException;

        /// <summary>
        /// Set once Dispose(true) starts, so repeated calls neither rerun PageDispose nor dispose
        /// the connections twice.
        /// </summary>
        bool alreadyDisposed;

        #region constructor

        /// <summary>
        /// Page クラスの新しいインスタンスを初期化します。
        /// </summary>
        public Page() {
        }

        #endregion

        /// <summary>
        /// アプリケーションのログ出力に使用するロガーを取得します。
        /// </summary>
        public ILogger Logger {
            get { return this.logger; }
        }

        /// <summary>
        /// このページで利用可能な接続名ディクショナリーを取得します。
        /// </summary>
        public virtual IDictionary<string, ICommonDbConnection> Connections {
            // Creates the map on first access, so callers never get null. That holds even before
            // FrameworkInitialize, and after disposal, when a fresh empty map is returned.
            get {
                this.EnsureConnectionDictionary();
                return this.readOnlyConnections;
            }
        }

        #region internal

        /// <summary>
        /// アプリケーションドメイン内でアクティブになっている現在のページを取得します。
        /// </summary>
        /// <returns>このアプリケーションドメイン内でアクティブになっている現在のページを表わす Page。</returns>
        internal static Page Current {
            // Null outside a request, and also when the request's handler is not this Page type,
            // for example a plain IHttpHandler.
            get {
                HttpContext context = HttpContext.Current;
                if (context == null) {
                    return null;
                }
                return context.Handler as Page;
            }
        }

        /// <summary>
        /// ページ要求に対して明示的に妥当性検証を行った、検証グループのリストを取得します。
        /// </summary>
        internal IList<string> CheckedValidationGroups {
            get { return this.validationGroups; }
        }

        #endregion

        /// <summary>
        /// 通常ページの処理に使用したリソースを解放します。
        /// </summary>
        public override void Dispose() {
            // base.Dispose runs in finally, so the base cleanup still happens when PageDispose
            // throws.
            try {
                this.Dispose(true);
            } finally {
                base.Dispose();
            }
        }

        /// <summary>
        /// 通常ページの要求を処理します。
        /// </summary>
        /// <param name="context">派生クラスが処理する際に、現在の HTTP 要求を使用できるようにする System.Web.HttpContext オブジェクト。</param>
        public override void ProcessRequest(HttpContext context) {
            // Reuses a logger already attached to this HttpContext, so everything in the same
            // request logs through one instance. Otherwise a new page logger is created and
            // attached for later users.
            this.logger = WebLogger.GetInstance(context);
            if (this.logger == null) {
                this.logger = new WebLogger(Logging.Page, WebManager.PrepareCounter());
                WebLogger.SetInstance(context, this.logger);
            }

            // The stopwatch exists only when information logging is on; otherwise the elapsed time
            // is passed as null.
            Stopwatch processStopwatch = this.logger.InformationEnabled() ? Stopwatch.StartNew() : null;
            WebDebugging.LogRequest(this.logger, context.Request);

            // Set when the request ends in a ThreadAbortException, so the finally block does not
            // also log a normal finish.
            bool aborted = false;
            try {
                base.ProcessRequest(context);
            } catch (HttpUnhandledException exception) {
                // Mono answers with the status of this wrapper alone (500), so an HttpException
                // of the page itself, such as the 400 and 403 below, is thrown on as it is.
                HttpException httpException = exception.InnerException as HttpException;
                if (httpException == null || httpException is HttpUnhandledException) {
                    throw;
                }
                // Capture(...).Throw rethrows the inner exception with its original stack trace in
                // place of the wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(httpException).Throw();
                throw;
            } catch (ThreadAbortException exception) {
                // Prefers the abort recorded by a life-cycle override, which shows where the abort
                // began, over the one caught here.
                WebDebugging.LogAborted(this.logger, this.firstThreadAbortException ?? exception, processStopwatch == null ? (TimeSpan?) null : processStopwatch.Elapsed);
                aborted = true;
                throw;
            } finally {
                if (!aborted) {
                    // The response is passed only when OnError recorded nothing; otherwise the
                    // recorded HttpException is logged instead.
                    WebDebugging.LogFinished(
                        this.logger,
                        (this.firstHttpException == null) ? this.Context.Response : null,
                        null,
                        this.firstHttpException,
                        processStopwatch == null ? (TimeSpan?) null : processStopwatch.Elapsed);
                }
            }
        }

        /// <summary>
        /// 指定した検証グループのサーバー側の妥当性検証を実行し、検証グループを記録します。
        /// </summary>
        /// <param name="validationGroup">検証グループ名。</param>
        public override void Validate(string validationGroup) {
            // The group is recorded after base validation runs, and repeats are appended again;
            // for example, calling Validate("a") twice gives ["a", "a"].
            base.Validate(validationGroup);
            if (this.validationGroups == null) {
                this.validationGroups = new List<string>();
            }
            this.validationGroups.Add(validationGroup);
        }

        /// <summary>
        /// ローカルなリソースを取得します。
        /// </summary>
        /// <typeparam name="T">リソースの型。</typeparam>
        /// <param name="resourceKey">リソースキー。</param>
        /// <returns>ローカルリソースのインスタンスを返します。</returns>
        public virtual T GetLocalResource<T>(string resourceKey) {
            // Each GetLocalResource overload passes this page as the resource owner to
            // ResourceUtility; the string overloads fix T to string.
            return ResourceUtility.GetLocalResource<T>(this, resourceKey);
        }

        /// <summary>
        /// 指定したカルチャのローカルなリソースを取得します。
        /// </summary>
        /// <typeparam name="T">リソースの型。</typeparam>
        /// <param name="resourceKey">リソースキー。</param>
        /// <param name="uiCulture">カルチャ情報。</param>
        /// <returns>ローカルリソースのインスタンスを返します。</returns>
        public virtual T GetLocalResource<T>(string resourceKey, CultureInfo uiCulture) {
            return ResourceUtility.GetLocalResource<T>(this, resourceKey, uiCulture);
        }

        /// <summary>
        /// ローカルなリソースを文字列型で取得します。
        /// </summary>
        /// <param name="resourceKey">リソースキー。</param>
        /// <returns>文字列型のローカルなリソースを返します。</returns>
        public virtual string GetLocalResource(string resourceKey) {
            return ResourceUtility.GetLocalResource<string>(this, resourceKey);
        }

        /// <summary>
        /// 指定したカルチャの文字列型のローカルなリソースを取得します。
        /// </summary>
        /// <param name="resourceKey">リソースキー。</param>
        /// <param name="uiCulture">カルチャ情報。</param>
        /// <returns>文字列型のローカルなリソースを返します。</returns>
        public virtual string GetLocalResource(string resourceKey, CultureInfo uiCulture) {
            return ResourceUtility.GetLocalResource<string>(this, resourceKey, uiCulture);
        }

        /// <summary>
        /// ローカルリソースの文字列を書式設定して返します。
        /// </summary>
        /// <param name="resourceKey">書式設定する文字列に関連付けられているリソースのキー。</param>
        /// <param name="args">書式設定する複合引数。</param>
        /// <returns>書式設定したローカルリソースの文字列を返します。</returns>
        public virtual string GetLocalResource(string resourceKey, params object[] args) {
            return ResourceUtility.GetLocalResource(this, resourceKey, args);
        }

        /// <summary>
        /// 指定したカルチャのローカルリソースの文字列を書式設定して返します。
        /// </summary>
        /// <param name="provider">書式プロバイダー。</param>
        /// <param name="resourceKey">書式設定する文字列に関連付けられているリソースのキー。</param>
        /// <param name="uiCulture">カルチャ情報。</param>
        /// <param name="args">書式設定する複合引数。</param>
        /// <returns>書式設定したローカルリソースの文字列を返します。</returns>
        public virtual string GetLocalResource(IFormatProvider provider, string resourceKey, CultureInfo uiCulture, params object[] args) {
            return ResourceUtility.GetLocalResource(provider, this, resourceKey, uiCulture, args);
        }

        #region ThreadAbortException Control

        /// <summary>
        /// コントロールのポストバック呼出しのイベント登録を指定します。
        /// </summary>
        /// <param name="control">ポストバック呼出しのイベントを登録するコントロール。</param>
        public override void RegisterRequiresRaiseEvent(IPostBackEventHandler control) {
            // Like each life-cycle override in this class, this records the first
            // ThreadAbortException and rethrows it unchanged. One example is the abort raised by
            // Response.Redirect inside a handler.
            try {
                base.RegisterRequiresRaiseEvent(control);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// 指定した ID のコントロールを検索します。
        /// </summary>
        /// <param name="id">検索するコントロールの ID。</param>
        /// <returns>指定された id に一致するサーバーコントロール。一致するコントロールがない場合は null を返します。</returns>
        public override Control FindControl(string id) {
            try {
                return base.FindControl(id);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページ要求の種類を特定し、ポストバックデータを取得します。
        /// </summary>
        /// <returns>ポストバックデータのコレクション。ポストバックでない場合は <c>null</c> を返します。</returns>
        protected override NameValueCollection DeterminePostBackMode() {
            try {
                return base.DeterminePostBackMode();
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }
        #endregion

        #region page life-cycle

        /// <summary>
        /// ASP.NET サーバーコントロールモデルの処理で使用するカスタムオブジェクト群を初期化します。
        /// </summary>
        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand)]
        protected override void FrameworkInitialize() {
            try {
#pragma warning disable 618
                if (Trace.IsEnabled) {
                    Trace.Write("aspx.page", "Begin FrameworkInitialize");
                }
                // Request parameters and the concrete page type are logged before any
                // initialization takes place.
                WebDebugging.LogParameter(this.logger, this.Context);
                WebDebugging.LogExecute(this.logger, WebUtility.GetPageType(this.GetType()));

                // Must be set before RequestInitialize, LoadViewState and SaveViewState use it.
                this.webProcessTypeInfo = WebProcessTypeInfoManager<Page>.Get(this.GetType());
                // The map has to exist first, because InitializeByConfiguration receives the
                // mutable dictionary and fills it.
                this.EnsureConnectionDictionary();
                this.webProcessTypeInfo.InitializeByConfiguration(this, this.connections);

                base.FrameworkInitialize();
                if (Trace.IsEnabled) {
                    Trace.Write("aspx.page", "End FrameworkInitialize");
                }
#pragma warning restore 618
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページの初期化前に発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnPreInit(EventArgs e) {
            try {
#pragma warning disable 618
                if (Trace.IsEnabled) {
                    Trace.Write("aspx.page", "Begin RequestInitialize");
                }
                // RequestInitialize runs before PageInitialize, so request values are bound before
                // ValidateParameters and ValidateAuthority inspect them. Both run before
                // base.OnPreInit, so PreInit handlers see a page that is already bound and
                // checked.
                this.RequestInitialize();
                if (Trace.IsEnabled) {
                    Trace.Write("aspx.page", "End RequestInitialize");
                }

                if (Trace.IsEnabled) {
                    Trace.Write("aspx.page", "Begin PageInitialize");
                }
                this.PageInitialize();
                if (Trace.IsEnabled) {
                    Trace.Write("aspx.page", "End PageInitialize");
                }
                base.OnPreInit(e);
#pragma warning restore 618
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページの初期化工程で発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnInit(EventArgs e) {
            try {
                base.OnInit(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページ初期化工程の完遂時に発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnInitComplete(EventArgs e) {
            try {
                base.OnInitComplete(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページのロード前工程で発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnPreLoad(EventArgs e) {
            try {
                base.OnPreLoad(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページのロード工程で発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnLoad(EventArgs e) {
            try {
                base.OnLoad(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ポストバックを発生させたコントロールに、ポストバックイベントを通知します。
        /// </summary>
        /// <param name="sourceControl">ポストバックイベントを処理するコントロール。</param>
        /// <param name="eventArgument">ポストバックイベントの引数。</param>
        protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument) {
            try {
                base.RaisePostBackEvent(sourceControl, eventArgument);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページのロード工程の完了時に発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnLoadComplete(EventArgs e) {
            try {
                base.OnLoadComplete(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        ///<summary>
        ///ページライフサイクルの描画前工程で発生するイベント処理を実行します。
        ///</summary>
        ///<param name="e">イベントのデータ。</param>
        protected override void OnPreRender(EventArgs e) {
            try {
                base.OnPreRender(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// 描画前工程の完了時に発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnPreRenderComplete(EventArgs e) {
            try {
                base.OnPreRenderComplete(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページの状態保存の完了時に発生するイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnSaveStateComplete(EventArgs e) {
            try {
                base.OnSaveStateComplete(e);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページの内容をレンダリングします。
        /// </summary>
        /// <param name="writer">クライアント環境へのレンダリング出力を記述する HtmlTextWriter。</param>
        protected override void Render(HtmlTextWriter writer) {
            try {
                base.Render(writer);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }
        #endregion

        #region extension
        /// <summary>
        /// ページのリクエスト初期化工程で発生するイベント処理を実行します。
        /// </summary>
        protected virtual void RequestInitialize() {
            try {
                // The last argument is true only on the first, non-postback request.
                webProcessTypeInfo.InitializeByRequest(this.Context, this, !this.IsPostBack);
            } catch (Exception exception) {
                // Invalid request values become 400 Bad Request, with the original exception kept
                // as the inner exception. Any other exception, an abort included, propagates
                // unchanged.
                if (exception is ArgumentException || exception is ValidationException) {
                    throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), exception);
                }
                throw;
            }
        }

        /// <summary>
        /// ページのオブジェクト初期化工程で発生するイベント処理を実行します。
        /// </summary>
        protected virtual void PageInitialize() {
            // Configured property defaults for the page type are applied before the validation
            // hooks run.
            ControlInitializer.ApplyProperties(this);
            // Parameters are validated only on the initial request, not on postbacks.
            if (!this.IsPostBack) {
                try {
                    this.ValidateParameters();
                } catch (ThreadAbortException) {
                    // Aborts such as the one from Response.Redirect pass through unchanged instead
                    // of becoming 400 or 403.
                    throw;
                } catch (Exception exception) {
                    // An HttpException thrown by the hook keeps its own status. Any other
                    // exception becomes 400; for example, a FormatException from parsing a query
                    // value ends as Bad Request.
                    if (exception is HttpException) {
                        throw;
                    }
                    throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), exception);
                }
            }
            try {
                // Authority is checked on every request, postbacks included.
                this.ValidateAuthority();
            } catch (ThreadAbortException) {
                throw;
            } catch (Exception exception) {
                if (exception is HttpException) {
                    throw;
                }
                // A non-HTTP failure from ValidateAuthority becomes 403 Forbidden; for example, an
                // UnauthorizedAccessException ends as 403.
                throw new HttpException(403, HttpWorkerRequest.GetStatusDescription(403), exception);
            }
        }

        /// <summary>
        /// 保存先からページの状態を読込みます。
        /// </summary>
        /// <returns>保存先から読み込んだページの状態。</returns>
        protected override object LoadPageStateFromPersistenceMedium() {
            try {
                return base.LoadPageStateFromPersistenceMedium();
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// 保存先にページの状態を書込みます。
        /// </summary>
        /// <param name="state">保存するステートオブジェクト。</param>
        protected override void SavePageStateToPersistenceMedium(object state) {
            try {
                base.SavePageStateToPersistenceMedium(state);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// 保存されたコントロールの状態を読み込みます。
        /// </summary>
        protected override void LoadControlState(object savedState) {
            try {
                base.LoadControlState(savedState);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// コントロールの状態を保存します。
        /// </summary>
        protected override object SaveControlState() {
            try {
                return base.SaveControlState();
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// 保存されていたページのビューステートを復元します。
        /// </summary>
        /// <param name="savedState">保存されたビューステートの値を表すオブジェクト。</param>
        protected override void LoadViewState(object savedState) {
            try {
                // Null means nothing was saved, which matches SaveViewState returning null when
                // both parts are empty.
                if (savedState == null) {
                    return;
                }
                // Expects the Pair built by SaveViewState, with the base state in First and the
                // member state in Second. Any other object is rejected and ends as 400.
                Pair pair = savedState as Pair;
                if (pair == null) {
                    throw new ArgumentException(WebProperties.Resources.Argument_InvalidObject, "savedState");
                }
                if (pair.Second != null) {
                    // Member state is restored before the base view state.
                    this.webProcessTypeInfo.LoadViewStateMember(this, pair.Second);
                }
                if (pair.First != null) {
                    base.LoadViewState(pair.First);
                }
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            } catch (Exception exception) {
                // Any failure other than an abort is logged at debug level with the request path
                // and reported as 400; an HttpException keeps its own status.
                this.logger.Debug(5201, WebProperties.Resources.Log_Page_Page_InvalidViewState, Request.Path);
                if (exception is HttpException) {
                    throw;
                }
                throw new HttpException(400, HttpWorkerRequest.GetStatusDescription(400), exception);
            }
        }

        /// <summary>
        /// ページのビューステートを保存します。
        /// </summary>
        /// <returns>保存するビューステート。格納する状態がない場合は null を返します。</returns>
        protected override object SaveViewState() {
            try {
                // Base state goes into First and member state into Second, the layout
                // LoadViewState reads back. No Pair is stored when both parts are null.
                object vsNext = base.SaveViewState();
                object vsMe = this.webProcessTypeInfo.SaveViewStateMember(this);
                return (vsNext == null && vsMe == null) ? null : new Pair(vsNext, vsMe);
            } catch (ThreadAbortException exception) {
                this.StoreThreadAbortException(exception);
                throw;
            }
        }

        /// <summary>
        /// ページでエラーが発生した時のイベント処理を実行します。
        /// </summary>
        /// <param name="e">イベントのデータ。</param>
        protected override void OnError(EventArgs e) {
            // Base handlers run first, and only the first error is kept. A non-HTTP error, or a
            // missing one, is wrapped in HttpUnhandledException, so the finish log always receives
            // an HttpException.
            base.OnError(e);
            if (this.firstHttpException == null) {
                this.firstHttpException = (this.Context.Error as HttpException) ?? new HttpUnhandledException(null, this.Context.Error);
            }
        }

        /// <summary>
        /// ページが使用したリソースの解放処理を実装します。
        /// </summary>
        /// <param name="disposing">Dispose メソッドから呼び出された場合は <c>true</c>。</param>
        protected virtual void PageDispose(bool disposing) {
        }

        /// <summary>
        /// 要求パラメータの値の妥当性について調査します。
        /// </summary>
        protected virtual void ValidateParameters() {
        }

        /// <summary>
        /// 現在の要求ユーザー情報を基にページのアクセス権を調べます。
        /// </summary>
        protected virtual void ValidateAuthority() {
        }
        #endregion

        #region Dispose
        void Dispose(bool disposing) {
            // A call with disposing false only runs the PageDispose hook; the guard and the
            // connection cleanup apply only to Dispose(true).
            if (!disposing) {
                this.PageDispose(false);
                return;
            }
            // すでに解放されていたら終了する
            if (this.alreadyDisposed) return;
            // Set before PageDispose, so a Dispose call made again from inside the hook returns at
            // once.
            this.alreadyDisposed = true;
#pragma warning disable 618
            // Trace is consulted only while a context is attached.
            if (this.Context != null && Trace.IsEnabled) {
                Trace.Write("aspx.page", "Begin Dispose");
            }
            try {
                this.PageDispose(true);
            } finally {
                // Exception が発生しても正常解放扱いとする
                this.alreadyDisposed = true;
                // Connections are disposed in finally, so they are released even when PageDispose
                // throws.
                this.DisposeConnections();
            }
            if (this.Context != null && Trace.IsEnabled) {
                Trace.Write("aspx.page", "End Dispose");
            }
#pragma warning restore 618
        }

        void DisposeConnections() {
            if (this.connections == null) return;
            // Each connection is disposed on its own. A failure is logged as a warning with the
            // request path and connection name, and the loop moves on. An abort is cancelled with
            // Thread.ResetAbort so the remaining connections are still disposed.
            foreach (KeyValuePair<string, ICommonDbConnection> pair in this.connections) {
                try {
                    pair.Value.Dispose();
                } catch (ThreadAbortException) {
                    Thread.ResetAbort();
                } catch (Exception exception) {
                    this.logger.Warning(LoggingTargets.Framework, 5205, Utility.Format(WebProperties.Resources.Log_ConnectionCannotDispose, this.Request.Path, pair.Key), exception);
                }
            }
            // Both references are cleared, so a later Connections access builds a new empty map
            // rather than exposing disposed connections.
            this.connections = null;
            this.readOnlyConnections = null;
        }

        void EnsureConnectionDictionary() {
            if (this.connections == null) {
                // Creates both maps together, so they are either both null or both set.
                this.connections = new Dictionary<string, ICommonDbConnection>();
                this.readOnlyConnections = new ReadOnlyDictionary<string, ICommonDbConnection>(this.connections);
            }
        }

        void StoreThreadAbortException(ThreadAbortException exception) {
            // Only the first abort is kept, so the same exception passing through several nested
            // overrides does not replace it.
            if (this.firstThreadAbortException == null) {
                this.firstThreadAbortException = exception;
            }
        }
        #endregion
    }
}
