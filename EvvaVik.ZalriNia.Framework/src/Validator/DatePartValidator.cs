using System;
using System.Reflection;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator checking the value doesn't contain hours, minutes, seconds, etc.
    /// (Trade type of class)
    /// </summary>
    public class DatePartValidator : ValidatorBase
    {
        #region Methods
        #region Public
        /// <summary>
        /// Checks whether the date has hours, minutes, seconds, etc.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">The member info in which the source object contains.</param>
        /// <exception cref="ValidationException">
        /// 	<para>The date has hours, minutes, seconds, etc.</para>
        /// </exception>
        public override void Validate(object value, MemberInfo memberInfo)
        {
            // Null values and any value that is not a DateTime pass. Strings are never parsed as
            // dates.
            if (!(value is DateTime))
            {
                return;
            }

            DateTime valueAsDateTime = (DateTime)value;
            // The tick counts match only at midnight. For example, 10:30 on some day has Date
            // 00:00, so the counts differ and the check fails.
            if (valueAsDateTime.Date.Ticks == valueAsDateTime.Ticks)
            {
                return;
            }

            throw new ValidationException(
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.Validation_DatePartValidator_HasTime, valueAsDateTime),
                memberInfo);
        }
        #endregion
        #endregion
    }
}
