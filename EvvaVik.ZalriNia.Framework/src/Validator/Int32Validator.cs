using System;
using System.Globalization;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="int">(Int32)</see> value.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    public class Int32Validator : TypeValidatorBase<int>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Int32Validator"/> class.
        /// </summary>
        public Int32Validator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a <c>Int32</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>Int32</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // The result is discarded; only the exception matters. Leading and trailing spaces and
            // a sign are allowed, and the invariant culture is used.
            Int32.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
