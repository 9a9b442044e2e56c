/*
 * Binds the parameters of one method to the fields and properties of a bean type that carry
 * MethodParameterAttribute, so the method can be called with arguments read from a bean. The
 * constructor resolves each marked member to a MethodParameterInfo once. Invoke checks the bean's
 * type, asks each of those for its converted value, and places it at the bound parameter's
 * position before calling the method.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using System.Reflection;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using EvvaVik.ZalriNia.Framework.Properties;
    using EvvaVik.ZalriNia.Framework.Reflection;

    public sealed class MethodBeanInfo
    {
        private readonly MethodInfo methodInfo;
        private readonly Type targetType;
        private readonly IList<MethodParameterInfo> memberInfos;

        /// <summary>
        /// Fails with TypeDeclarationException from MethodParameterInfo.Create when a marked member
        /// names no parameter of the method. Wrapping the list read-only keeps callers of
        /// MemberInfos from altering an instance that the cache in MethodBeanInfoManager shares.
        /// </summary>
        internal MethodBeanInfo(MethodInfo methodInfo, Type type)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException("methodInfo");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            this.methodInfo = methodInfo;
            this.targetType = type;

            List<MethodParameterInfo> list = new List<MethodParameterInfo>();
            foreach (MemberInfo memberInfo in MemberFinder.FindAllByAttribute(type, typeof(MethodParameterAttribute), MemberTypes.Field | MemberTypes.Property))
            {
                list.Add(MethodParameterInfo.Create(methodInfo, memberInfo));
            }
            this.memberInfos = list.AsReadOnly();
        }

        public MethodInfo MethodInfo
        {
            get { return this.methodInfo; }
        }

        public Type TargetType
        {
            get { return this.targetType; }
        }

        public IList<MethodParameterInfo> MemberInfos
        {
            get { return this.memberInfos; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public object Invoke(object obj, object targetBean)
        {
            if (targetBean == null)
            {
                throw new ArgumentNullException("targetBean");
            }
            if (this.targetType.IsInstanceOfType(targetBean) == false)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_MethodBeanInfo_InvalidTargetType, this.targetType.FullName), "targetBean");
            }

            // The array has one slot per method parameter; each marked member fills the slot at
            // the position of the parameter it is bound to.
            object[] args = new object[this.methodInfo.GetParameters().Length];
            for (int i = 0; i < this.memberInfos.Count; i++)
            {
                args[this.memberInfos[i].ParameterInfo.Position] = this.memberInfos[i].GetParameterValue(targetBean);
            }

            return this.methodInfo.Invoke(obj, args);
        }
    }
}
