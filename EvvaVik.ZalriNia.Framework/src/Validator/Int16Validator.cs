using System;
using System.Globalization;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="short">(Int16)</see> values.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    public class Int16Validator : TypeValidatorBase<short>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Int16Validator"/> class.
        /// </summary>
        public Int16Validator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a <c>Int16</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>Int16</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // Parsing with the invariant culture rejects values outside -32768 to 32767 by
            // throwing OverflowException. The base class wraps that exception.
            Int16.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
