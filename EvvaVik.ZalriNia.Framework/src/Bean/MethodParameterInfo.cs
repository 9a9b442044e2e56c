/*
 * Connects one marked bean member to one method parameter on top of MemberInfoConnector, which
 * reads the member and converts its value toward the parameter's type. Create checks the member
 * kind, fetches its MethodParameterAttribute, works out the parameter name and finds the matching
 * ParameterInfo. The private constructor then hands the attribute's types, the parameter type and
 * the GetOtherBeanType resolver to the base. MethodBeanInfo calls GetParameterValue once per
 * member while building an argument array.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using System.Reflection;
    using EvvaVik.ZalriNia.Framework.Properties;

    public sealed class MethodParameterInfo : MemberInfoConnector
    {
        private readonly MethodInfo methodInfo;
        private readonly ParameterInfo parameterInfo;

        private MethodParameterInfo(MethodInfo methodInfo, MemberInfo memberInfo, MethodParameterAttribute parameterAttribute, ParameterInfo parameterInfo)
            : base(
                memberInfo, parameterAttribute.TargetType,
                parameterAttribute.TargetCollectionType,
                parameterInfo.ParameterType, parameterAttribute.OtherType,
                parameterAttribute.OtherCollectionType,
                new Resolver<Type, Type>(GetOtherBeanType))
        {
            this.methodInfo = methodInfo;
            this.parameterInfo = parameterInfo;
        }

        public MethodInfo MethodInfo
        {
            get { return this.methodInfo; }
        }

        public ParameterInfo ParameterInfo
        {
            get { return this.parameterInfo; }
        }

        /// <summary>
        /// Reads the member from the bean through TargetAccessor and runs the value through
        /// ConvertToOther before returning it as an argument.
        /// </summary>
        public object GetParameterValue(object sourceTarget)
        {
            if (sourceTarget == null)
            {
                throw new ArgumentNullException("sourceTarget");
            }
            object value = this.TargetAccessor.GetValue(sourceTarget);
            return this.ConvertToOther(value);
        }

        internal static MethodParameterInfo Create(MethodInfo methodInfo, MemberInfo memberInfo)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException("methodInfo");
            }
            if (memberInfo == null)
            {
                throw new ArgumentNullException("memberInfo");
            }
            // Masking with both kinds gives zero for anything else, so a method or an event, for
            // example, is rejected here.
            if ((memberInfo.MemberType & (MemberTypes.Field | MemberTypes.Property)) == 0)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_MemberValueAccessor_InvalidMemberInfoType, memberInfo.Name), "memberInfo");
            }

            MethodParameterAttribute attribute = (MethodParameterAttribute) Attribute.GetCustomAttribute(memberInfo, typeof(MethodParameterAttribute));
            if (attribute == null)
            {
                throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MethodParameterInfo_MethodParameterAttributeNotFound, memberInfo.Name), memberInfo.DeclaringType);
            }

            // Example: a member customerId marked [MethodParameter("id")] binds to the parameter
            // id, while one marked [MethodParameter] binds to a parameter named customerId.
            string parameterName = (!String.IsNullOrEmpty(attribute.OtherMemberName) ? attribute.OtherMemberName : memberInfo.Name);
            ParameterInfo parameterInfo = GetParameterInfo(methodInfo, parameterName);

            if (parameterInfo == null)
            {
                throw new TypeDeclarationException(Utility.Format(Resources.TypeDeclaration_MethodParameterInfo_CannotFindParameter, parameterName), memberInfo.DeclaringType);
            }

            return new MethodParameterInfo(methodInfo, memberInfo, attribute, parameterInfo);
        }

        /// <summary>
        /// Case-sensitive ordinal match on the name, where the first hit wins; null means no such
        /// parameter, which Create turns into a TypeDeclarationException.
        /// </summary>
        private static ParameterInfo GetParameterInfo(MethodInfo methodInfo, string parameterName)
        {
            foreach (ParameterInfo parameterInfo in methodInfo.GetParameters())
            {
                if (parameterInfo.Name == parameterName)
                {
                    return parameterInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a type to the partner named by its PairedBeanAttribute, or to null when the type
        /// carries none.
        /// </summary>
        private static Type GetOtherBeanType(Type type)
        {
            PairedBeanAttribute attribute = PairedBeanInfo.GetPairedBeanAttribute(type);
            if (attribute != null)
            {
                return attribute.OtherType;
            }
            return null;
        }
    }
}
