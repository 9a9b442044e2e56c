/*
 * Icon choices; Error and Stop alias Hand, Warning aliases Exclamation, Information aliases
 * Asterisk.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{

    // MessageBoxIcon
    public enum MessageBoxIcon
    {
        None = 0,
        Hand = 16,
        Error = Hand,
        Stop = Hand,
        Question = 32,
        Exclamation = 48,
        Warning = Exclamation,
        Asterisk = 64,
        Information = Asterisk,
    }
}
