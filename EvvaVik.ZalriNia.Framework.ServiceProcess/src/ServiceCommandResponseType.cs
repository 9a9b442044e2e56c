/*
 * Outcome of a service command: completed, completed with a power-event result, executing,
 * aborted, or unknown.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{


    // ServiceCommandResponseType
    public enum ServiceCommandResponseType
    {
        Completed=0,
        CompletedWithPowerEventResult,
        Executing,
        Aborted,
        Unknown,
    }
}
