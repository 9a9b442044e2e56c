/*
 * Marks a field or property as the source of a method parameter for MethodParameterInfo.Create.
 * The optional name picks the parameter when it differs from the member's name. The four Type
 * settings are handed to the MemberInfoConnector constructor as the target, other and collection
 * types, and stay null unless set.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;
    using System.Diagnostics;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MethodParameterAttribute : Attribute
    {
        private readonly string otherMemberName = String.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type targetType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type otherType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type targetCollectionType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type otherCollectionType;

        public MethodParameterAttribute()
        {
            // NOP
        }

        public MethodParameterAttribute(string otherMemberName)
        {
            // Null becomes empty, so Create's IsNullOrEmpty check falls back to the member name,
            // just as with the parameterless constructor.
            this.otherMemberName = otherMemberName ?? String.Empty;
        }

        public string OtherMemberName
        {
            get { return this.otherMemberName; }
        }

        public Type TargetType
        {
            get { return this.targetType; }
            set { this.targetType = value; }
        }

        public Type OtherType
        {
            get { return this.otherType; }
            set { this.otherType = value; }
        }

        public Type TargetCollectionType
        {
            get { return this.targetCollectionType; }
            set { this.targetCollectionType = value; }
        }

        public Type OtherCollectionType
        {
            get { return this.otherCollectionType; }
            set { this.otherCollectionType = value; }
        }
    }
}
