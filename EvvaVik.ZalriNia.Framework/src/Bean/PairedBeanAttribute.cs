/*
 * Marks a class, struct or interface with the type it is paired with. PairedBeanInfo reads it to
 * find that partner type, and the two validation flags default to false until set.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using System.Diagnostics;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class PairedBeanAttribute : Attribute
    {
        private readonly Type otherType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool validateFromOther;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool validateToOther;

        /// <summary>
        /// A null partner is refused here, so code reading OtherType can return it without a null
        /// check.
        /// </summary>
        public PairedBeanAttribute(Type otherType)
        {
            if (otherType == null)
            {
                throw new ArgumentNullException("otherType");
            }

            this.otherType = otherType;
        }

        public Type OtherType
        {
            get { return this.otherType; }
        }

        public bool ValidateFromOther
        {
            get { return this.validateFromOther; }
            set { this.validateFromOther = value; }
        }

        public bool ValidateToOther
        {
            get { return this.validateToOther; }
            set { this.validateToOther = value; }
        }
    }
}
