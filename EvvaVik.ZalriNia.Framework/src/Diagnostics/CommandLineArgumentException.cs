using System;
using System.Runtime.Serialization;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// The exception thrown when a command line argument is unknown, missing or has a value
    /// that cannot be used.
    /// </summary>
    [Serializable]
    public class CommandLineArgumentException : Exception
    {
        /// <summary>
        /// The message is <paramref name="message"/> followed by the argument it is about.
        /// </summary>
        public CommandLineArgumentException(string message, string argument)
            : base(Utility.Format(Properties.Resources.CommandLineArgumentException_MessageFormat, message, argument))
        {
        }

        public CommandLineArgumentException(string message, string argument, Exception innerException)
            : base(Utility.Format(Properties.Resources.CommandLineArgumentException_MessageFormat, message, argument), innerException)
        {
        }

        public CommandLineArgumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CommandLineArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
