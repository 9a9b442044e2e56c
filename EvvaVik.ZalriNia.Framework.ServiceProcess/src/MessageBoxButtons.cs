/*
 * Button sets a message box may show, numbered from OK at zero.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // MessageBoxButtons
    public enum MessageBoxButtons
    {
        OK=0,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel,
    }
}
