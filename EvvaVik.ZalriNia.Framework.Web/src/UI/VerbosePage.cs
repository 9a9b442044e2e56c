using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI {
	/// <summary>
	/// 表示一个启用了跟踪的 <see cref="Page"/> 类型。
	/// </summary>
    public class VerbosePage : System.Web.UI.Page
    {
        #region <<私有字段>>

        /// <summary>
        /// 表示是否已设置跟踪启用。
        /// </summary>
        private bool? pageTraceEnabled;
        #endregion

        #region <<属性访问器>>
        /// <summary>
        /// 指定是否启用跟踪。
        /// </summary>
        /// <value><c>true</c>，启用跟踪；<c>false</c>，禁用跟踪；否则，根据配置文件中指定的内容选择。</value>
        public new bool TraceEnabled {
			// The getter reads the base value, so pageTraceEnabled only changes how
			// TracePageOutput decides.
			get { return base.TraceEnabled; }
			set {
				base.TraceEnabled = value;
				// Once set explicitly, this value overrides the configuration when deciding
				// whether trace output goes to the page.
				pageTraceEnabled = value;
			}
		}

		/// <summary>
		/// 根据配置设置，获取是否在页面输出收集到的跟踪信息。
		/// </summary>
		/// <value><c>true</c>，启用跟踪；<c>false</c>，禁用跟踪（否则）。</value>
		private bool TracePageOutput {
			[DebuggerStepThrough]
			get {
				// Without an explicit setting, the decision falls back to the trace context and
				// configuration.
				return pageTraceEnabled ?? ViewStateTracer.TracePageOutput(Trace);
			}
		}
		#endregion

		#region <<方法>>

		/// <summary>
		/// 创建 <see cref="HtmlTextWriter"/> 类型的新实例以写入子类批量输出呈现内容的标记。
		/// </summary>
		/// <param name="tw"></param>
		/// <returns><see cref="HtmlTextWriter"/> 类型的新实例。</returns>
		protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw) {
			HtmlTextWriter result = base.CreateHtmlTextWriter(tw);

			// 予以调用堆栈的检查是有必要的和合逻辑的，原因有三个：
			// 一、本方法是保护成员；
			// 二、System.Web.UI.Page.CreateHtmlTextWriter 方法的调用过程中可能是在呈现阶段，
			//		也有可能是在收集跟踪信息时；
			// 三、我们只能控制 System.Web.UI.Page.CreateHtmlTextWriter 方法返回的实例，
			//		而不能在 System.Web.UI.Page.CreateHtmlTextWriter 转而调用时检查关键行是
			//		否执行完成。
			if (TracePageOutput) {
				// Frame 1 is the direct caller; the check relies on the caller not being inlined
				// away.
				var callerFrame = new StackFrame(1, false);
				var callerMethod = callerFrame.GetMethod();
				// 判断当前是否是在具体的处理请求方法：System.Web.UI.Page.ProcessRequestEndTrace 被调用。
				if (callerMethod.DeclaringType == typeof(System.Web.UI.Page) //
					&& callerMethod.Name == "ProcessRequestEndTrace") {
					// Only the writer created for the trace output is wrapped, so normal page
					// rendering is untouched.
					return ViewStateRender.CreateTraceHtmlTextWriter(result, Trace);
				}
			}
			return result;
		}

		/// <summary>
		/// 收集 <see cref="Page.ViewState"/>。
		/// </summary>
		/// <param name="state"></param>
		protected override void SavePageStateToPersistenceMedium(Object state) {
			// The base call runs first, so saving always happens whether or not collection below
			// succeeds.
			base.SavePageStateToPersistenceMedium(state);

			// 予以收集必须要求：启用了跟踪功能。
			if (!Trace.IsEnabled) {
				return;
			}
			ViewStateTracer.CollectViewState(Page, state);
		}
		#endregion
	}
}
