/*
 * Abstract base for the context that hosts a service. It checks that the name is non-empty, keeps
 * the logger and a volatile stop flag, and declares capability switches along with the internal
 * Run, Stop, RequestAdditionalTime and ExitCode members that subclasses implement. Create turns
 * the enum value into one of the two concrete subclasses.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using EvvaVik.ZalriNia.Framework.Diagnostics;
    
    [DebuggerDisplay("{serviceContextName}")]
    public abstract class ServiceContext
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string serviceContextName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ILogger logger;

        /// <summary>
        /// Marked volatile so a thread reading StopRequested sees the write made by
        /// StopRequestPosted on another thread, without any lock.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile bool stopRequested;

        public abstract bool CanStop { get; set; }

        public abstract bool CanPauseAndContinue { get; set; }

        public abstract bool CanShutdown { get; set; }

        public abstract bool CanProcessCustomCommand { get; set; }

        public abstract bool CanHandleSessionChangeEvent { get; set; }

        public abstract bool CanHandlePowerEvent { get; set; }

        protected ServiceContext(string serviceContextName, ILogger logger) {
            if (serviceContextName == null) {
                throw new ArgumentNullException(nameof(serviceContextName));
            }
            // The null check runs first, so null raises ArgumentNullException and "" raises
            // ArgumentException with the resource message.
            if (serviceContextName.Length == 0) {
                throw new ArgumentException(Properties.Resources.Argument_EmptyServiceContextName, nameof(serviceContextName));
            }

            this.serviceContextName = serviceContextName;
            // The logger is not checked, so a null logger is stored as it is.
            this.logger = logger;
        }

        public virtual string ServiceContextName {
            get { return serviceContextName; }
        }

        public bool StopRequested {
            get { return stopRequested; }
        }

        public virtual ILogger Logger {
            get { return logger; }
        }

        internal abstract int ExitCode { get; set; }

        public static ServiceContext Create(ServiceContextType type, string serviceContextName, ILogger logger) {
            // IsDefined rejects cast values such as (ServiceContextType)99 before they reach the
            // switch.
            if (!Enum.IsDefined(typeof(ServiceContextType), type))
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Argument_InvalidEnum, nameof(type), type, typeof(ServiceContextType).FullName), nameof(type));

            switch (type) {
                case ServiceContextType.Application:
                    return new ApplicationServiceContext(serviceContextName, logger);

                case ServiceContextType.WindowsService:
                    return new WindowsServiceContext(serviceContextName, logger);
            }

            // Reached only for a defined enum member that has no case above.
            return null;
        }

        internal abstract void Run(ServiceCreator serviceCreator);

        internal abstract void Stop();

        internal abstract void RequestAdditionalTime(int milliseconds);

        /// <summary>
        /// A one-way latch: nothing in this class sets stopRequested back to false.
        /// </summary>
        internal void StopRequestPosted() {
            stopRequested = true;
        }
    }
}
