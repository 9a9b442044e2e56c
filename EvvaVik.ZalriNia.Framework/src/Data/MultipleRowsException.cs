/*
 * Data exception with no state of its own. Its parameterless constructor uses the multiple-rows
 * resource message, and the other constructors pass message and inner exception straight to
 * DataException.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Data;

using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    [ Serializable ]
    public class MultipleRowsException : DataException {

        public MultipleRowsException ()
            : base ( Resources.MultipleRows_Default ) {
        }

        public MultipleRowsException ( string message )
            : base ( message ) {
        }

        public MultipleRowsException ( string message, Exception innerException )
            : base ( message, innerException ) {
        }

        protected MultipleRowsException ( SerializationInfo info, StreamingContext context )
            : base ( info, context ) {
        }

        /// <summary>
        /// Only checks info for null before delegating, because there is nothing extra to store.
        /// </summary>
        [ SecurityPermission ( SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter ) ]
        public override void GetObjectData ( SerializationInfo info, StreamingContext context ) {
            if ( info == null ) {
                throw new ArgumentNullException ( "info" );
            }
            base.GetObjectData ( info, context );
        }
    }
}
