namespace EvvaVik.ZalriNia.Framework.IO {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// Represents a exception that is thrown when an error is detected in a input of data.
    /// </summary>
    /// <remarks>
    /// As with other .NET Framework exceptions, a <see cref="FileFormatException"/> may have an inner exception.
    /// </remarks>
    [Serializable]
    public class FileFormatException : FormatException {
        /// <summary>
        /// These names are the keys GetObjectData writes and the serialization constructor reads.
        /// Both sides must use the same strings, so renaming one breaks reading data written with
        /// the other.
        /// </summary>
        private const string PathSerializationName = "FileFormat_Path";
        private const string LineNumberSerializationName = "FileFormat_LineNumber";
        private const string ColumnNumberSerializationName = "FileFormat_ColumnNumber";

        /// <summary>
        /// This field is hidden from the debugger; the Path property shows the same value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string path;

        /// <summary>
        /// Null means no line number was supplied, which Message treats differently from any
        /// number.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long? lineNumber;

        /// <summary>
        /// This stays null unless a constructor taking a column number was used.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int? columnNumber;

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance.
        /// </summary>
        public FileFormatException()
            : base(Resources.FileFormat_Default) {
        }

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance.
        /// </summary>
        /// <param name="message">
        /// A <see cref="System.String"/> that represents an error message.
        /// </param>
        public FileFormatException(string message)
            : base(message) {
        }

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance
        /// with the specified file path.
        /// </summary>
        /// <param name="message">
        /// A <see cref="System.String"/> that represents an error message.
        /// </param>
        /// <param name="path">
        /// A <see cref="System.String"/> that represents the file path;
        /// or <see langword="null"/>.
        /// </param>
        /// <param name="lineNumber">
        /// A <see cref="System.Int64"/> that represents a line number in <paramref name="path"/>.
        /// </param>
        public FileFormatException(string message, string path, long lineNumber)
            : base(message) {
            // With this overload the column number stays null.
            this.path = path;
            this.lineNumber = lineNumber;
        }

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance
        /// with the specified file path.
        /// </summary>
        /// <param name="message">
        /// A <see cref="System.String"/> that represents an error message.
        /// </param>
        /// <param name="path">
        /// A <see cref="System.String"/> that represents the file path;
        /// or <see langword="null"/>.
        /// </param>
        /// <param name="lineNumber">
        /// A <see cref="System.Int64"/> that represents a line number in <paramref name="path"/>.
        /// </param>
        /// <param name="columnNumber">
        /// A <see cref="System.Int32"/> that represents a column number in <paramref name="path"/>.
        /// </param>
        public FileFormatException(string message, string path, long lineNumber, int columnNumber)
            : base(message) {
            this.path = path;
            this.lineNumber = lineNumber;
            this.columnNumber = columnNumber;
        }

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance.
        /// </summary>
        /// <param name="message">
        /// A <see cref="System.String"/> that represents an error message.
        /// </param>
        /// <param name="innerException">
        /// A <see cref="System.Exception"/> that represents an inner exception that is the cause of this exception;
        /// or <see langword="null"/>.
        /// </param>
        public FileFormatException(string message, Exception innerException)
            : base(message, innerException) {
        }

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance
        /// with the specified file path.
        /// </summary>
        /// <param name="message">
        /// A <see cref="System.String"/> that represents an error message.
        /// </param>
        /// <param name="path">
        /// A <see cref="System.String"/> that represents the file path;
        /// or <see langword="null"/>.
        /// </param>
        /// <param name="lineNumber">
        /// A <see cref="System.Int64"/> that represents a line number in <paramref name="path"/>.
        /// </param>
        /// <param name="innerException">
        /// A <see cref="System.Exception"/> that represents an inner exception that is the cause of this exception;
        /// or <see langword="null"/>.
        /// </param>
        public FileFormatException(string message, string path, long lineNumber, Exception innerException)
            : base(message, innerException) {
            this.path = path;
            this.lineNumber = lineNumber;
        }

