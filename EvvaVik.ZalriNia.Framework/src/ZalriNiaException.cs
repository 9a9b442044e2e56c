/*
 * A serializable exception for this framework. The parameterless constructor takes its message
 * from a resource string, and the other constructors pass the message, inner exception or
 * serialized data on to Exception.
 */
namespace EvvaVik.ZalriNia.Framework {
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [
    Serializable()
    ]
    public class ZalriNiaException: Exception {
        public ZalriNiaException() : base(Properties.Resources.ZalriNia_Default) {
        }

        public ZalriNiaException(string message) : base(message) {
        }

        public ZalriNiaException(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Runtime serialization calls this constructor to rebuild the exception, so the
        /// Serializable attribute needs it.
        /// </summary>
        protected ZalriNiaException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
        
    }

}
