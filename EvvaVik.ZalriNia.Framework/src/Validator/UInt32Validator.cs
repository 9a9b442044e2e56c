using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="uint">(UInt32)</see> value.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    [CLSCompliant(false)]
    public class UInt32Validator : TypeValidatorBase<uint>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt32Validator"/> class.
        /// </summary>
        public UInt32Validator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a 
        /// <c>UInt32</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>UInt32</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // Negative text such as "-1" throws OverflowException, so a value of this type must
            // not be negative.
            UInt32.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
