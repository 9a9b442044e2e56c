/*
 * Supplies the service, program and logger used by the service tests. TestService's worker loop
 * reads commands from the base class until a read stops succeeding, records each command in a
 * thread-safe queue and answers it, and ends with 7 on stop or shutdown. TestProgram keeps the
 * service it last created so a test can inspect it. RecordingLogger keeps the event ids written
 * through it so a test can look for one or wait on it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.ServiceProcess;

namespace EvvaVik.ZalriNia.Framework.Tests.ServiceProcess
{
    /// <summary>
    /// A worker that records the commands it reads and answers them; mode 1 ends at once without
    /// reading the start command, mode 2 answers the start and then ends by itself.
    /// </summary>
    sealed class TestService : Service
    {
        /// <summary>
        /// Filled on the worker thread and read from test threads, hence the concurrent queue.
        /// </summary>
        internal readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();
        internal string[] Arguments;
        readonly int mode;

        internal TestService(ServiceContext context, int mode) : base(context)
        {
            this.mode = mode;
            // Each capability is switched on before the service runs, so pause, continue,
            // shutdown, custom, session and power commands can all be sent to it.
            context.CanPauseAndContinue = true;
            context.CanShutdown = true;
            context.CanProcessCustomCommand = true;
            context.CanHandleSessionChangeEvent = true;
            context.CanHandlePowerEvent = true;
        }

        protected override int ServiceWorkerMethod(string[] args)
        {
            Arguments = args;
            if (mode == 1)
            {
                return 3;
            }
            ServiceCommand command;
            while (GetServiceCommand(Timeout.Infinite, out command) == ServiceCommandStatus.Success)
            {
                var type = command.ServiceCommandType;
                // Custom commands carry their number, as in CustomCommandRequest:128.
                Commands.Enqueue(type == ServiceCommandType.CustomCommandRequest ? type + ":" + command.CustomCommand : type.ToString());
                switch (type)
                {
                    case ServiceCommandType.StopRequest:
                    case ServiceCommandType.ShutdownRequest:
                        // Stop and shutdown are not answered; the worker returns 7, and that is
                        // the exit code the dialog test asserts.
                        return 7;
                    case ServiceCommandType.StartRequest:
                        // Asking for more time first takes the wait loop of the caller.
                        command.Notify(new ServiceCommandResponse(100));
                        command.Notify(ServiceCommandResponse.Completed);
                        if (mode == 2)
                        {
                            return 5;
                        }
                        break;
                    case ServiceCommandType.PowerEventRequest:
                        command.Notify(new ServiceCommandResponse(false));
                        break;
                    default:
                        command.Notify(ServiceCommandResponse.Completed);
                        break;
                }
            }
            // Reached once a read no longer returns Success.
            return 1;
        }
    }

    sealed class TestProgram : ServiceProgramBase
    {
        internal int Mode;
        internal TestService Service;

        protected override IService CreateService(ServiceContext context)
        {
            return Service = new TestService(context, Mode);
        }

        protected override void PrintUsage()
        {
            System.Console.Write("[usage]");
        }
    }

    /// <summary>
    /// Records the event ids that the service writes.
    /// </summary>
    sealed class RecordingLogger : LoggingHelper
    {
        readonly ConcurrentQueue<int> ids = new ConcurrentQueue<int>();

        internal RecordingLogger() : base((TraceSource)null)
        {
        }

        internal IList<int> Ids
        {
            // Returns a snapshot copy, so later events do not change a list already taken.
            get { return ids.ToList(); }
        }

        internal bool WaitFor(int id)
        {
            // Returns false if the id has not appeared within 15 seconds.
            return SpinWait.SpinUntil(() => ids.Contains(id), 15000);
        }

        protected override void TraceEvent(TraceEventType eventType, int id, string message)
        {
            ids.Enqueue(id);
        }
    }
}