        /// <summary>
        /// Creates and initializes a <see cref="FileFormatException"/> instance
        /// with the specified file path.
        /// </summary>
        /// <param name="message">
        /// A <see cref="System.String"/> that represents an error message.
        /// </param>
        /// <param name="path">
        /// A <see cref="System.String"/> that represents the file path;
        /// or <see langword="null"/>.
        /// </param>
        /// <param name="lineNumber">
        /// A <see cref="System.Int64"/> that represents a line number in <paramref name="path"/>.
        /// </param>
        /// <param name="columnNumber">
        /// A <see cref="System.Int32"/> that represents a column number in <paramref name="path"/>.
        /// </param>
        /// <param name="innerException">
        /// A <see cref="System.Exception"/> that represents an inner exception that is the cause of this exception;
        /// or <see langword="null"/>.
        /// </param>
        public FileFormatException(string message, string path, long lineNumber, int columnNumber, Exception innerException)
            : base(message, innerException) {
            this.path = path;
            this.lineNumber = lineNumber;
            this.columnNumber = columnNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFormatException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// A <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds
        /// the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// A <see cref="System.Runtime.Serialization.StreamingContext"/> that contains
        /// contextual information about the source or destination.
        /// </param>
        protected FileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            path = info.GetString(PathSerializationName);
            // The value is read back with the same nullable type it was written with, so a missing
            // line or column comes back as null rather than 0.
            lineNumber = (long?)info.GetValue(LineNumberSerializationName, typeof(long?));
            columnNumber = (int?)info.GetValue(ColumnNumberSerializationName, typeof(int?));
        }

        /// <summary>
        /// Returns the file path, or <see langword="null"/> if the file path is not supplied.
        /// </summary>
        /// <value>
        /// The <see cref="System.String"/> that represents the file path in which the error occurred,
        /// or <see langword="null"/> if the file path is not supplied.
        /// </value>
        public string Path {
            get { return path; }
        }

        /// <summary>
        /// Returns the line number, or <see langword="null"/> if the line number is not supplied.
        /// </summary>
        /// <value>
        /// The <see cref="System.Int64"/> that represents the line number in the file path at which the error was
        /// occurred, or <see langword="null"/> if the line number is not supplied.
        /// </value>
        public long? LineNumber {
            get { return lineNumber; }
        }

        /// <summary>
        /// Returns the column number, or <see langword="null"/> if the column number is not supplied.
        /// </summary>
        /// <value>
        /// The <see cref="System.Int32"/> that represents the column number in the file path at which the error was
        /// occurred, or <see langword="null"/> if the column number is not supplied.
        /// </value>
        public int? ColumnNumber {
            get { return columnNumber; }
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that describes the current exception.
        /// </returns>
        public override string Message {
            get {
                // With no location at all, the message is just the base message with no location
                // text added.
                if (string.IsNullOrEmpty(path) && lineNumber == null && columnNumber == null) {
                    return base.Message;
                }

                // Missing parts still fill the format: a null path shows as "?", and a missing
                // line or column shows as 0, so a 0 in the text means not supplied. An empty path
                // with a line number prints as empty, not as "?".
                return Utility.Format(Resources.FileFormat_MessageFormat,
                    base.Message, path ?? "?", lineNumber ?? 0, columnNumber ?? 0);
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/>
        /// with information about the exception.
        /// </summary>
        /// <param name="info">
        /// A <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// A <see cref="StreamingContext"/> that contains contextual information about the source or destination.
        /// </param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            // The base data goes in first; the three location values follow under the keys
            // declared at the top of the class.
            base.GetObjectData(info, context);
            info.AddValue(PathSerializationName, path);
            // Each value is stored with an explicit nullable type so that null survives the round
            // trip and matches the type read back in the serialization constructor.
            info.AddValue(LineNumberSerializationName, lineNumber, typeof(long?));
            info.AddValue(ColumnNumberSerializationName, columnNumber, typeof(int?));
        }
    }
}
