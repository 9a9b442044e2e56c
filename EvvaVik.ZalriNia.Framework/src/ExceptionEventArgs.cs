/*
 * Carries an exception to event handlers, and the debugger shows its message as the summary.
 */
#region Using Directive

using System;
using System.Diagnostics;

#endregion

namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// 表示异常事件的参数。
    /// </summary>
    [DebuggerDisplay(@"\{Message={exception.Message}\}")]
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Hidden in the debugger because the Exception property already exposes it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Exception exception;

        /// <summary>
        /// 初始化 <see cref="ExceptionEventArgs"/> 类的新实例。
        /// </summary>
        /// <param name="exception">异常。</param>
        public ExceptionEventArgs(Exception exception)
        {
            // Null is stored as given, and Exception then returns null.
            this.exception = exception;
        }

        /// <summary>
        /// 获取异常。
        /// </summary>
        /// <value>异常。</value>
        public Exception Exception
        {
            get { return this.exception; }
        }
    }
}
