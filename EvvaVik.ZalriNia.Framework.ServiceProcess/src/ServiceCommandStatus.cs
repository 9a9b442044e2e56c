/*
 * Service command status; values are 0, 2 and 3, with none at 1.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // ServiceCommandStatus
    public enum ServiceCommandStatus
    {
        Success = 0,
        Timeout = 2,
        Disposed = 3,
    }
}
