/*
 * Implements ServiceContext for running under the service control manager. It owns a
 * WindowsService host and routes capability flags, the exit code, stop requests and requests for
 * extra time to it. Run creates the worker through the creator, attaches it to the host and blocks
 * in ServiceBase.Run until the host ends. When the host starts, the started callback records the
 * name the control manager uses; ServiceContextName returns that name from then on, and the host's
 * event log source is switched to it. The custom-command flag is kept in the context, because
 * ServiceBase has no matching property.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // WindowsServiceContext
    [DebuggerDisplay("{ServiceContextName}")]
    internal class WindowsServiceContext:ServiceContext
    {
        #region Singleton
        internal WindowsServiceContext(string serviceContextName, ILogger logger)
            : base(serviceContextName, logger)
        {
            // AutoLog is off so ServiceBase writes no start and stop entries of its own, and the
            // host's ServiceName starts as the context name until the start callback resolves the
            // real one.
            this.windowsService = new WindowsService(this, new WindowsService.StartedCallback(StartedCallbackHandler))
            {
                ServiceName = serviceContextName,
                AutoLog = false,
            };
        }
        #endregion
        #region DebuggerField
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canProcessCustomCommand;
        #endregion
        #region Field
        private readonly WindowsService windowsService;
        /// <summary>
        /// Null until the host starts; until then ServiceContextName falls back to the base name.
        /// </summary>
        private string runningServiceName;
        #endregion
        #region Property
        public override string ServiceContextName
        {
            get { return this.runningServiceName ?? base.ServiceContextName; }
        }

        public override bool CanStop
        {
            get { return this.windowsService.CanStop; }
            set { this.windowsService.CanStop = value; }
        }

        public override bool CanPauseAndContinue
        {
            get { return this.windowsService.CanPauseAndContinue; }
            set { this.windowsService.CanPauseAndContinue = value; }
        }

        public override bool CanShutdown
        {
            get { return this.windowsService.CanShutdown; }
            set { this.windowsService.CanShutdown = value; }
        }

        /// <summary>
        /// Kept only in this field and never passed to the host.
        /// </summary>
        public override bool CanProcessCustomCommand
        {
            get { return this.canProcessCustomCommand; }
            set { this.canProcessCustomCommand = value; }
        }

        public override bool CanHandleSessionChangeEvent
        {
            get { return this.windowsService.CanHandleSessionChangeEvent; }
            set { this.windowsService.CanHandleSessionChangeEvent = value; }
        }

        public override bool CanHandlePowerEvent
        {
            get { return this.windowsService.CanHandlePowerEvent; }
            set { this.windowsService.CanHandlePowerEvent = value; }
        }

        /// <summary>
        /// Kept on the host because ServiceBase reports its ExitCode to the control manager when
        /// the service stops.
        /// </summary>
        internal override int ExitCode
        {
            get { return this.windowsService.ExitCode; }
            set { this.windowsService.ExitCode = value; }
        }
        #endregion
        #region OverrideMethod
        internal override void Run(ServiceCreator serviceCreator)
        {
            IService service = serviceCreator(this);
            // Only workers deriving from Service get this automatic stop; other IService
            // implementations must stop the context themselves.
            Service target = service as Service;
            if (target != null)
            {
                // A worker that ends by itself stops the host as well. The stop runs on a pool
                // thread because the worker thread raises Stopped and the stop joins that thread.
                target.Stopped += (sender, e) =>
                {
                    // When StopRequested is set, no second Stop is queued on top of a stop already
                    // under way.
                    if (!this.StopRequested)
                    {
                        ThreadPool.QueueUserWorkItem(state => this.windowsService.Stop());
                    }
                };
            }
            this.windowsService.SetService(service);
            // Blocks the calling thread until the host has stopped.
            ServiceBase.Run(this.windowsService);
        }

        internal override void Stop()
        {
            if (this.windowsService == null)
            {
                throw new InvalidOperationException(Resources.InvalidOperation_ServiceContext_ServiceIsNotRunning);
            }
            // ServiceBase.Stop runs the host's stop path, which calls its OnStop and so the
            // worker's OnStop.
            this.windowsService.Stop();
        }

        internal override void RequestAdditionalTime(int milliseconds)
        {
            try
            {
                // Extends the control manager's wait for a pending start, stop, pause or continue;
                // exceptions other than NotImplementedException reach the caller.
                this.windowsService.RequestAdditionalTime(milliseconds);
            }
            catch (NotImplementedException)
            {
                // Mono's ServiceBase cannot ask for more time; mono-service sets no timeout.
            }
        }
        #endregion
        #region CallbackMethod
        private void StartedCallbackHandler(string serviceName)
        {
            this.runningServiceName = serviceName;
            // When the event log came from an IEventLogLogger, this is the logger's own EventLog
            // object, so the logger's entries also move to the resolved source name.
            this.windowsService.EventLog.Source = serviceName;
        }
        #endregion
    }
}
