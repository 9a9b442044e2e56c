using System;
using System.Globalization;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="long">(Int64)</see> values.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    public class Int64Validator : TypeValidatorBase<long>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Int64Validator"/> class.
        /// </summary>
        public Int64Validator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a <c>Int64</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>Int64</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // This parses as Int64. Values beyond the long range throw OverflowException, which
            // the base class wraps.
            Int64.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
