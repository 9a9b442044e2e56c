/*
 * Option flags; each nonzero value is a distinct single bit, so values combine.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // MessageBoxOptions
    public enum MessageBoxOptions
    {
        None=0,
        ServiceNotification=2097152,
        DefaultDesktopOnly=131072,
        RightAlign=524288,
        RtlReading=1048576,
    }
}
