/*
 * Contract a hosted service implements: it exposes its ServiceContext and receives the start,
 * stop, continue, pause, shutdown, session-change, power-event and custom-command callbacks that
 * ServiceBase raises.
 */
using System.ServiceProcess;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{

    // IService
    public interface IService
    {
        #region Property
        ServiceContext Context { get; }
        #endregion
        #region Method
        void OnStart(string[] args);
        void OnStop();
        void OnContinue();
        void OnPause();
        void OnShutdown();
        void OnSessionChange(SessionChangeDescription changeDescription);
        bool OnPowerEvent(PowerBroadcastStatus powerStatus);
        void OnCustomCommand(int command);
        #endregion
    }
}
