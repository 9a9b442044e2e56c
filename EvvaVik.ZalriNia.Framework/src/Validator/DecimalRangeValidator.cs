using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator allowing an value is within the specified range.
    /// (Trade type of class)
    /// </summary>
    [DebuggerDisplay(@"\{Min = {minValue} Max = {maxValue}\}")]
    public class DecimalRangeValidator : ValidatorBase
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Decimal? minValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Decimal? maxValue;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DecimalRangeValidator"/> class.
        /// </summary>
        /// <param name="minValue">The minimal value allowed, or null to ignore it.</param>
        /// <param name="maxValue">The maximum value allowed, or null to ignore it.</param>
        public DecimalRangeValidator(Decimal? minValue, Decimal? maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public Decimal? MinValue
        {
            get
            {
                return (this.minValue);
            }
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public Decimal? MaxValue
        {
            get
            {
                return (this.maxValue);
            }
        }
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Checks the value to be within the specified range.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">The member info in which the source object contains.</param>
        /// <exception cref="ValidationException">
        /// 	<para>The value was not convertible to decimal.</para>
        /// 	<para>-or-</para>
        /// 	<para>The value was not within the specified range.</para>
        /// </exception>
        public override void Validate(object value, MemberInfo memberInfo)
        {
            if (value == null)
            {
                return;
            }

            Decimal valueAsDecimal;
            if (value is Decimal)
            {
                valueAsDecimal = (Decimal)value;
            }
            else
            {
                string valueAsString = Convert.ToString(value, CultureInfo.InvariantCulture);
                // An empty string form is treated as no value and passes.
                if (valueAsString.Length == 0)
                {
                    return;
                }

                try
                {
                    // Values that are not decimal are range-checked through their
                    // invariant-culture text. For example, the int 5 becomes "5", which becomes
                    // 5m. A string in a culture format such as "1,5" gives 15 under the invariant
                    // culture, because the comma is taken as a group separator. Overflow throws
                    // OverflowException, which is not caught and is not wrapped.
                    valueAsDecimal = Decimal.Parse(valueAsString, CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    throw new ValidationException(
                        Utility.Format(Resources.Validation_TypeValidatorBase_InvalidValueFormat, valueAsString),
                        memberInfo,
                        ex);
                }
            }

            // Both bounds are inclusive. For example, with a minimum of 1, the value 1 passes and
            // 0.9 fails. A null bound means that side is not checked.
            if (this.minValue != null && this.minValue.Value > valueAsDecimal)
            {
                throw new ValidationException(
                    Utility.Format(Resources.Validation_DecimalRangeValidator_MinValue, this.minValue.Value),
                    memberInfo);
            }

            if (this.maxValue != null && this.maxValue.Value < valueAsDecimal)
            {
                throw new ValidationException(
                    Utility.Format(Resources.Validation_DecimalRangeValidator_MaxValue, this.maxValue.Value),
                    memberInfo);
            }
        }
        #endregion
        #endregion
    }
}
