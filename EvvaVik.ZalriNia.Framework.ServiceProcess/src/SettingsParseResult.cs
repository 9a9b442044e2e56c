/*
 * Outcome of parsing settings: success, a usage request, or an error.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // SettingsParseResult
    internal enum SettingsParseResult
    {
        Success=0,
        Usage,
        Error,
    }
}
