/*
 * Runs a Windows service's work on one dedicated worker thread and turns each control callback
 * from the host into a ServiceCommand queued for that thread. The IService members forward to
 * private handlers, and each handler goes through ExecuteCommand, which serializes them under
 * syncRoot, logs before and after, and logs and rethrows failures. Nothing reaches the worker
 * until OnStart has created the single thread running Run. Run calls the derived
 * ServiceWorkerMethod, whose code pulls commands with GetServiceCommand and answers them, while
 * the callback blocks in Wait for a final response. A stop or shutdown is recorded once in
 * stopOrShutdownCommand; after that every other posted command is aborted, and when the worker
 * returns, Run aborts what is left, stores the exit code and raises Stopped.
 */
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;
using EvvaVik.ZalriNia.Framework.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    /// <summary>
    /// 服务处理的基类。
    /// </summary>
    public abstract class Service : IService, IDisposable
    {
        /// <summary>
        /// 无效的停止指令等待。
        /// </summary>
        private const int InvalidStopWait = 3 * 1000;

        /// <summary>
        /// 服务的上下文。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ServiceContext context;

        /// <summary>
        /// 同步对象。
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// 服务线程。
        /// </summary>
        private Thread serviceThread;

        /// <summary>
        /// 命令队列。
        /// </summary>
        private readonly EventQueue<ServiceCommand> commandQueue = new EventQueue<ServiceCommand>();

        /// <summary>
        /// 最近任务的命令状态。
        /// </summary>
        private ServiceCommand lastExecuteCommand = null;

        /// <summary>
        /// 停止或关闭的命令。
        /// </summary>
        private ServiceCommand stopOrShutdownCommand;

        /// <summary>
        /// 处理完最后一个命令并停止的事件。
        /// </summary>
        private EventHandler stopped;

        /// <summary>
        /// 进行服务的工作线程的实际工作。
        /// </summary>
        /// <param name="args">当前服务的参数。</param>
        /// <returns>工作结束的状态。</returns>
        [SuppressMessage("Microsoft.Design", "CA1025:ReplaceRepetitiveArgumentsWithParamsArray", Justification = "要求派生类必须实现。")]
        protected abstract int ServiceWorkerMethod(string[] args);

        /// <summary>
        /// 初始化<see cref="Service"/>类的新实例。
        /// </summary>
        /// <param name="context">服务的上下文。</param>
        protected Service(ServiceContext context)
        {
            // Every logging call, the exit code, stop notification and additional-time requests go
            // through the context, so a null is rejected here rather than failing later on the
            // worker thread.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this.context = context;
        }

        /// <summary>
        /// 处理完最后一个命令并停止的事件。
        /// </summary>
        internal event EventHandler Stopped
        {
            add
            {
                // Adds the handler without a lock: the current delegate is read, a combined
                // delegate is built from it, and the swap happens only if the field still holds
                // what was read; otherwise CompareExchange returns the newer value and the loop
                // retries with it.
                EventHandler oldHandler = this.stopped;
                EventHandler assumedHandler;
                do
                {
                    assumedHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumedHandler, value);
                    // Example: thread A reads H1, then thread B stores H1+H2; A's exchange finds
                    // H1+H2 instead of H1, fails, and A recombines from H1+H2, so B's handler is
                    // kept.
                    oldHandler = Interlocked.CompareExchange(ref this.stopped, newHandler, assumedHandler);
                } while (oldHandler != assumedHandler);
            }

            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added yields the same delegate, so the exchange succeeds on the first pass and
                // nothing changes.
                EventHandler oldHandler = this.stopped;
                EventHandler assumedHandler;
                do
                {
                    assumedHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(assumedHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.stopped, newHandler, assumedHandler);
                } while (oldHandler != assumedHandler);
            }
        }

        /// <summary>
        /// 获取上下文。
        /// </summary>
        /// <value>服务的上下文。</value>
        public ServiceContext Context
        {
            get { return this.context; }
        }

        /// <summary>
        /// 显示一个消息框，服务不知道 Session 或 Session_ID。
        /// </summary>
        /// <param name="text">要在消息框中显示的文本。</param>
        /// <param name="timeout">消息框超时时间以秒为单位，0 表示永久。</param>
        /// <returns>选中的消息框项{ IDABORT、IDCANCEL、IDCONTINUE、IDIGNORE、IDNO、IDOK、IDRETRY、IDTRYAGAIN、IDYES、DialogResult.None （远程调用失败）}。</returns>
        public static DialogResult ShowMessageBox(string text, int timeout)
        {
            // The shorter overloads only fill in defaults (OK button, no icon, first button as
            // default, no options, and here no caption) and all end in the seven-argument
            // overload.
            return ShowMessageBox(text, null, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.None, timeout);
        }

        /// <summary>
        /// 显示一个消息框，服务不知道 Session 或 Session_ID。
        /// </summary>
        /// <param name="text">要在消息框中显示的文本。</param>
        /// <param name="caption">要在消息框中显示的标题文本。</param>
        /// <param name="timeout">消息框超时时间以秒为单位，0 表示不超时。</param>
        /// <returns>选中的消息框项{ IDABORT、IDCANCEL、IDCONTINUE、IDIGNORE、IDNO、IDOK、IDRETRY、IDTRYAGAIN、IDYES、DialogResult.None （远程调用失败）}。</returns>
        public static DialogResult ShowMessageBox(string text, string caption, int timeout)
        {
            return ShowMessageBox(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.None, timeout);
        }

        /// <summary>
        /// 显示一个消息框，服务不知道 Session 或 Session_ID。
        /// </summary>
        /// <param name="text">要在消息框中显示的文本。</param>
        /// <param name="caption">要在消息框中显示的标题文本。</param>
        /// <param name="buttons">{ AbortRetryIgnore、OK、OKCancel、RetryCancel、YesNo、YesNoCancel }之一，用于指定显示在消息框中的按钮。</param>
        /// <param name="timeout">消息框超时时间以秒为单位，0 表示不超时。</param>
        /// <returns>选中的消息框项{ IDABORT、IDCANCEL、IDCONTINUE、IDIGNORE、IDNO、IDOK、IDRETRY、IDTRYAGAIN、IDYES、DialogResult.None （远程调用失败）}。</returns>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, int timeout)
        {
            return ShowMessageBox(text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.None, timeout);
        }

        /// <summary>
        /// 显示一个消息框，服务不知道 Session 或 Session_ID。
        /// </summary>
        /// <param name="text">要在消息框中显示的文本。</param>
        /// <param name="caption">要在消息框中显示的标题文本。</param>
        /// <param name="buttons">{ AbortRetryIgnore、OK、OKCancel、RetryCancel、YesNo、YesNoCancel }之一，用于指定显示在消息框中的按钮。</param>
        /// <param name="icon">{ Asterisk、Error、Exclamation、Hand、Information、None、Question、Stop、Warning }之一，用于指定在消息框中显示的图标。</param>
        /// <param name="timeout">消息框超时时间以秒为单位，0 表示不超时。</param>
        /// <returns>选中的消息框项{ IDABORT、IDCANCEL、IDCONTINUE、IDIGNORE、IDNO、IDOK、IDRETRY、IDTRYAGAIN、IDYES、DialogResult.None （远程调用失败）}。</returns>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout)
        {
            return ShowMessageBox(text, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.None, timeout);
        }

        /// <summary>
        /// 显示一个消息框，服务不知道 Session 或 Session_ID。
        /// </summary>
        /// <param name="text">要在消息框中显示的文本。</param>
        /// <param name="caption">要在消息框中显示的标题文本。</param>
        /// <param name="buttons">{ AbortRetryIgnore、OK、OKCancel、RetryCancel、YesNo、YesNoCancel }之一，用于指定显示在消息框中的按钮。</param>
        /// <param name="icon">{ Asterisk、Error、Exclamation、Hand、Information、None、Question、Stop、Warning }之一，用于指定在消息框中显示的图标。</param>
        /// <param name="defaultButton">{ Button1、Button2、Button3 }之一，用于指定消息框的默认按钮。</param>
        /// <param name="timeout">消息框超时时间以秒为单位，0 表示不超时。</param>
        /// <returns>选中的消息框项{ IDABORT、IDCANCEL、IDCONTINUE、IDIGNORE、IDNO、IDOK、IDRETRY、IDTRYAGAIN、IDYES、DialogResult.None （远程调用失败）}。</returns>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, int timeout)
        {
            return ShowMessageBox(text, caption, buttons, icon, defaultButton, MessageBoxOptions.None, timeout);
        }

        /// <summary>
        /// 显示一个消息框，服务不知道 Session 或 Session_ID。
        /// </summary>
        /// <param name="text">要在消息框中显示的文本。</param>
        /// <param name="caption">要在消息框中显示的标题文本。</param>
        /// <param name="buttons">{ AbortRetryIgnore、OK、OKCancel、RetryCancel、YesNo、YesNoCancel }之一，用于指定显示在消息框中的按钮。</param>
        /// <param name="icon">{ Asterisk、Error、Exclamation、Hand、Information、None、Question、Stop、Warning }之一，用于指定在消息框中显示的图标。</param>
        /// <param name="defaultButton">{ Button1、Button2、Button3 }之一，用于指定消息框的默认按钮。</param>
        /// <param name="options">{ RightAlign、RtlReading、ServiceNotification }之一或多个，用于指定消息框的选项。</param>
        /// <param name="timeout">消息框超时时间以秒为单位，0 表示不超时。</param>
        /// <returns>选中的消息框项{ IDABORT、IDCANCEL、IDCONTINUE、IDIGNORE、IDNO、IDOK、IDRETRY、IDTRYAGAIN、IDYES、DialogResult.None （远程调用失败）}。</returns>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, int timeout)
        {
            // Enum.IsDefined accepts a value only when it equals one named member, so an
            // out-of-range cast value throws before anything is sent; for options this also
            // rejects a flag combination that has no named member of its own.
            if (!Enum.IsDefined(typeof(MessageBoxButtons), buttons))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_InvalidEnum, "buttons", buttons, typeof(MessageBoxButtons).FullName), "buttons");
            }

            if (!Enum.IsDefined(typeof(MessageBoxIcon), icon))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_InvalidEnum, "icon", icon, typeof(MessageBoxIcon).FullName), "icon");
            }

            if (!Enum.IsDefined(typeof(MessageBoxDefaultButton), defaultButton))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_InvalidEnum, "defaultButton", defaultButton, typeof(MessageBoxDefaultButton).FullName), "defaultButton");
            }

            if (!Enum.IsDefined(typeof(MessageBoxOptions), options))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_InvalidEnum, "options", options, typeof(MessageBoxOptions).FullName), "options");
            }

            // The target is whichever session is attached to the physical console at call time, so
            // the caller needs no session id of its own.
            int sessionId = NativeMethods.WTSGetActiveConsoleSessionId();
            // WTSGetActiveConsoleSessionId reports that no session is attached as 0xFFFFFFFF,
            // which reads as -1 here; in that case nothing is shown and None is returned instead
            // of an error.
            if (sessionId == -1)
            {
                return DialogResult.None;
            }

            // The style is the bitwise OR of the four enum values, which use the native message
            // box flag values; for example, YesNo with Question gives 4 | 32 = 36.
            DialogResult response;
            // The lengths are passed in bytes as UTF-16: 2 per char, so a 5-char caption gives 10.
            // The last argument makes the call wait for a reply. With a timeout of 0 it waits
            // until the user answers.
            if (!NativeMethods.WTSSendMessage(NativeMethods.WtsCurrentServerHandle, sessionId, caption ?? string.Empty, caption == null ? 0 : (caption.Length * 2), text ?? string.Empty, text == null ? 0 : (text.Length * 2), (int)buttons | (int)icon | (int)defaultButton | (int)options, timeout, out response, true))
            {
                // A false return from WTSSendMessage becomes a Win32Exception built from the last
                // Win32 error of that call.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // The response is the numeric id of the chosen button, which lines up with
            // DialogResult, for example 6 for Yes.
            return response;
        }

        /// <summary>
        /// 自己释放对象。
        /// </summary>
        public void Dispose()
        {
            // Releases the command queue through Dispose(true); afterwards PostServiceCommand
            // aborts new commands instead of queuing them, and GetServiceCommand returns Disposed.
            this.Dispose(true);
        }

        /// <summary>
        /// 启动。
        /// </summary>
        /// <param name="args">附加参数。</param>
        void IService.OnStart(string[] args)
        {
            // Each explicit IService member only forwards to the private handler of the same name,
            // which runs its step through ExecuteCommand.
            this.OnStart(args);
        }

        /// <summary>
        /// 停止。
        /// </summary>
        void IService.OnStop()
        {
            this.OnStop();
        }

        /// <summary>
        /// 继续。
        /// </summary>
        void IService.OnContinue()
        {
            this.OnContinue();
        }

        /// <summary>
        /// 暂停。
        /// </summary>
        void IService.OnPause()
        {
            this.OnPause();
        }

        /// <summary>
        /// 关闭。
        /// </summary>
        void IService.OnShutdown()
        {
            this.OnShutdown();
        }

        /// <summary>
        /// 自定义命令。
        /// </summary>
        /// <param name="command">自定义命令码，必须介于 128 和 255 之间。</param>
        void IService.OnCustomCommand(int command)
        {
            this.OnCustomCommand(command);
        }

        /// <summary>
        /// 会话更改事件。
        /// </summary>
        /// <param name="changeDescription">一个指定会话已更改状态的 SessionChangeDescription。</param>
        void IService.OnSessionChange(SessionChangeDescription changeDescription)
        {
            this.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// 电源事件。
        /// </summary>
        /// <param name="powerStatus">一个 PowerBroadcastStatus，指示电源广播的类型。</param>
        /// <returns>要返回给系统的响应。true 批准请求，false 拒绝请求。</returns>
        bool IService.OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // The bool from the private handler is handed back to the host as the answer to the
            // power request.
            return this.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// 释放资源。
        /// </summary>
        /// <param name="disposing">激活释放资源。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Logs the disposing flag, then disposes the queue whatever that flag is; disposing
            // the queue is this class's whole cleanup, so an override that skips the base call
            // leaves the queue open.
            this.Context.Logger.Debug(Logging.ServiceCommandDispose, Resources.Log_ServiceCommandDispose, disposing);
            this.commandQueue.Dispose();
        }

        /// <summary>
        /// 发送一个命令。
        /// </summary>
        /// <param name="command">发送的命令。</param>
        protected virtual void PostServiceCommand(ServiceCommand command)
        {
            // Posting is how every control callback reaches the worker: the command is queued, and
            // the caller then waits on the command itself, not on the queue.
            this.Context.Logger.Debug(Logging.ServiceCommandSending, Resources.Log_ServiceCommandSending, command);

            // A stop request is reported to the context before it is queued, so the context learns
            // of it even when the queue turns out to be disposed.
            if (command.ServiceCommandType == ServiceCommandType.StopRequest)
            {
                this.context.StopRequestPosted();
            }

            try
            {
                // Once the queue is disposed, Add throws ObjectDisposedException; the command is
                // then aborted instead of queued, and the method returns.
                this.commandQueue.Add(command);
            }
            catch (ObjectDisposedException)
            {
                // 已经关闭，不需要任何处理
                command.Abort();
                return;
            }

            // Atomic read of the field: CompareExchange with null for both values swaps only when
            // the field is already null, which changes nothing, and returns the current value.
            var stopOrShutdownCommand = Interlocked.CompareExchange(ref this.stopOrShutdownCommand, null, null);
            // Once a stop or shutdown is recorded, any other command, though already queued, is
            // aborted; only the recorded command itself passes. Run also fills this field when the
            // worker returns on its own, so commands posted after that are aborted too.
            if (stopOrShutdownCommand != null && !ReferenceEquals(stopOrShutdownCommand, command))
            {
                // 已经发送了关闭或终止消息，不需要再处理
                command.Abort();
                return;
            }
        }

        /// <summary>
        /// 获取当前待处理的命令。
        /// </summary>
        /// <param name="timeout">等待的超时时间。</param>
        /// <param name="serviceCommand">获取的命令。</param>
        /// <returns>指定的指令是否获取成功。</returns>
        protected ServiceCommandStatus GetServiceCommand(TimeSpan timeout, out ServiceCommand serviceCommand)
        {
            // Blocks for up to timeout waiting for the next queued command; a zero timeout makes
            // this a poll.
            var result = this.commandQueue.Get(timeout, out serviceCommand);
            switch (result)
            {
                case EventQueueResult.Success:
                    this.Context.Logger.Debug(Logging.ServiceCommandReceived, Resources.Log_ServiceCommandReceived, serviceCommand);
                    break;

                case EventQueueResult.Timeout:
                    // A poll with zero timeout often finds nothing, so only a real wait that
                    // expires is logged.
                    if (timeout != TimeSpan.Zero)
                    {
                        this.Context.Logger.Debug(Logging.ServiceCommandReceiveTimeout, Resources.Log_ServiceCommandReceiveTimeout);
                    }

                    return ServiceCommandStatus.Timeout;

                // After Dispose the queue reports Disposed and no command is handed out.
                case EventQueueResult.Disposed:
                    this.Context.Logger.Debug(Logging.ServiceDisposed, Resources.Log_ServiceDisposed);
                    return ServiceCommandStatus.Disposed;
            }

            // Only a successfully fetched command becomes the last executed one, and setting it
            // calls Abort on the command fetched before it.
            this.SetLastExecuteCommand(serviceCommand);

            return ServiceCommandStatus.Success;
        }

        /// <summary>
        /// 获取当前待处理的命令。
        /// </summary>
        /// <param name="millisecondsTimeout">等待的毫秒超时时间。</param>
        /// <param name="serviceCommand">获取的命令。</param>
        /// <returns>指定的指令是否获取成功。</returns>
        protected ServiceCommandStatus GetServiceCommand(int millisecondsTimeout, out ServiceCommand serviceCommand)
        {
            // Same as the TimeSpan overload with the timeout in milliseconds; 0 polls without
            // logging a timeout.
            var result = this.commandQueue.Get(millisecondsTimeout, out serviceCommand);
            switch (result)
            {
                case EventQueueResult.Success:
                    this.Context.Logger.Debug(Logging.ServiceCommandReceived, Resources.Log_ServiceCommandReceived, serviceCommand);
                    break;

                case EventQueueResult.Timeout:
                    if (millisecondsTimeout != 0)
                    {
                        this.Context.Logger.Debug(Logging.ServiceCommandReceiveTimeout, Resources.Log_ServiceCommandReceiveTimeout);
                    }

                    return ServiceCommandStatus.Timeout;

                case EventQueueResult.Disposed:
                    this.Context.Logger.Debug(Logging.ServiceDisposed, Resources.Log_ServiceDisposed);
                    return ServiceCommandStatus.Disposed;
            }

            this.SetLastExecuteCommand(serviceCommand);

            return ServiceCommandStatus.Success;
        }

        /// <summary>
        /// 在工作线程中运行服务。
        /// </summary>
        /// <param name="state">传递给线程的状态对象</param>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "不会被多次调用。")]
        private void Run(object state)
        {
            // -1 stays the exit code when ServiceWorkerMethod throws or the thread is aborted
            // before the method returns.
            var exitCode = -1;
            // Ends up holding the stop or shutdown command that made the worker end, or null when
            // the worker returned without one.
            ServiceCommand stopCommand = null;

            try
            {
                try
                {
                    this.Context.Logger.Debug(Logging.ServiceThreadStarted, Resources.Log_ServiceThreadStarted);

                    try
                    {
                        // state is the args array that OnStart passed to Thread.Start.
                        exitCode = this.ServiceWorkerMethod((string[])state);
                    }
                    finally
                    {
                        // Runs even if the worker throws. Stores a fresh StopRequest only if no
                        // stop or shutdown is recorded, and returns the previous value. Example:
                        // after OnStop stored its command, stopCommand gets that command; if the
                        // worker ended by itself, stopCommand is null and the field now holds the
                        // new request, so a later OnStop only joins and PostServiceCommand aborts
                        // new commands.
                        stopCommand = Interlocked.CompareExchange(ref this.stopOrShutdownCommand, new ServiceCommand(ServiceCommandType.StopRequest, true), null);
                    }

                    // null means the worker ended without being asked to stop; its exit code then
                    // picks between the two informational messages.
                    if (stopCommand == null)
                    {
                        if (exitCode == 0)
                        {
                            this.Context.Logger.Information(Logging.ServiceFinished, Resources.Log_ServiceFinished);
                        }
                        else
                        {
                            this.Context.Logger.Information(Logging.ServiceFinishedWithErrorCode, Resources.Log_ServiceFinishedWithErrorCode, exitCode);
                        }

                        // 让用户处理指令至少三秒钟之后再退出
                        Thread.Sleep(InvalidStopWait);
                    }
                    else
                    {
                        // Ending on request is expected, so it gets only a debug entry carrying
                        // the exit code.
                        this.Context.Logger.Debug(Logging.ServiceThreadStop, Resources.Log_ServiceThreadStop, exitCode);
                    }
                }
                catch (ThreadAbortException e)
                {
                    this.Context.Logger.Information(Logging.ServiceThreadAborted, Resources.Log_ServiceThreadAborted, e);
                    // ResetAbort cancels the automatic rethrow of ThreadAbortException, so the
                    // code after the try block (exit code, stop notification, Stopped) still runs.
                    Thread.ResetAbort();
                }
                catch (Exception e)
                {
                    // Any other exception is logged and swallowed; the exit code keeps the value
                    // it had, -1 if the worker threw.
                    this.Context.Logger.Error(Logging.ServiceThreadExceptionOccurred, Resources.Log_ServiceThreadExceptionOccurred, e);
                }
            }
            finally
            {
                // 把未完成的命令全部设置为关闭
                this.AbortAllCommand(stopCommand);
            }

            // Set before the thread ends, after leftover commands are aborted; OnStop and
            // OnShutdown read it only after joining this thread.
            this.context.ExitCode = exitCode;

            // The stop command is told that the thread has ended only when it expects a response;
            // the commands stored in stopOrShutdownCommand in this class are created with true.
            if (stopCommand != null && stopCommand.UseResponse)
            {
                stopCommand.NotifyStop();
            }

            // The delegate is copied first, so a handler removed at the same moment cannot turn
            // the field null between the check and the call.
            var handler = this.stopped;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 启动。
        /// </summary>
        /// <param name="args">附加参数。</param>
        private void OnStart(string[] args)
        {
            // Builds the argument text for the start log, one line per argument. Example: args
            // {"a", "b"} give a newline, " [0]: a", a newline and " [1]: b"; null or empty args
            // give an empty string.
            var s = new StringBuilder();
            if (args != null && args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    s.AppendLine();
                    s.Append(" [");
                    s.Append(i);
                    s.Append("]: ");
                    s.Append(args[i]);
                }
            }

            // checkThread is false because the worker does not exist yet; the lock is held through
            // the whole action, so other callbacks wait until the start has been answered.
            this.ExecuteCommand(
                "OnStart",
                false,
                () =>
                {
                    var st = new Thread(this.Run);
                    st.Name = this.context.ServiceContextName;
                    // Only the first start can install its thread; a second OnStart finds
                    // serviceThread set and throws, and the thread built here is never started.
                    if (Interlocked.CompareExchange(ref this.serviceThread, st, null) != null)
                    {
                        throw new CannotStartException();
                    }

                    // The start command is queued before the thread starts, so it is the first
                    // command the worker can fetch.
                    var startCommand = new ServiceCommand(ServiceCommandType.StartRequest, true);
                    this.PostServiceCommand(startCommand);
                    // args reaches ServiceWorkerMethod through Run's state parameter.
                    st.Start(args);
                    // The start is treated as failed when the worker did not complete it.
                    if (this.Wait(startCommand).ServiceCommandResponseType != ServiceCommandResponseType.Completed)
                    {
                        // This exception goes through ExecuteCommand, which logs it with the
                        // argument text and rethrows it to the host.
                        throw new CannotStartException();
                    }
                },
                Logging.OnStartExecuting,
                Resources.Log_OnStartExecuting,
                true,
                Logging.OnStartSuccessful,
                Resources.Log_OnStartSuccessful,
                Logging.OnStartFailed,
                Resources.Log_OnStartFailed,
                s.ToString());
        }

        /// <summary>
        /// 停止。
        /// </summary>
        private void OnStop()
        {
            // checkThread is false so a stop is still handled after the worker ended on its own;
            // WaitStop then only joins the finished thread. No success id is passed because the
            // action logs the outcome itself.
            this.ExecuteCommand(
                "OnStop",
                false,
                () =>
                {
                    this.WaitStop(ServiceCommandType.StopRequest);
                    // When a worker existed, ExitCode is read after WaitStop has joined it, so it
                    // is the value Run stored; 0 is logged as success, anything else as a warning
                    // with the code.
                    if (this.context.ExitCode == 0)
                    {
                        this.Context.Logger.Information(Logging.OnStopSuccessful, Resources.Log_OnStopSuccessful);
                    }
                    else
                    {
                        this.Context.Logger.Warning(Logging.OnStopSuccessfulWithErrorCode, Resources.Log_OnStopSuccessfulWithErrorCode, this.context.ExitCode);
                    }
                },
                Logging.OnStopExecuting,
                Resources.Log_OnStopExecuting,
                false,
                null,
                null,
                Logging.OnStopFailed,
                Resources.Log_OnStopFailed);
        }

        /// <summary>
        /// 继续。
        /// </summary>
        private void OnContinue()
        {
            // checkThread is true: when the worker is missing or stopped, the request is only
            // logged and the host sees a normal return.
            this.ExecuteCommand(
                "OnContinue",
                true,
                () =>
                {
                    // Blocks until the worker gives a final response, asking for more time while
                    // it reports Executing.
                    this.SendCommandAndWait(new ServiceCommand(ServiceCommandType.ContinueRequest, true));
                },
                Logging.OnContinueExecuting,
                Resources.Log_OnContinueExecuting,
                true,
                Logging.OnContinueSuccessful,
                Resources.Log_OnContinueSuccessful,
                Logging.OnContinueFailed,
                Resources.Log_OnContinueFailed);
        }

        /// <summary>
        /// 暂停。
        /// </summary>
        private void OnPause()
        {
            this.ExecuteCommand(
                "OnPause",
                true,
                () =>
                {
                    // Same pattern as OnContinue, with a PauseRequest.
                    this.SendCommandAndWait(new ServiceCommand(ServiceCommandType.PauseRequest, true));
                },
                Logging.OnPauseExecuting,
                Resources.Log_OnPauseExecuting,
                true,
                Logging.OnPauseSuccessful,
                Resources.Log_OnPauseSuccessful,
                Logging.OnPauseFailed,
                Resources.Log_OnPauseFailed);
        }

        /// <summary>
        /// 关闭。
        /// </summary>
        private void OnShutdown()
        {
            // Same as OnStop, but the command recorded is a ShutdownRequest; if a stop was
            // recorded first, WaitStop only joins.
            this.ExecuteCommand(
                "OnShutdown",
                false,
                () =>
                {
                    this.WaitStop(ServiceCommandType.ShutdownRequest);
                    if (this.context.ExitCode == 0)
                    {
                        this.Context.Logger.Information(Logging.OnShutdownSuccessful, Resources.Log_OnShutdownSuccessful);
                    }
                    else
                    {
                        this.Context.Logger.Warning(Logging.OnShutdownSuccessfulWithErrorCode, Resources.Log_OnShutdownSuccessfulWithErrorCode, this.context.ExitCode);
                    }
                },
                Logging.OnShutdownExecuting,
                Resources.Log_OnShutdownExecuting,
                false,
                null,
                null,
                Logging.OnShutdownFailed,
                Resources.Log_OnShutdownFailed);
        }

        /// <summary>
        /// 自定义命令。
        /// </summary>
        /// <param name="command">自定义命令码，必须介于 128 和 255 之间。</param>
        private void OnCustomCommand(int command)
        {
            // executedLogged is false here, so success is logged at Debug level, with the command
            // code as the trace argument.
            this.ExecuteCommand(
                "OnCustomCommand",
                true,
                () =>
                {
                    // The code is handed to the worker as it is, wrapped in a ServiceCommand that
                    // expects a response.
                    this.SendCommandAndWait(new ServiceCommand(command, true));
                },
                Logging.OnCustomCommandExecuting,
                Resources.Log_OnCustomCommandExecuting,
                false,
                Logging.OnCustomCommandSuccessful,
                Resources.Log_OnCustomCommandSuccessful,
                Logging.OnCustomCommandFailed,
                Resources.Log_OnCustomCommandFailed,
                command);
        }

        /// <summary>
        /// 会话更改事件。
        /// </summary>
        /// <param name="changeDescription">一个指定会话已更改状态的 SessionChangeDescription。</param>
        private void OnSessionChange(SessionChangeDescription changeDescription)
        {
            this.ExecuteCommand(
                "OnSessionChange",
                true,
                () =>
                {
                    // The description travels inside the command and is also the trace argument
                    // for the log lines.
                    this.SendCommandAndWait(new ServiceCommand(changeDescription, true));
                },
                Logging.OnSessionChangeExecuting,
                Resources.Log_OnSessionChangeExecuting,
                true,
                Logging.OnSessionChangeSuccessful,
                Resources.Log_OnSessionChangeSuccessful,
                Logging.OnSessionChangeFailed,
                Resources.Log_OnSessionChangeFailed,
                changeDescription);
        }

        /// <summary>
        /// 电源事件。
        /// </summary>
        /// <param name="powerStatus">一个 PowerBroadcastStatus，指示电源广播的类型。</param>
        /// <returns>要返回给系统的响应。true 批准请求，false 拒绝请求。</returns>
        private bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Starts false, so when ExecuteCommand skips the action because the worker is not
            // running, the request is denied.
            var result = false;
            this.ExecuteCommand(
                "OnPowerEvent",
                true,
                () =>
                {
                    var rs = this.SendCommandAndWait(new ServiceCommand(powerStatus, true));
                    // Only a CompletedWithPowerEventResult response carries the worker's own
                    // answer; a null response or any other type, such as Unknown or Completed,
                    // approves the request.
                    if (rs == null || rs.ServiceCommandResponseType != ServiceCommandResponseType.CompletedWithPowerEventResult)
                    {
                        result = true;
                    }
                    else
                    {
                        result = rs.PowerEventResult;
                    }
                },
                Logging.OnPowerEventExecuting,
                Resources.Log_OnPowerEventExecuting,
                true,
                Logging.OnPowerEventSuccessful,
                Resources.Log_OnPowerEventSuccessful,
                Logging.OnPowerEventFailed,
                Resources.Log_OnPowerEventFailed,
                powerStatus);

            // If the action throws, ExecuteCommand rethrows and this line is not reached.
            return result;
        }

        /// <summary>
        /// 逻辑层次处理。
        /// </summary>
        /// <param name="commandName">命令的名称。</param>
        /// <param name="checkThread">检查线程状态，以判断是否可以继续处理。</param>
        /// <param name="action">一条实际处理命令。</param>
        /// <param name="executingTraceId">正在处理命令的跟踪编号。</param>
        /// <param name="executingTraceMessage">正在处理命令的跟踪消息。</param>
        /// <param name="executedLogged">已经处理命令是否使用记录；如果为 false ，使用 <see cref="Debug"/>。</param>
        /// <param name="executedTraceId">已经处理命令的跟踪编号。</param>
        /// <param name="executedTraceMessage">已经处理命令的跟踪消息。</param>
        /// <param name="errorTraceId">错误命令处理跟踪编号。</param>
        /// <param name="errorTraceMessage">错误命令处理的跟踪消息。</param>
        /// <param name="executingTraceArgs">执行处理命令的跟踪信息的相应参数。</param>
        private void ExecuteCommand(string commandName, bool checkThread, Action action, int? executingTraceId, string executingTraceMessage, bool executedLogged, int? executedTraceId, string executedTraceMessage, int errorTraceId, string errorTraceMessage, params object[] executingTraceArgs)
        {
            // Every control callback passes through here, so each runs its action while holding
            // syncRoot; a second callback waits until the first, including any time it spends in
            // Wait, has finished.
            try
            {
                lock (this.syncRoot)
                {
                    if (checkThread)
                    {
                        // The worker counts as gone when OnStart never installed it or its thread
                        // state is Stopped; the request is then dropped with a debug entry and
                        // nothing is thrown.
                        if (this.serviceThread == null || this.serviceThread.ThreadState == System.Threading.ThreadState.Stopped)
                        {
                            this.Context.Logger.Debug(Logging.ServiceCommandCannotSendAtStopped, Resources.Log_ServiceCommandCannotSendAtStopped, commandName);
                            // Returning inside lock and try releases the lock normally, and no
                            // success or error entry is written for the skipped command.
                            return;
                        }
                    }

                    // A null id skips this log step; the args overload is used only when args were
                    // given.
                    if (executingTraceId != null)
                    {
                        if (executingTraceArgs.Length == 0)
                        {
                            this.Context.Logger.Debug((int)executingTraceId, executingTraceMessage);
                        }
                        else
                        {
                            this.Context.Logger.Debug((int)executingTraceId, executingTraceMessage, executingTraceArgs);
                        }
                    }

                    action();

                    // OnStop and OnShutdown pass null here because their actions log the result
                    // themselves with the exit code.
                    if (executedTraceId != null)
                    {
                        // Information for start, continue, pause, session change and power events;
                        // Debug for custom commands.
                        if (executedLogged)
                        {
                            if (executingTraceArgs.Length == 0)
                            {
                                this.Context.Logger.Information((int)executedTraceId, executedTraceMessage);
                            }
                            else
                            {
                                this.Context.Logger.Information((int)executedTraceId, executedTraceMessage, executingTraceArgs);
                            }
                        }
                        else
                        {
                            if (executingTraceArgs.Length == 0)
                            {
                                this.Context.Logger.Debug((int)executedTraceId, executedTraceMessage);
                            }
                            else
                            {
                                this.Context.Logger.Debug((int)executedTraceId, executedTraceMessage, executingTraceArgs);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // With args, the error text is formatted here and the exception is passed as the
                // only argument; for example, a start failure message receives the argument list
                // built in OnStart.
                if (executingTraceArgs.Length == 0)
                {
                    this.Context.Logger.Error(errorTraceId, errorTraceMessage, e);
                }
                else
                {
                    this.Context.Logger.Error(errorTraceId, string.Format(CultureInfo.CurrentCulture, errorTraceMessage, executingTraceArgs), e);
                }

                // throw; keeps the original stack trace and lets the host see the failure after it
                // has been logged.
                throw;
            }
        }

        /// <summary>
        /// 发送一个命令并等待处理完成。
        /// </summary>
        /// <param name="command">要发送的命令。</param>
        /// <returns>命令的处理结果。</returns>
        private ServiceCommandResponse SendCommandAndWait(ServiceCommand command)
        {
            // Posting and waiting are separate steps so that OnStart can start the thread between
            // them.
            this.PostServiceCommand(command);
            return this.Wait(command);
        }

        /// <summary>
        /// 等待当前的命令处理完成。
        /// </summary>
        /// <param name="command">要等待的命令。</param>
        /// <returns>命令的处理结果。</returns>
        private ServiceCommandResponse Wait(ServiceCommand command)
        {
            ServiceCommandResponse response;
            while (true)
            {
                // WaitResponse blocks with no time limit; the loop repeats for as long as the
                // worker reports Executing.
                command.WaitResponse(Timeout.Infinite, out response);
                if (response.ServiceCommandResponseType != ServiceCommandResponseType.Executing)
                {
                    break;
                }

                this.Context.Logger.Debug(Logging.ServiceCommandTimeoutExtend, Resources.Log_ServiceCommandTimeoutExtend, response.AdditionalTime);
                // Each Executing response passes its AdditionalTime to the context before waiting
                // again.
                this.context.RequestAdditionalTime(response.AdditionalTime);
            }

            // Unknown is returned to the caller like any other result, only with an informational
            // entry naming the command.
            if (response.ServiceCommandResponseType == ServiceCommandResponseType.Unknown)
            {
                this.Context.Logger.Information(Logging.ServiceCommandDidNotTreated, Resources.Log_ServiceCommandDidNotTreated, command);
            }

            return response;
        }

        /// <summary>
        /// 等待系统结束。
        /// </summary>
        /// <param name="type">执行的操作类型。</param>
        private void WaitStop(ServiceCommandType type)
        {
            Thread st;
            // Atomic read of the worker thread; null means OnStart never installed one, so there
            // is nothing to stop.
            st = Interlocked.CompareExchange(ref this.serviceThread, null, null);
            if (st == null)
            {
                // 没有任何服务进程，不需要做任何事
                return;
            }

            var stopCommand = new ServiceCommand(type, true);
            // Only the first stop or shutdown is recorded. If one is already there, from an
            // earlier OnStop or OnShutdown or from Run after the worker returned, nothing is
            // posted and this call only waits for the thread to end.
            if (Interlocked.CompareExchange(ref this.stopOrShutdownCommand, stopCommand, null) != null)
            {
                // 已经被执行
                st.Join();
                return;
            }

            // 推送“停止”到指令队列
            this.SendCommandAndWait(stopCommand);
            // The worker's answer to the stop arrives first; the thread may still be running Run's
            // cleanup, so the join follows.
            this.Context.Logger.Debug(Logging.ServiceThreadStopWaiting, Resources.Log_ServiceThreadStopWaiting);

            // 等待子线程的完全退出
            st.Join();

            this.Context.Logger.Debug(Logging.ServiceThreadStopped, Resources.Log_ServiceThreadStopped);
        }

        /// <summary>
        /// 设置最后执行的命令。
        /// </summary>
        /// <param name="command">命令。</param>
        private void SetLastExecuteCommand(ServiceCommand command)
        {
            // Each fetch calls Abort on the command fetched before it, whether or not the worker
            // answered it.
            if (this.lastExecuteCommand != null)
            {
                this.lastExecuteCommand.Abort();
            }

            this.lastExecuteCommand = command;
        }

        /// <summary>
        /// 结束所有命令。
        /// </summary>
        /// <param name="causativeCommand">引起发生的命令。</param>
        private void AbortAllCommand(ServiceCommand causativeCommand)
        {
            // The command that caused the stop is spared, so its own response and NotifyStop in
            // Run handle it; with a null cause, a non-null last command is aborted.
            if (this.lastExecuteCommand != null && !ReferenceEquals(this.lastExecuteCommand, causativeCommand))
            {
                this.lastExecuteCommand.Abort();
            }

            // 处理当前时刻的消息队列
            ServiceCommand command;
            // Get with 0 polls, so the loop drains only what is queued at this moment and stops at
            // the first Timeout or Disposed. Example: with Pause and the stop command queued,
            // Pause is aborted, the stop command is skipped, and Get then times out.
            while (this.commandQueue.Get(0, out command) == EventQueueResult.Success)
            {
                if (!ReferenceEquals(command, causativeCommand))
                {
                    command.Abort();
                }
            }
        }
    }
}
