/*
 * An exception that carries the Type whose declaration the framework rejected, along with the
 * message. It keeps that Type across serialization: GetObjectData writes it after the base data
 * under a fixed name, and the serialization constructor reads it back under the same name.
 */
namespace EvvaVik.ZalriNia.Framework {
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    /// <summary>
    /// A type is declared in a way the framework cannot use, e.g. a bean without its marking
    /// attribute.
    /// </summary>
    [
    Serializable()
    ]
    public class TypeDeclarationException: ZalriNiaException {
        /// <summary>
        /// GetObjectData and the serialization constructor must both use this key; if they differ,
        /// reading the value back fails.
        /// </summary>
        private const string DeclaringTypeSerializationName = "TypeDeclarationException_DeclaringType";

        private readonly Type declaringType;

        public TypeDeclarationException(string message, Type declaringType) : base(message) {
            this.declaringType = declaringType;
        }

        protected TypeDeclarationException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            // Read as Type, the same type passed to AddValue in GetObjectData.
            declaringType = (Type)info.GetValue(DeclaringTypeSerializationName, typeof(Type));
        }

        /// <summary>
        /// Gets the type whose declaration is at fault.
        /// </summary>
        public Type DeclaringType {
            get { return declaringType; }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            // The base data goes first so the message and other Exception fields round-trip along
            // with the declaring type.
            base.GetObjectData(info, context);
            info.AddValue(DeclaringTypeSerializationName, declaringType, typeof(Type));
        }
    }
}
