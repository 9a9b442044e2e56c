/*
 * Defines an exception for data-file errors that can carry the line number where the error
 * occurred. Constructors that take no line number leave it at 0, and Message treats 0 as "no
 * line". With a line number, Message merges the base message and the number through a resource
 * format string. Binary serialization writes the line number under a fixed key in GetObjectData,
 * and the protected constructor reads it back from that key.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace EvvaVik.ZalriNia.Framework
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay(@"\{Line = {lineNumber}\}")]
    public class DataFileException : Exception
    {
        /// <summary>
        /// Both GetObjectData and the deserializing constructor use this key, so the two must stay
        /// in step.
        /// </summary>
        private const string LineNumberSerializationName = "DataFileException_LineNumber";

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly int lineNumber;

        public DataFileException() : base(Properties.Resources.DataFile_Default) { }

        public DataFileException(int lineNumber) : base(Properties.Resources.DataFile_Default)
        {
            this.lineNumber = lineNumber;
        }

        public DataFileException(string message) : base(message) { }

        public DataFileException(string message, int lineNumber) : base(message)
        {
            this.lineNumber = lineNumber;
        }

        public DataFileException(int lineNumber, Exception innerException)
            : base(Properties.Resources.DataFile_Default, innerException)
        {
            this.lineNumber = lineNumber;
        }

        public DataFileException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public DataFileException(string message, int lineNumber, Exception innerException)
            : base(message, innerException)
        {
            this.lineNumber = lineNumber;
        }

        protected DataFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // GetInt32 throws a SerializationException if the key is absent, so the data must have
            // been written by GetObjectData.
            lineNumber = info.GetInt32(DataFileException.LineNumberSerializationName);
        }

        public virtual int LineNumber { get { return lineNumber; } }

        public override string Message
        {
            get
            {
                // A real line number of 0 cannot be shown; it looks the same as having none.
                if (lineNumber == 0)
                {
                    return base.Message;
                }
                // For example, lineNumber 12 passes the base message and 12 to the
                // DataFile_MessageFormat resource.
                return Utility.Format(
                    Properties.Resources.DataFile_MessageFormat,
                    base.Message,
                    lineNumber);
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The base call stores the standard exception state, such as the message and inner
            // exception, before the line number is added.
            base.GetObjectData(info, context);
            info.AddValue(DataFileException.LineNumberSerializationName, lineNumber);
        }
    }
}
