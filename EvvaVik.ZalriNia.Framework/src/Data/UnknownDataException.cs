/*
 * Data exception that carries an optional hint next to its message. Constructors without a message
 * use the default unknown-data resource text. Message adds the hint through a format resource only
 * when the hint is non-empty. The hint is serialized under its own key so that it survives a round
 * trip.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Data;

using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    [ Serializable ]
    [ DebuggerDisplay ( @"\{Hint = {hint}\}" ) ]
    public class UnknownDataException : DataException {

        /// <summary>
        /// Key used both to write the hint in GetObjectData and to read it in the serialization
        /// constructor.
        /// </summary>
        private const string HintSerializationName = "UnknownDataException_Hint";

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly string hint;

        public UnknownDataException ()
            : base ( Resources.UnknownData_Default ) {
        }

        public UnknownDataException ( string hint )
            : base ( Resources.UnknownData_Default ) {
            this.hint = hint;
        }

        public UnknownDataException ( string message, string hint )
            : base ( message ) {
            this.hint = hint;
        }

        public UnknownDataException ( string hint, Exception innerException )
            : base ( Resources.UnknownData_Default, innerException ) {
            this.hint = hint;
        }

        public UnknownDataException ( string message, string hint, Exception innerException )
            : base ( message, innerException ) {
            this.hint = hint;
        }

        protected UnknownDataException ( SerializationInfo info, StreamingContext context )
            : base ( info, context ) {
            if ( info == null ) {
                throw new ArgumentNullException ( "info" );
            }
            // A hint stored as null is read back as null, and Message then shows only the base
            // text.
            hint = info.GetString ( HintSerializationName );
        }

        public virtual string Hint {
            get {
                return hint;
            }
        }

        public override string Message {
            get {
                // Null and empty hints both return the base message unchanged; for example, a hint
                // of "" gives just the default text.
                if ( String.IsNullOrEmpty ( hint ) ) {
                    return base.Message;
                } else {
                    return Utility.Format ( Resources.UnknownData_MessageFormat, base.Message, hint );
                }
            }
        }

        [ SecurityPermission ( SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter ) ]
        public override void GetObjectData ( SerializationInfo info, StreamingContext context ) {
            if ( info == null ) {
                throw new ArgumentNullException ( "info" );
            }
            base.GetObjectData ( info, context );
            info.AddValue ( HintSerializationName, hint );
        }
    }
}
