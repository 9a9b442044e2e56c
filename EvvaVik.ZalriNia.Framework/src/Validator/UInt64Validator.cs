using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the <see cref="ulong">(UInt64)</see> value.
    /// </summary>
    /// <overloads>
    /// <para>Constructors</para>
    /// </overloads>
    [CLSCompliant(false)]
    public class UInt64Validator : TypeValidatorBase<ulong>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt64Validator"/> class.
        /// </summary>
        public UInt64Validator()
        {
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string contains a valid textual representation of a 
        /// <c>UInt64</c> value.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not valid as a value of <c>UInt64</c>.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // Negative text throws, as does anything above ulong.MaxValue. The base class wraps
            // the exception.
            UInt64.Parse(value, CultureInfo.InvariantCulture);
        }
        #endregion
        #endregion
    }
}
