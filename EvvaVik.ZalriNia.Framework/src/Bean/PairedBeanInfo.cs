/*
 * Describes a paired type for PairedBeanInfoBase: the partner type from its PairedBeanAttribute
 * and one PairedMemberInfo per field or property marked with PairedMemberAttribute. Construction
 * throws TypeDeclarationException when the type has no PairedBeanAttribute. Instances come from
 * PairedBeanInfoManager.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using System.Reflection;
    using System.Collections.Generic;

    using EvvaVik.ZalriNia.Framework.Properties;
    using EvvaVik.ZalriNia.Framework.Reflection;

    public sealed class PairedBeanInfo : PairedBeanInfoBase<PairedMemberInfo>
    {
        internal PairedBeanInfo(Type targetType)
            : base(targetType, GetOtherType(targetType), GetMemberInfos(targetType))
        {
            // NOP
        }

        /// <summary>
        /// Returns null when the attribute is absent. This form of the lookup also searches base
        /// classes, so a derived type without its own attribute takes its base's partner.
        /// </summary>
        internal static PairedBeanAttribute GetPairedBeanAttribute(Type type)
        {
            return (PairedBeanAttribute) Attribute.GetCustomAttribute(type, typeof(PairedBeanAttribute));
        }

        private static Type GetOtherType(Type targetType)
        {
            PairedBeanAttribute attribute = GetPairedBeanAttribute(targetType);
            if (attribute == null)
            {
                throw new TypeDeclarationException(Resources.TypeDeclaration_PairedBeanAttributeNotFound, targetType);
            }
            return attribute.OtherType;
        }

        /// <summary>
        /// Wrapped read-only before it reaches the base, so the member list cannot be changed
        /// through it afterwards.
        /// </summary>
        private static IList<PairedMemberInfo> GetMemberInfos(Type targetType)
        {
            List<PairedMemberInfo> list = new List<PairedMemberInfo>();

            foreach (MemberInfo memberInfo in MemberFinder.FindAllByAttribute(targetType, typeof(PairedMemberAttribute), MemberTypes.Field | MemberTypes.Property))
            {
                list.Add(PairedMemberInfo.Create(memberInfo));
            }
            return list.AsReadOnly();
        }
    }
}
