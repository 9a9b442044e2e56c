/*
 * Carries the reflected member whose value failed validation. The member also survives .NET binary
 * serialization: GetObjectData writes it under a fixed key after the base data, and the protected
 * constructor reads it back under that key. The message-only constructor leaves the member null,
 * so readers of MemberInfo must allow for that.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// A value failed a validator; <see cref="MemberInfo"/> names the member that held it, when
    /// known.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay(@"\{Member = {memberInfo}\}")]
    public class ValidationException : Exception
    {
        /// <summary>
        /// Key written by GetObjectData and read by the serialization constructor.
        /// </summary>
        private const string MemberInfoSerializationName = "ValidationException_MemberInfo";

        /// <summary>
        /// Null when the message-only constructor was used; it is hidden from the debugger's member
        /// list because DebuggerDisplay already shows it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly MemberInfo memberInfo;

        public ValidationException(string message) : base(message) { }

        public ValidationException(string message, MemberInfo memberInfo) : base(message)
        {
            this.memberInfo = memberInfo;
        }

        public ValidationException(string message, MemberInfo memberInfo, Exception innerException)
            : base(message, innerException)
        {
            this.memberInfo = memberInfo;
        }

        protected ValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Reads the member back under the same key that GetObjectData writes, so the two must
            // keep the same constant.
            memberInfo = (MemberInfo)info.GetValue(ValidationException.MemberInfoSerializationName, typeof(MemberInfo));
        }

        public MemberInfo MemberInfo { get { return memberInfo; } }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The base data goes first, so the message and inner exception travel along with the
            // member.
            base.GetObjectData(info, context);
            info.AddValue(ValidationException.MemberInfoSerializationName, memberInfo, typeof(MemberInfo));
        }
    }
}
