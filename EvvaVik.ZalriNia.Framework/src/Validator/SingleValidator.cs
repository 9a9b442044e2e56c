using System;
using System.Globalization;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="float">(Single)</see> values.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    public class SingleValidator : TypeValidatorBase<float>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleValidator"/> class.
        /// </summary>
        public SingleValidator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a <c>Single</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>Single</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // Text that is too large for float becomes infinity, or throws, depending on the
            // framework. The invariant culture requires a "." as the decimal separator.
            Single.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
