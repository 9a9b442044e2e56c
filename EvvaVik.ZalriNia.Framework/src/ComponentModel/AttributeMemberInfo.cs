using System;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>
    /// The base of the member descriptions that a marking attribute of type
    /// <typeparamref name="TAttribute"/> selects: it keeps the member, its attribute and an accessor
    /// for its value.
    /// </summary>
    /// <typeparam name="TAttribute">The attribute that marks the member.</typeparam>
    public abstract class AttributeMemberInfo<TAttribute> where TAttribute : Attribute {
        private readonly MemberInfo memberInfo;
        private readonly TAttribute memberAttribute;
        private readonly MemberValueAccessor memberValueAccessor;

        /// <exception cref="TypeDeclarationException">The member is not marked with <typeparamref name="TAttribute"/>.</exception>
        protected AttributeMemberInfo(MemberInfo memberInfo) {
            if (memberInfo == null) {
                throw new ArgumentNullException("memberInfo");
            }

            this.memberAttribute = (TAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(TAttribute));
            if (this.memberAttribute == null) {
                throw new TypeDeclarationException(
                    Utility.Format(Resources.TypeDeclaration_AttributeMemberInfo_AttributeNotFound, typeof(TAttribute).Name, memberInfo.Name),
                    memberInfo.DeclaringType);
            }

            this.memberInfo = memberInfo;
            this.memberValueAccessor = MemberValueAccessor.GetInstance(memberInfo);
        }

        public MemberInfo MemberInfo {
            get { return this.memberInfo; }
        }

        public TAttribute MemberAttribute {
            get { return this.memberAttribute; }
        }

        public MemberValueAccessor MemberValueAccessor {
            get { return this.memberValueAccessor; }
        }
    }
}
