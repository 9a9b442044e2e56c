using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate nested <see cref="IValidatable"/> instance.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    /// <remarks>
    /// <para>
    /// Unless you are not writing any custom validator, you must not use this validator in your code.
    /// This is intended to use internal.
    /// </para>
    /// <para>
    /// Inner validators implemented implicitly for the property implements <c>IValidatable.Validate()</c>
    /// just by calling the <c>Validate()</c> method. So if you want to perform any custom validation and
    /// validation for inner <c>IValidatable</c> also occurred, you can do the task via this class.
    /// </para>
    /// <para>
    /// <code lang="cs"><![CDATA[
    /// [Serializable]
    /// [XmlRoot]
    /// public sealed class YourBusinessClass : CustomValidatableBusinessObjectBase
    /// {
    /// // ...
    /// 
    /// 	[AssignableTypeValidator(typeof(Mobile))]
    /// 	[RequiredValidator]
    /// 	private DevicePerson person;
    /// 
    /// // ...
    /// }
    /// ]]></code>
    /// The example shows you how to use this validator implicitly. The property <c>DevicePerson person</c> is
    /// an instance of <seealso cref="IValidatable"/> object, and that object has a property of the same type of
    /// this object. In this example, that property named <c>contacts</c> defines as follows:
    /// <code lang="cs"><![CDATA[
    /// [Serializable]
    /// [XmlRoot]
    /// public sealed class DevicePerson
    /// {
    /// // ...
    /// 
    /// 	[AssignableTypeValidator(typeof(Contact))]
    /// 	[RequiredValidator]
    /// 	private Contact[] contacts;
    /// 
    /// // ...
    /// }
    /// ]]></code>
    /// Some other validators are also defined in order to perform such instance property-type-dependent
    /// validation. Here is a definition for <c>Contact</c>.
    /// <code lang="cs"><![CDATA[
    /// [Serializable]
    /// [XmlRoot]
    /// public sealed class Contact
    /// {
    /// // ...
    /// 
    /// 	[RequiredValidator]
    /// 	[StringLengthValidator(0, 255)]
    /// 	private String firstName;
    /// 
    /// 	[RequiredValidator]
    /// 	[StringLengthValidator(0, 255)]
    /// 	private String lastName;
    /// 
    /// // ...
    /// }
    /// ]]></code>
    /// The property <c>firstName</c>, <c>lastName</c> will be validated about attributed-validators.
    /// <c>person.contacts</c> and any other inner <c>IValidatable</c> object are also perform
    /// such validation.
    /// </para>
    /// </remarks>
    internal class ValidatableValidator : IValidator
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidatableValidator"/> class.
        /// </summary>
        internal ValidatableValidator()
        {
        }
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Determines whether the validator can validate the specified type.
        /// </summary>
        /// <param name="type">The type to be validated.</param>
        /// <returns>
        /// <c>true</c> if the validator can validate the specified type; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// <para>
        /// In this implementation, it verifies <paramref name="type"/> is not null.
        /// </para>
        /// </remarks>
        public bool CanValidate(Type type)
        {
            // Only types that implement IValidatable are accepted.
            return type != null && typeof(IValidatable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Checks whether the specified value is valid as instance of this type.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// <para><paramref name="value"/> was not valid instance of the type.</para>
        /// </exception>
        public void Validate(object value, MemberInfo memberInfo)
        {
            // Null passes, so a required check must be attached separately.
            if (value == null)
            {
                return;
            }

            var validatable = value as IValidatable;
            if (validatable == null)
            {
                // This exception carries no member, unlike the others.
                throw new ValidationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Validation_ValidatableValidator_IValidatableNotImplemented,
                        value.GetType().FullName));
            }

            // Validation recurses into the nested object. Any ValidationException it throws passes
            // straight to the caller.
            validatable.Validate();
        }
        #endregion
        #endregion

        #region Initializers
        /// <summary>
        /// The validator holds no state, so one shared instance is enough.
        /// </summary>
        internal static readonly ValidatableValidator Default = new ValidatableValidator();
        #endregion
    }
}
