/*
 * Marks a field or property for PairedBeanInfo, which collects every member carrying it and builds
 * a PairedMemberInfo from each. It has the same shape as MethodParameterAttribute: an optional
 * name fixed by the constructor, and four Type settings that stay null unless set.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;
    using System.Diagnostics;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class PairedMemberAttribute : Attribute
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

        public PairedMemberAttribute()
        {
            // NOP
        }

        public PairedMemberAttribute(string otherMemberName)
        {
            // Null becomes empty, so OtherMemberName is never null and both constructors agree
            // when no name is given.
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
