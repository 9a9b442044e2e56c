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
        /// The message is <paramref name="format"/> with the argument in place of {0}.
        /// </summary>
        public CommandLineArgumentException(string format, string argument)
            : base(Utility.Format(format, argument))
        {
        }

        public CommandLineArgumentException(string format, string argument, Exception innerException)
            : base(Utility.Format(format, argument), innerException)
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
