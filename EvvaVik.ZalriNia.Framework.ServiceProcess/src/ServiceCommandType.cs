/*
 * Request kinds sent to a service, one for each IService callback, starting at StartRequest zero.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // ServiceCommandType
    public enum ServiceCommandType
    {
        StartRequest=0,
        StopRequest,
        PauseRequest,
        ContinueRequest,
        ShutdownRequest,
        CustomCommandRequest,
        SessionChangeRequest,
        PowerEventRequest,
    }
}
