using System;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess.Design
{
    /// <summary>
    /// The argument that a button of the service control dialog sends with its command.
    /// </summary>
    internal class ServiceControlEventArgs<T> : EventArgs
    {
        private readonly T argument;

        internal ServiceControlEventArgs(T argument)
        {
            this.argument = argument;
        }

        internal T Argument
        {
            get { return argument; }
        }
    }
}
