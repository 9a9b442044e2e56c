using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An abstract class providing base implementation for a validator which needs strict value
    /// (Trade type of class).
    /// </summary>
    /// <typeparam name="T">
    /// The type of value should be provided as a value; the value is not allowed unless it is unbox-able to this
    /// type.
    /// </typeparam>
    /// <remarks>
    /// If implementing this class, don't forget to <b>Seal</b> it. :-)
    /// </remarks>
    public abstract class TypeValidatorBase<T> : ValidatorBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeValidatorBase{T}"/> class.
        /// </summary>
        protected TypeValidatorBase()
        {
        }
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Checks whether the value can be converted to the specified type.
        /// </summary>
        /// <param name="value">
        /// The value should be converted to C&#35; primitive type <typeparamref name="T"/>.
        /// If type of the argument is other than <typeparamref name="T"/>, the conversion is attempted.
        /// Unless conversion could be inferred implicitly, throws <see cref="ValidationException"/>.
        /// </param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not instance of type <typeparamref name="T"/>.</para>
        /// 	<para>-or-</para>
        /// 	<para><paramref name="value"/> was unable to convert to type <typeparamref name="T"/>.</para>
        /// </exception>
        public override void Validate(object value, MemberInfo memberInfo)
        {
            // Null passes, so a required value must be checked by a separate validator.
            if (value == null)
            {
                return;
            }
            // A value that is already of type T, or a boxed T, passes without any parsing.
            if (value is T)
            {
                return;
            }

            // Other values are checked through their invariant-culture text. For example, the long
            // 70000 becomes "70000", which Int16 parsing rejects as overflow.
            string valueAsString = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (valueAsString.Length == 0)
            {
                return;
            }

            try
            {
                this.ValidateString(valueAsString, memberInfo);
            }
            catch (ValidationException)
            {
                // A ValidationException from a subclass is passed on unchanged. Any other parse
                // error is wrapped with T's full name.
                throw;
            }
            catch (Exception ex)
            {
                throw new ValidationException(
                    Utility.Format(
                        Resources.Validation_TypeValidatorBase_InvalidValueFormat,
                        typeof(T).FullName),
                    memberInfo,
                    ex);
            }
        }
        #endregion
        #endregion

        #region Abstract Methods
        #region Protected
        /// <summary>
        /// Tries to validate the specified string is convertible to the value.
        /// </summary>
        /// <param name="value">The string should be converted to C&#35; primitive type T.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not instance of any constructors about <see cref="Type"/>.</para>
        /// </exception>
        protected abstract void ValidateString(string value, MemberInfo memberInfo);
        #endregion
        #endregion
    }
}
