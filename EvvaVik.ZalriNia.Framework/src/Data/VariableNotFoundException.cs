using System;
using System.Diagnostics;
using System.Security.Permissions;

using EvvaVik.ZalriNia.Framework.Properties;
using System.Runtime.Serialization;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// The exception thrown when a named variable is not found.
    /// </summary>
    /// <remarks>This exception is based on <see cref="Exception"/> and carries the name and
    /// value of the variable that was not found.</remarks>
    [Serializable]
    [DebuggerDisplay(@"\{Name = {name}\}")]
    public class VariableNotFoundException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class.
        /// </summary>
        public VariableNotFoundException()
            : base(Resources.VariableNotFound_Default)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class
        /// with a specified error message.
        /// </summary>
        /// <param name="message">A <see cref="String"/> that explains the reason for the 
        /// exception.</param>
        public VariableNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class
        /// with the details of the variable name and value.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="value">The value of the variable.</param>
        public VariableNotFoundException(string name, string value)
            : base(Resources.VariableNotFound_Default)
        {
            // Either argument may be null or empty; Message then leaves that part out, and
            // serialisation stores the null as is.
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class
        /// with a specified error message and a reference to the inner exception that
        /// is the cause of this exception.
        /// </summary>
        /// <param name="message">A <see cref="String"/> that explains the reason for the 
        /// exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.
        /// If the <paramref name="innerException"/> parameter is not a null reference, the
        /// current exception is raised in a <c>catch</c> block that handles the inner exception.</param>
        public VariableNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class
        /// with the details of the variable name and value and a reference to the inner 
        /// exception that is the cause of this exception.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="value">The value of the variable.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.
        /// If the <paramref name="innerException"/> parameter is not a null reference, the
        /// current exception is raised in a <c>catch</c> block that handles the inner exception.</param>
        public VariableNotFoundException(string name, string value, Exception innerException)
            : base(Resources.VariableNotFound_Default, innerException)
        {
            // The default resource message is used here, so the name and value are what set this
            // instance apart in Message.
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class
        /// with a specified error message, the variable name and value and a reference to 
        /// the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A <see cref="String"/> that explains the reason for the 
        /// exception.</param>
        /// <param name="name">The name of the variable.</param>
        /// <param name="value">The value of the variable.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.
        /// If the <paramref name="innerException"/> parameter is not a null reference, the
        /// current exception is raised in a <c>catch</c> block that handles the inner exception.</param>
        public VariableNotFoundException(string message, string name, string value,
                                         Exception innerException)
            : base(message, innerException)
        {
            // Unlike the other name and value constructors, the caller's message becomes the base
            // text that Message extends.
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VariableNotFoundException"/> class 
        /// with serialised data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialised
        /// object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected VariableNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base constructor has already read from info by this point; this guard only
            // covers the reads below.
            if (info == null)
                throw new ArgumentNullException("info");

            // These keys must match those written by GetObjectData; a stream without them makes
            // GetString throw a SerializationException.
            name = info.GetString(NameSerializationName);
            value = info.GetString(ValueSerializationName);
        }

        #endregion

        #region State Management

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> object with the data needed to 
        /// serialise the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> object to be 
        /// populated with data.</param>
        /// <param name="context">The destination for this serialisation.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Base data is written first so the standard exception fields round-trip; the two
            // entries below add the variable details.
            base.GetObjectData(info, context);

            // A null name or value is stored as null and comes back as null, which Message treats
            // like empty.
            info.AddValue(NameSerializationName, name);
            info.AddValue(ValueSerializationName, value);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Name of the variable that is not matched in the collection.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Value of the variable.
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }
        }
        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        public override string Message
        {
            get
            {
                // The name is appended before the value, so with both set the text reads base
                // message, then name, then value.
                string m = base.Message;

                // An empty name is treated as absent, so constructors that set no name produce the
                // plain resource or caller message.
                if (!String.IsNullOrEmpty(name))
                    m = Utility.Format(Resources.VariableNotFound_MessageFormatName, m, name);

                if (!String.IsNullOrEmpty(value))
                    m = Utility.Format(Resources.VariableNotFound_MessageFormatValue, m, value);

                return m;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// These are the keys in the serialised stream; renaming them stops existing streams from
        /// deserialising.
        /// </summary>
        private const string NameSerializationName = "VariableNotFound_Name";
        private const string ValueSerializationName = "VariableNotFound_Value";

        /// <summary>
        /// Hidden because the Name and Value properties already show these; the DebuggerDisplay
        /// string reads this field by name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string value;
        #endregion
    }
}
