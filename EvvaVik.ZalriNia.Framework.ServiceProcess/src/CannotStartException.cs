/*
 * Defines an internal exception for a failure to start, with its default message taken from a
 * resource string.
 */
using System;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;
using System.Runtime.Serialization;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    internal class CannotStartException : Exception
    {
        internal CannotStartException() : base(Resources.CannotStart_Default){}
        /// <summary>
        /// Lets serialization rebuild the exception from stored data.
        /// </summary>
        protected CannotStartException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
