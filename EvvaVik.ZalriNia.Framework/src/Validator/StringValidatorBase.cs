using System;
using System.Reflection;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An abstract class providing base implementation for a validator which needs strict string value
    /// (Trade type of class).
    /// </summary>
    /// <remarks>
    /// If implementing this class, don't forget to <b>Seal</b> it. :-)
    /// </remarks>
    public abstract class StringValidatorBase : ValidatorBase
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool validateEmptyText;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringValidatorBase"/> class.
        /// </summary>
        protected StringValidatorBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringValidatorBase"/> class.
        /// </summary>
        /// <param name="validateEmptyText">
        /// A value that specifies whether empty string should be validated (True) or not (False).
        /// </param>
        protected StringValidatorBase(bool validateEmptyText)
        {
            this.validateEmptyText = validateEmptyText;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value that specifies whether empty string should be validated (True) or not (False).
        /// </summary>
        public bool ValidateEmptyText
        {
            get
            {
                return (this.validateEmptyText);
            }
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
        /// In this implementation, it verifies <paramref name="type"/> is not null and not array type.
        /// </para>
        /// </remarks>
        public override bool CanValidate(Type type)
        {
            // Array types are rejected because ToString on an array gives its type name, not its
            // contents.
            return type != null && !type.IsArray;
        }

        /// <summary>
        /// Checks whether the given string is valid.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid string with the validator.</para>
        /// </exception>
        public override void Validate(object value, MemberInfo memberInfo)
        {
            if (value == null)
            {
                return;
            }

            // Any non-null value is checked through its ToString text.
            string valueAsString = value.ToString();
            // By default, empty text skips the checks, so a minimum length does not reject "".
            // Pass true to apply the length rules to empty text as well.
            if (!this.validateEmptyText && valueAsString.Length == 0)
            {
                return;
            }

            try
            {
                this.ValidateString(valueAsString, memberInfo);
            }
            catch (ValidationException)
            {
                // The check's own ValidationException is kept. Other exceptions become a generic
                // invalid-string failure.
                throw;
            }
            catch (Exception ex)
            {
                throw new ValidationException(
                    Resources.Validation_StringValidatorBase_InvalidString,
                    memberInfo,
                    ex);
            }
        }
        #endregion
        #endregion

        #region Abstract Methods
        #region Protected
        /// <summary>
        /// Tries to validate the given string is valid as a string with the validator.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>string</c>.</para>
        /// </exception>
        protected abstract void ValidateString(string value, MemberInfo memberInfo);
        #endregion
        #endregion
    }
}
