/*
 * Data exception that records an expected and an actual affected-row count. Both constructors
 * build the message from a format resource with the two counts, and there is no parameterless
 * constructor. The counts are written to and read from serialization info under their own keys, so
 * a deserialized instance keeps them.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Data;

using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    [ Serializable ]
    [ DebuggerDisplay ( @"\{Expected = {expectedAffectedRows} Actual = {actualAffectedRows}\}" ) ]
    [ SuppressMessage ( "Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "OK, Must need a `expectedAffectedRows' and `actualAffectedRows'." ) ]
    public class UnexpectedAffectedRowsException : DataException {

        /// <summary>
        /// For example, expected 1 and actual 0 are both formatted into the resource text. Their
        /// values are not checked, so negative or equal counts are accepted.
        /// </summary>
        public UnexpectedAffectedRowsException ( int expectedAffectedRows, int actualAffectedRows )
            : base ( Utility.Format ( Resources.UnexpectedAffectedRows_Message, expectedAffectedRows, actualAffectedRows ) ) {
            this.expectedAffectedRows = expectedAffectedRows;
            this.actualAffectedRows = actualAffectedRows;
        }

        public UnexpectedAffectedRowsException ( int expectedAffectedRows, int actualAffectedRows, Exception innerException )
            : base ( Utility.Format ( Resources.UnexpectedAffectedRows_Message, expectedAffectedRows, actualAffectedRows ), innerException ) {
            this.expectedAffectedRows = expectedAffectedRows;
            this.actualAffectedRows = actualAffectedRows;
        }

        /// <summary>
        /// These keys must match between GetObjectData and the serialization constructor.
        /// </summary>
        private const string ExpectedAffectedRowsSerializationName = "UnexpectedAffectedRowsException_ExpectedAffectedRows";
        private const string ActualAffectedRowsSerializationName = "UnexpectedAffectedRowsException_ActualAffectedRows";

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly int expectedAffectedRows;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly int actualAffectedRows;

        protected UnexpectedAffectedRowsException ( SerializationInfo info, StreamingContext context )
            : base ( info, context ) {
            if ( info == null ) {
                throw new ArgumentNullException ( "info" );
            }
            // GetInt32 throws SerializationException if either key is absent from the serialized
            // data.
            expectedAffectedRows = info.GetInt32 ( ExpectedAffectedRowsSerializationName );
            actualAffectedRows = info.GetInt32 ( ActualAffectedRowsSerializationName );
        }

        /// <summary>
        /// The message is fixed at construction from the counts, so overriding this getter does not
        /// change Message.
        /// </summary>
        public virtual int ExpectedAffectedRows {
            get {
                return expectedAffectedRows;
            }
        }

        public virtual int ActualAffectedRows {
            get {
                return actualAffectedRows;
            }
        }

        [ SecurityPermission ( SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter ) ]
        public override void GetObjectData ( SerializationInfo info, StreamingContext context ) {
            if ( info == null ) {
                throw new ArgumentNullException ( "info" );
            }
            // Writes the base data first and then the two counts, which the protected constructor
            // reads back by key.
            base.GetObjectData ( info, context );
            info.AddValue ( ExpectedAffectedRowsSerializationName, expectedAffectedRows );
            info.AddValue ( ActualAffectedRowsSerializationName, actualAffectedRows );
        }
    }
}
