namespace EvvaVik.ZalriNia.Framework {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An implementation does something its contract does not allow, e.g. a factory method returns
    /// null or a switch meets a value it was not written for.
    /// </summary>
    [
    Serializable()
    ]
    public class InvalidImplementException: ZalriNiaException {
        public InvalidImplementException(string message) : base(message) {
        }

        protected InvalidImplementException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
