/*
 * Hosts a service inside the current process behind a modal ServiceControlDialog, in place of the
 * service control manager. Run shows the dialog. Its Start event calls the supplied
 * ServiceCreator, stores the result in targetService, copies the capability flags onto the dialog
 * and queues OnStart. Every dialog command goes through ExecuteCommand, which runs the matching
 * IService callback on a thread-pool worker and sets the dialog's status through Invoke. The UI
 * handlers, the pool workers, Stop() and the Stopped handler all share targetService, which is set
 * when the dialog starts the service and cleared when a Service raises Stopped.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Design;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    /// <summary>
    /// 应用程序进程服务的上下文对象。
    /// </summary>
    [DebuggerDisplay("{ServiceContextName}")]
    internal class ApplicationServiceContext : ServiceContext
    {
        /// <summary>
        /// Never null after construction, because a null argument is replaced with default
        /// settings. It is passed to the dialog so the dialog can read its own options.
        /// </summary>
        private readonly ApplicationServiceSettings settings;
        /// <summary>
        /// Written by the Start and Stopped handlers and read by pool workers and Stop() without a
        /// lock; volatile makes each of those reads see the latest write.
        /// </summary>
        private volatile IService targetService;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canStop = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canPauseAndContinue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canShutdown;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canProcessCustomCommand;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canHandleSessionChangeEvent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canHandlePowerEvent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int exitCode;

        /// <summary>
        /// 初始化 ApplicationServiceContext 类的新实例。
        /// </summary>
        /// <param name="serviceContextName">服务的名称。</param>
        /// <param name="logger">日志。</param>
        internal ApplicationServiceContext(string serviceContextName, ILogger logger)
            : this(serviceContextName, null, logger)
        {
        }

        /// <summary>
        /// 初始化 ApplicationServiceContext 类的新实例。
        /// </summary>
        /// <param name="serviceContextName">服务的名称。</param>
        /// <param name="settings">应用程序进程服务设置。</param>
        /// <param name="logger">日志。</param>
        internal ApplicationServiceContext(string serviceContextName, ApplicationServiceSettings settings, ILogger logger)
            : base(serviceContextName, logger)
        {
            // A missing settings object becomes a default instance, whose Start and Exit are false
            // and whose Arguments is empty.
            this.settings = settings ?? new ApplicationServiceSettings();
        }

        /// <summary>
        /// 获取或设置一个值，该值指示可使服务在收到来自 SCM 的 Stop 命令时停止。
        /// 
        /// </summary>
        /// 
        /// <value>
        /// 如果可使服务在收到 Stop 命令后停止，则为 true；否则为 false。 默认值为 true。
        /// </value>
        public override bool CanStop
        {
            get
            {
                return canStop;
            }

            set
            {
                canStop = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示可使服务在收到来自 SCM 的 Pause 和 Continue 命令时得到通知，
        /// 以便知道是否可以释放其资源。
        /// 
        /// </summary>
        /// 
        /// <value>
        /// 如果可使服务在收到 Pause 和 Continue 命令后得到通知，则为 true；否则为 false。 默认值为 false。
        /// </value>
        public override bool CanPauseAndContinue
        {
            get
            {
                return canPauseAndContinue;
            }

            set
            {
                canPauseAndContinue = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示在系统关闭之前是否应在此服务中执行指定的操作。
        /// 
        /// </summary>
        /// 
        /// <returns>
        /// 要在系统关机之前此服务中执行指定操作，则为 true；否则为 false。 默认值为 false。
        /// </returns>
        public override bool CanShutdown
        {
            get
            {
                return canShutdown;
            }

            set
            {
                canShutdown = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示将在该服务上执行的命令的类型。
        /// 
        /// </summary>
        /// 
        /// <returns>
        /// 在该服务上执行自定义服务命令，则为 true；否则为 false。 默认值为 false。
        /// </returns>
        public override bool CanProcessCustomCommand
        {
            get
            {
                return canProcessCustomCommand;
            }

            set
            {
                canProcessCustomCommand = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示可使服务在收到来自 SCM 的 Terminal Server 会话更改事件时得到通知。
        /// 
        /// </summary>
        /// 
        /// <value>
        /// 如果可使服务在收到 Terminal Server 会话修改事件时得到通知，则为 true；否则为 false。 默认值为 false。
        /// </value>
        public override bool CanHandleSessionChangeEvent
        {
            get
            {
                return canHandleSessionChangeEvent;
            }

            set
            {
                canHandleSessionChangeEvent = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示可使服务在收到在计算机的电源状态中发生更改的通知时得到通知。
        /// 
        /// </summary>
        /// 
        /// <value>
        ///   <c>true</c> 以使在电源状态更改通知时该服务得到通知；否则, <c>false</c>，默认值为 false。
        /// </value>
        public override bool CanHandlePowerEvent
        {
            get
            {
                return canHandlePowerEvent;
            }

            set
            {
                canHandlePowerEvent = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示在服务停止时传递给 SCM 的退出代码。
        /// </summary>
        internal override int ExitCode
        {
            get
            {
                return exitCode;
            }

            set
            {
                exitCode = value;
            }
        }

        /// <summary>
        /// 运行应用程序。
        /// </summary>
        /// <param name="serviceCreator">服务创建方法。</param>
        internal override void Run(ServiceCreator serviceCreator)
        {
            // A non-null targetService means an earlier dialog start has not yet been followed by
            // a Stopped event, so a second Run is refused.
            if (targetService != null)
            {
                throw new InvalidOperationException(Resources.InvalidOperation_WindowsService_ServiceIsAlreadyRunning);
            }

            // Declared outside the try so that the finally block can dispose the dialog even if
            // wiring the events fails. The null check there covers a constructor that throws.
            ServiceControlDialog dialog = null;
            try
            {
                dialog = new ServiceControlDialog(ServiceContextName, settings);
                // Each start from the dialog builds a fresh IService through serviceCreator and
                // passes this context as its host.
                dialog.Start += (sender, e) =>
                {
                    IService target = serviceCreator(this);
                    // Only a Service exposes Stopped. For any other IService, nothing here clears
                    // targetService or moves the dialog to Stopped.
                    Service service = target as Service;
                    if (service != null)
                    {
                        service.Stopped += (stoppedSender, stoppedArgs) =>
                        {
                            // Stop(dialog) passes no after-status, and ExecuteCommand skips the
                            // restore step for Stopping. This handler is therefore what moves the
                            // dialog from Stopping to Stopped.
                            ChangeServiceControlStatus(dialog, ServiceControlStatus.Stopped);
                            targetService = null;
                        };
                    }
                    // Must be assigned before Start(dialog, ...) queues its work, because the
                    // queued lambda reads targetService only when it runs.
                    targetService = target;
                    dialog.CanStop = canStop;
                    dialog.CanPauseAndContinue = canPauseAndContinue;
                    dialog.CanShutdown = canShutdown;
                    dialog.CanProcessCustomCommand = canProcessCustomCommand;
                    dialog.CanHandleSessionChangeEvent = canHandleSessionChangeEvent;
                    dialog.CanHandlePowerEvent = canHandlePowerEvent;
                    Start(dialog, e.Argument);
                };
                // These handlers only queue work and return, so the dialog's message loop keeps
                // running while a command executes.
                dialog.Stop += (sender, e) => Stop(dialog);
                dialog.Continue += (sender, e) => Continue(dialog);
                dialog.Pause += (sender, e) => Pause(dialog);
                dialog.Shutdown += (sender, e) => Shutdown(dialog);
                dialog.CustomCommand += (sender, e) => CustomCommand(dialog, e.Argument);
                dialog.SessionChange += (sender, e) => SessionChange(dialog, e.SessionChangeDescription);
                dialog.PowerEvent += (sender, e) => PowerEvent(dialog, e.PowerBroadcastStatus);

                // Blocks until the dialog closes. Run can return while queued commands are still
                // running on pool threads.
                dialog.ShowDialog();
            }
            finally
            {
                if (dialog != null)
                {
                    // Disposing here can race with pool workers still running; their Invoke calls
                    // then throw ObjectDisposedException (InvalidOperationException on Mono), which
                    // the status helpers swallow.
                    dialog.Dispose();
                }
            }
        }

        /// <summary>
        /// 停止运行应用程序。
        /// </summary>
        internal override void Stop()
        {
            // This calls OnStop directly on the caller's thread, without going through the dialog
            // or changing its status. The field is cleared once the service has stopped.
            IService target = targetService;
            // The check and the call both use the local copy, so a Stopped handler that clears the
            // field in between cannot turn the call into a null dereference.
            if (target == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperation_ServiceContext_ServiceIsNotRunning);
            }
            target.OnStop();
        }

        /// <summary>
        /// 当处理的耗费时间较长时，对时间进行延长，不会超时。
        /// </summary>
        /// <param name="milliseconds">请求延长的时间，以毫秒计。</param>
        internal override void RequestAdditionalTime(int milliseconds)
        {
        }

        /// <summary>
        /// 改变服务控制的状态。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        /// <param name="status">状态。</param>
        private static void ChangeServiceControlStatus(ServiceControlDialog dialog, ServiceControlStatus status)
        {
            try
            {
                // Invoke runs the setter on the dialog's UI thread and blocks the worker until it
                // finishes. ObjectDisposedException derives from InvalidOperationException, so one
                // catch covers both a disposed dialog and one without a handle.
                dialog.Invoke(new MethodInvoker(() => dialog.ServiceControlStatus = status));
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// 复位服务控制的状态。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        private static void RestoreServiceControlStatus(ServiceControlDialog dialog)
        {
            try
            {
                // Same marshalling as ChangeServiceControlStatus. The dialog's own RestoreStatus
                // decides what status it returns to.
                dialog.Invoke(new MethodInvoker(dialog.RestoreStatus));
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// 在服务开始时执行操作。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        /// <param name="args">开始服务的参数。</param>
        private void Start(ServiceControlDialog dialog, string[] args)
        {
            // The arguments array is captured by the lambda. Success traces Starting, then
            // OnStart, then Running; a CannotStartException from OnStart restores the dialog's
            // status without logging.
            ExecuteCommand(
                dialog,
                ServiceControlStatus.Starting,
                () => targetService.OnStart(args),
                ServiceControlStatus.Running);
        }

        /// <summary>
        /// 在服务停止时执行操作。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        private void Stop(ServiceControlDialog dialog)
        {
            // With no after-status, the dialog stays at Stopping after OnStop returns, until the
            // Stopped event sets Stopped.
            ExecuteCommand(
                dialog,
                ServiceControlStatus.Stopping,
                () => targetService.OnStop());
        }

        /// <summary>
        /// 在服务恢复时执行操作。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        private void Continue(ServiceControlDialog dialog)
        {
            // Continuing, then OnContinue, then Running.
            ExecuteCommand(
                dialog,
                ServiceControlStatus.Continuing,
                () => targetService.OnContinue(),
                ServiceControlStatus.Running);
        }

        /// <summary>
        /// 在服务暂停时执行操作。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        private void Pause(ServiceControlDialog dialog)
        {
            // Pausing, then OnPause, then Paused.
            ExecuteCommand(
                dialog,
                ServiceControlStatus.Pausing,
                () => targetService.OnPause(),
                ServiceControlStatus.Paused);
        }

        /// <summary>
        /// 在系统关闭之前执行操作。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        private void Shutdown(ServiceControlDialog dialog)
        {
            // With no after-status and a status other than Stopping, the dialog is restored after
            // OnShutdown returns.
            ExecuteCommand(
                dialog,
                ServiceControlStatus.BeingShutdown,
                () => targetService.OnShutdown());
        }

        /// <summary>
        /// 执行自定义指令 。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        /// <param name="command">自定义指令代码。</param>
        private void CustomCommand(ServiceControlDialog dialog, int command)
        {
            // The command code is passed through unchanged. Afterwards the dialog is restored,
            // just as for Shutdown.
            ExecuteCommand(
                dialog,
                ServiceControlStatus.ProcessingCommand,
                () => targetService.OnCustomCommand(command));
        }

        /// <summary>
        /// 执行 Terminal Server 会话更改指令 。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        /// <param name="changeDescription">会话更改描述。</param>
        private void SessionChange(ServiceControlDialog dialog, SessionChangeDescription changeDescription)
        {
            ExecuteCommand(
                dialog,
                ServiceControlStatus.HandlingChangeSession,
                () => targetService.OnSessionChange(changeDescription));
        }

        /// <summary>
        /// 执行电源事件指令 。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        /// <param name="powerStatus">电源事件描述。</param>
        private void PowerEvent(ServiceControlDialog dialog, PowerBroadcastStatus powerStatus)
        {
            ExecuteCommand(
                dialog,
                ServiceControlStatus.HandlingPowerEvent,
                () => targetService.OnPowerEvent(powerStatus));
        }

        /// <summary>
        /// 执行指令。
        /// </summary>
        /// <param name="dialog">视觉外设。</param>
        /// <param name="executingStatus">指令执行期间状态。</param>
        /// <param name="action">执行指令的动作。</param>
        /// <param name="afterStatus">指令执行后状态。</param>
        private void ExecuteCommand(
            ServiceControlDialog dialog,
            ServiceControlStatus executingStatus,
            Action action,
            ServiceControlStatus? afterStatus = null)
        {
            // Each command is a separate work item, so two commands issued in quick succession can
            // run at the same time and in either order.
            ThreadPool.QueueUserWorkItem(
                state =>
                {
                    try
                    {
                        // Set before the action runs, so the dialog shows the in-progress state
                        // for as long as the callback takes.
                        ChangeServiceControlStatus(dialog, executingStatus);
                        action();

                        // Pause sets Paused here. Shutdown, CustomCommand, SessionChange and
                        // PowerEvent reach the restore branch. Stop reaches neither branch and
                        // waits for the Stopped handler.
                        if (afterStatus != null)
                        {
                            ChangeServiceControlStatus(dialog, afterStatus.Value);
                        }
                        else if (executingStatus != ServiceControlStatus.Stopping)
                        {
                            RestoreServiceControlStatus(dialog);
                        }
                    }
                    catch (CannotStartException)
                    {
                        // A failed start is expected here and is not logged; the dialog simply
                        // returns to its earlier status.
                        RestoreServiceControlStatus(dialog);
                    }
                    catch (Exception ex)
                    {
                        // Every other exception is logged and then the status is restored, so the
                        // worker never ends with an unhandled exception, which on a pool thread
                        // would terminate the process.
                        Logger.Error(Logging.CommandThreadExceptionOccurred, Resources.Log_ApplicationServiceContext_CommandThreadExceptionOccurred, ex);
                        RestoreServiceControlStatus(dialog);
                    }
                });
        }
    }
}
