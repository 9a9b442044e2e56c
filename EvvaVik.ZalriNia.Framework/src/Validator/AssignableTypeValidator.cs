using System;
using System.Diagnostics;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator indicating whether a type can be assigned to type of the value.
    /// </summary>
    public class AssignableTypeValidator : ValidatorBase
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type baseType;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AssignableTypeValidator"/> class.
        /// </summary>
        /// <param name="baseType">The type allowed to be assignable.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="baseType"/> was <c>null</c>.</para>
        /// </exception>
        public AssignableTypeValidator(Type baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            this.baseType = baseType;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type associated with this instance.
        /// </summary>
        public Type BaseType
        {
            get
            {
                return (this.baseType);
            }
        }
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Checks whether the target's type can be assignable.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// <para><paramref name="value"/> was not instance of any constructors about <see cref="Type"/>.</para>
        /// -or-
        /// <para>Type was not assignable.</para>
        /// </exception>
        public override void Validate(object value, MemberInfo memberInfo)
        {
            // Null passes, so a missing value has to be caught by a required validator instead.
            if (value == null)
            {
                return;
            }

            Type valueToType = value as Type;
            if (valueToType != null)
            {
                // When the base type is Type itself, any Type object is accepted without comparing
                // further.
                if (this.baseType == typeof(Type))
                {
                    return;
                }

                this.ValidateType(valueToType, memberInfo);
                return;
            }

            string typeName = value as string;
            if (typeName != null)
            {
                // When strings are expected, a string value passes as it is and is never resolved
                // as a type name.
                if (this.baseType == typeof(string))
                {
                    return;
                }
                // An empty name is treated as not set and passes.
                if (typeName.Length == 0)
                {
                    return;
                }

                try
                {
                    // In a web application, BuildManager also searches the assemblies compiled by
                    // ASP.NET. Passing true makes a name that does not resolve throw, and the
                    // catch below turns that error into a ValidationException.
                    valueToType = (RuntimeEnvironment.Type == RuntimeEnvironmentType.Web)
                        ? System.Web.Compilation.BuildManager.GetType(typeName, true)
                        : Type.GetType(typeName, true);
                }
                catch (Exception ex)
                {
                    throw new ValidationException(
                        Utility.Format(
                            Resources.Validation_AssignableTypeValidator_InvalidTypeValue,
                            typeName),
                        memberInfo,
                        ex);
                }

                this.ValidateType(valueToType, memberInfo);
                return;
            }

            // Else, uses value.GetType() for a type name another than System.Type or String or
            // an instance which is inherit `Type' out of those and will be extended.
            this.ValidateType(value.GetType(), memberInfo);
        }

        /// <summary>
        /// IsAssignableFrom checks whether a value of the given type can be stored in the base
        /// type. For example, a string value passes when the base type is object, but an object
        /// value fails when the base type is string.
        /// </summary>
        private void ValidateType(Type type, MemberInfo memberInfo)
        {
            if (!this.baseType.IsAssignableFrom(type))
            {
                throw new ValidationException(
                    Utility.Format(
                        Resources.Validation_AssignableTypeValidator_CannotAssignType,
                        type.FullName,
                        this.baseType.FullName),
                    memberInfo);
            }
        }
        #endregion
        #endregion
    }
}
