/*
 * Whether a service context runs as an application or Windows service.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // ServiceContextType
    public enum ServiceContextType
    {
        Application=0,WindowsService,
    }
}
