/*
 * Internal set of states a hosted service can be in, from Loading at zero through stopping,
 * pausing and event handling.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess.Design
{

    // ServiceControlStatus
    internal enum ServiceControlStatus
    {
        Loading = 0,
        Stopped,
        Starting,
        Running,
        Stopping,
        Pausing,
        Paused,
        Continuing,
        ProcessingCommand,
        BeingShutdown,
        HandlingChangeSession,
        HandlingPowerEvent,
    }
}
