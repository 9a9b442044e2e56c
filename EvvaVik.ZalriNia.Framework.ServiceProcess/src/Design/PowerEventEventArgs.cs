using System;
using System.ServiceProcess;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess.Design
{
    /// <summary>
    /// The power event that the service control dialog sends.
    /// </summary>
    internal class PowerEventEventArgs : EventArgs
    {
        private readonly PowerBroadcastStatus powerBroadcastStatus;

        internal PowerEventEventArgs(PowerBroadcastStatus powerBroadcastStatus)
        {
            this.powerBroadcastStatus = powerBroadcastStatus;
        }

        internal PowerBroadcastStatus PowerBroadcastStatus
        {
            get { return powerBroadcastStatus; }
        }
    }
}
