/*
 * Which button is the default; values step by 256.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{

    // MessageBoxDefaultButton
    public enum MessageBoxDefaultButton
    {
        Button1=0,
        Button2=256,
        Button3=512,
    }
}
