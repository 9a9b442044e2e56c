/*
 * Answers a dialog can return; Timeout jumps to 32000, making Async 32001.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // DialogResult
    public enum DialogResult
    {
        None=0,
        OK,Cancel,Abort,Retry,Ignore,
        Yes,No,Timeout=32000,Async,
    }
}
