using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="ushort">(UInt16)</see> value.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    [CLSCompliant(false)]
    public class UInt16Validator : TypeValidatorBase<ushort>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt16Validator"/> class.
        /// </summary>
        public UInt16Validator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a 
        /// <c>UInt16</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>UInt16</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // Text values must lie between 0 and 65535 inclusive. Anything else throws, and the
            // base class wraps the exception.
            UInt16.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
