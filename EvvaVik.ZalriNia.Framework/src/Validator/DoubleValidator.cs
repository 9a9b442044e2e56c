using System;
using System.Globalization;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="double">(Double)</see> values.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    public class DoubleValidator : TypeValidatorBase<double>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleValidator"/> class.
        /// </summary>
        public DoubleValidator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a <c>Double</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>Double</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // The invariant culture makes "1.5" valid and "1,5" parse as 15, because the comma is
            // read as a group separator.
            Double.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
