using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// The exception that is thrown when a CSV text is in an invalid format.
    /// </summary>
    [Serializable]
    [DebuggerDisplay(@"\{Message = {Message} LineNumber = {lineNumber} LinePosition = {linePosition}\}")]
    public class CsvFormatException : FormatException
    {
        /// <summary>
        /// These strings are the keys under which the fields are stored. Renaming one means
        /// instances saved earlier can no longer be read, because GetInt32 and GetString throw when
        /// a key is missing.
        /// </summary>
        private const string LineNumberSerializationName = "CsvFormatException_LineNumber";
        private const string LinePositionSerializationName = "CsvFormatException_LinePosition";
        private const string ValueSerializationName = "CsvFormatException_Value";

        /// <summary>
        /// The DebuggerDisplay string on the class refers to lineNumber and linePosition by field
        /// name. Renaming these fields breaks that display without any compile error. Hiding the
        /// raw fields leaves only the public properties visible in the debugger.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int lineNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int linePosition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string value;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        public CsvFormatException()
            : base(Resources.CsvFormat_Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        /// <param name="lineNumber">The line number at which a CSV format error occurred.</param>
        /// <param name="linePosition">The character position in the line at which a parse error occurred.</param>
        /// <param name="value">The value from which a CSV format error occurred.</param>
        public CsvFormatException(int lineNumber, int linePosition, string value)
            : this(Resources.CsvFormat_Default, lineNumber, linePosition, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        /// <param name="message">A description of the error.</param>
        public CsvFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        /// <param name="message">A description of the error.</param>
        /// <param name="lineNumber">The line number at which a CSV format error occurred.</param>
        /// <param name="linePosition">The character position in the line at which a parse error occurred.</param>
        /// <param name="value">The value from which a CSV format error occurred.</param>
        public CsvFormatException(string message, int lineNumber, int linePosition, string value)
            : base(message)
        {
            // The fields are readonly and are set only in constructors. An instance therefore
            // keeps the same location for its whole lifetime, including after it is serialized and
            // restored.
            this.lineNumber = lineNumber;
            this.linePosition = linePosition;
            this.value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        /// <param name="message">A description of the error.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception, or a null reference if no inner
        /// exception is specified.
        /// </param>
        public CsvFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        /// <param name="message">A description of the error.</param>
        /// <param name="lineNumber">The line number at which a CSV format error occurred.</param>
        /// <param name="linePosition">The character position in the line at which a parse error occurred.</param>
        /// <param name="value">The value from which a CSV format error occurred.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception, or a null reference if no inner
        /// exception is specified.
        /// </param>
        public CsvFormatException(string message, int lineNumber, int linePosition, string value, Exception innerException)
            : base(message, innerException)
        {
            this.lineNumber = lineNumber;
            this.linePosition = linePosition;
            this.value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvFormatException"/> class.
        /// </summary>
        /// <param name="info">The data for deserializing the object that is being deserialized.</param>
        /// <param name="context">The source and destination of the object that is being deserialized.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="info"/> is null.
        /// </exception>
        protected CsvFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The keys must match those written in GetObjectData. The base constructor has already
            // restored Message and the inner exception from the same info.
            lineNumber = info.GetInt32(LineNumberSerializationName);
            linePosition = info.GetInt32(LinePositionSerializationName);
            value = info.GetString(ValueSerializationName);
        }

        /// <summary>
        /// Gets the line number at which a CSV format error occurred.
        /// </summary>
        public int LineNumber
        {
            get { return lineNumber; }
        }

        /// <summary>
        /// Gets the character position in the line at which a parse error occurred.
        /// </summary>
        public int LinePosition
        {
            get { return linePosition; }
        }

        /// <summary>
        /// Gets the value from which a CSV format error occurred.
        /// </summary>
        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <returns>
        /// The error message that explains the reason for the exception, or an empty string("").
        /// </returns>
        public override string Message
        {
            get
            {
                // Zero in either field is treated as unknown and left out of the text.
                // Constructors that take no position leave both fields at zero, so their Message
                // is exactly base.Message. With lineNumber 3 and linePosition 0, only the
                // line-number format is used.
                if (lineNumber == 0 && linePosition == 0)
                {
                    return base.Message;
                }
                if (lineNumber == 0)
                {
                    return Utility.Format(Resources.CsvFormat_MessageFormatWithLinePosition, new object[] { base.Message, linePosition });
                }
                if (linePosition == 0)
                {
                    return Utility.Format(Resources.CsvFormat_MessageFormatWithLineNumber, new object[] { base.Message, lineNumber });
                }
                // Both values are nonzero here. The resource format receives the base message,
                // then the line number, then the position, in that order.
                return Utility.Format(Resources.CsvFormat_MessageFormat, new object[] { base.Message, lineNumber, linePosition });
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/> with information about
        /// the exception.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being
        /// thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="StreamingContext"/> that contains contextual information about the source or destination.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="info"/> parameter is a null reference.
        /// </exception>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The base call goes first so the message, inner exception and stack trace are stored
            // as well. Without it, deserialization through the base constructor would fail.
            base.GetObjectData(info, context);
            info.AddValue(LineNumberSerializationName, lineNumber);
            info.AddValue(LinePositionSerializationName, linePosition);
            // A null value is stored as null, and GetString in the serialization constructor
            // returns it as null.
            info.AddValue(ValueSerializationName, value);
        }
    }
}
