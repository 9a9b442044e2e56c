/*
 * Modes the service program runs in: service, debug, install or uninstall.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{

    // ServiceProgramCommandType
    internal enum ServiceProgramCommandType
    {
        Service=0,Debug,Install,Uninstall,
    }
}
