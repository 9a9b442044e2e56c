using System;
using System.ServiceProcess;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess.Design
{
    /// <summary>
    /// The session change that the service control dialog sends.
    /// </summary>
    internal class SessionChangeEventArgs : EventArgs
    {
        private readonly SessionChangeDescription sessionChangeDescription;

        internal SessionChangeEventArgs(SessionChangeDescription sessionChangeDescription)
        {
            this.sessionChangeDescription = sessionChangeDescription;
        }

        internal SessionChangeDescription SessionChangeDescription
        {
            get { return sessionChangeDescription; }
        }
    }
}
