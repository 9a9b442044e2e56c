/*
 * Data exception with no fields of its own. The parameterless constructor takes its message from a
 * resource, and serialization is left entirely to the base class.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Data;

using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    [ Serializable ]
    public class MultipleResultException : DataException {

        public MultipleResultException ()
            : base ( Resources.MultipleResult_Default ) {
        }

        public MultipleResultException ( string message )
            : base ( message ) {
        }

        public MultipleResultException ( string message, Exception innerException )
            : base ( message, innerException ) {
        }

        protected MultipleResultException ( SerializationInfo info, StreamingContext context )
            : base ( info, context ) {
        }

        /// <summary>
        /// Rejects a null info and then delegates without adding values, which matches the
        /// serialization constructor, since it reads none.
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
