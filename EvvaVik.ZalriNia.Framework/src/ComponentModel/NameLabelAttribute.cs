/*
 * Attribute that carries one string label and compares by that label's value. NameLabel reads
 * through the protected NameLabelValue, so a subclass can change the stored label or override the
 * getter. Equality, hashing and the default test all go through NameLabel, so such an override
 * changes all three. Default holds an empty label.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>Name label attribute.</summary>
    [AttributeUsage(AttributeTargets.All)]
    [DebuggerDisplay("{NameLabel}")]
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = "OK, Inheritable.")]
    public class NameLabelAttribute : Attribute {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String nameLabel;

        public NameLabelAttribute()
            : this(String.Empty) {
        }

        public NameLabelAttribute(String nameLabel) {
            this.nameLabel = nameLabel;
        }

        public virtual String NameLabel {
            get {
                return this.NameLabelValue;
            }
        }

        protected String NameLabelValue {
            get {
                return this.nameLabel;
            }
            set {
                this.nameLabel = value;
            }
        }

        /// <summary>
        /// Equal when obj is this same instance, or any NameLabelAttribute (subclasses included)
        /// whose NameLabel matches by ordinal string comparison.
        /// </summary>
        public override bool Equals(Object obj) {
            if (obj == this) {
                return true;
            }

            var nameLabelAttribute = obj as NameLabelAttribute;

            return (nameLabelAttribute != null)
                && (nameLabelAttribute.NameLabel == this.NameLabel);
        }

        public override Int32 GetHashCode() {
            return this.NameLabel.GetHashCode();
        }

        /// <summary>
        /// True for any instance whose label equals Default's empty label, whatever its own type.
        /// </summary>
        public override Boolean IsDefaultAttribute() {
            return this.Equals(Default);
        }

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly NameLabelAttribute Default = new NameLabelAttribute();
    }
}
