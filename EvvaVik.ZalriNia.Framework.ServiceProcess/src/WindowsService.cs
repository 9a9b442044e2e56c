/*
 * Adapts ServiceBase to an IService worker: the context builds the host, SetService attaches the
 * worker once, and every ServiceBase override forwards its event to that worker. Before forwarding
 * OnStart, the host asks the service control manager which start-pending service belongs to this
 * process and passes that name to the started callback, so the context learns the name it really
 * runs under. The event log comes from the context's logger when it is an IEventLogLogger, and
 * from ServiceBase otherwise. Disposing the host disposes the worker when the worker is
 * IDisposable.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // WindowsService
    internal class WindowsService:ServiceBase
    {
        #region Field
        /// <summary>
        /// Stays null when the context's logger is not an IEventLogLogger, which makes the EventLog
        /// property fall back to the base log.
        /// </summary>
        private readonly EventLog eventLog;
        private readonly StartedCallback startedCallback;
        /// <summary>
        /// Every event override dereferences this, so SetService must run before ServiceBase starts
        /// dispatching events.
        /// </summary>
        private IService service;
        #endregion
        #region Constructor
        internal WindowsService(WindowsServiceContext context, StartedCallback startedCallback)
        {
            this.startedCallback = startedCallback;
            var eventLogLogger = context.Logger as IEventLogLogger;
            if (eventLogLogger != null)
            {
                this.eventLog = eventLogLogger.EventLog;
            }
        }
        #endregion
        #region Property
        public override EventLog EventLog
        {
            get { return this.eventLog ?? base.EventLog; }
        }
        #endregion
        #region Method
        /// <summary>
        /// A second call throws once a worker is attached, so a host cannot be reused for another
        /// worker.
        /// </summary>
        internal void SetService(IService serviceInstance)
        {
            if (this.service != null)
            {
                throw new InvalidOperationException(Resources.InvalidOperation_WindowsService_ServiceIsAlreadyRunning);
            }
            this.service = serviceInstance;
        }
        #endregion
        #region EventMethod
        protected override void OnStart(string[] args)
        {
            ExtendTimeoutForDebug();
            // The callback runs before the worker's OnStart, so the context name and event log
            // source already match the real service name when the worker starts logging.
            this.startedCallback(GetServiceName());
            this.service.OnStart(args);
        }

        protected override void OnStop()
        {
            ExtendTimeoutForDebug();
            this.service.OnStop();
        }

        protected override void OnContinue()
        {
            ExtendTimeoutForDebug();
            this.service.OnContinue();
        }

        protected override void OnPause()
        {
            ExtendTimeoutForDebug();
            this.service.OnPause();
        }

        protected override void OnShutdown()
        {
            ExtendTimeoutForDebug();
            this.service.OnShutdown();
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            ExtendTimeoutForDebug();
            this.service.OnSessionChange(changeDescription);
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            ExtendTimeoutForDebug();
            return this.service.OnPowerEvent(powerStatus);
        }

        protected override void OnCustomCommand(int command)
        {
            ExtendTimeoutForDebug();
            this.service.OnCustomCommand(command);
        }

        /// <summary>
        /// With disposing false, meaning a finalizer call, the worker is left alone because it may
        /// already have been finalized.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            var disposable = this.service as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        #endregion
        #region PrivateMethod
        /// <summary>
        /// Finds the name the control manager knows this process by, which can differ from the
        /// ServiceName set in code. Each start-pending service is queried for its process id, and
        /// the first match with the current process wins. For example, if services A (process 1200)
        /// and B (process 3400) are both starting and this process is 3400, B is returned. If
        /// nothing matches, the configured ServiceName is used.
        /// </summary>
        private string GetServiceName()
        {
            var status = default(NativeMethods.ServiceStatusProcess);
            // The struct size is passed to QueryServiceStatusEx as the buffer length it may fill.
            int statusSize = Marshal.SizeOf((object)status);
            int processId = Process.GetCurrentProcess().Id;
            ServiceController[] controllers;
            try
            {
                controllers = ServiceController.GetServices();
            }
            catch (NotImplementedException)
            {
                // Mono has no service list, so the configured ServiceName is used.
                return ServiceName;
            }
            foreach (ServiceController controller in controllers)
            {
                // This runs inside OnStart, when the host itself is still StartPending, so other
                // states can be skipped without a native query.
                if (controller.Status != ServiceControllerStatus.StartPending)
                {
                    continue;
                }
                try
                {
                    // A service that cannot be opened throws InvalidOperationException here; the
                    // catch below skips it and the search goes on.
                    SafeHandle handle = controller.ServiceHandle;
                    int bytesNeeded = 0;
                    if (NativeMethods.QueryServiceStatusEx(handle, NativeMethods.ServiceControlStatusType.ProcessInfo, ref status, statusSize, ref bytesNeeded)
                        && status.ProcessId == processId)
                    {
                        return controller.ServiceName;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            // Reached when no start-pending service reports this process id, or when a query
            // fails.
            return ServiceName;
        }

        private void ExtendTimeoutForDebug()
        {
        }
        #endregion
        #region IntraClass
        /// <summary>
        /// Receives the resolved service name just before the worker's OnStart runs.
        /// </summary>
        internal delegate void StartedCallback(string serviceName);
        #endregion
    }
}
