/*
 * Result of running the service program; Success is zero, errors follow.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // ServiceProgramResult
    public enum ServiceProgramResult
    {
        Success=0,
        UnknownArguments,
        Error,
    }
}
