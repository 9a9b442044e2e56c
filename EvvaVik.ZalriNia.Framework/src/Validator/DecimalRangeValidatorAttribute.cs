using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An validator attribute class which represents specification for validation using
    /// a <see cref="DecimalRangeValidator"/> class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments", Justification = "OK, Cannot read `maxValue', `maxValueBits', `minValue', `minValueBits'.")]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class DecimalRangeValidatorAttribute : ValidatorAttribute
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Decimal? minValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Decimal? maxValue;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="minValue">The minimal value allowed.</param>
        /// <param name="maxValue">The maximum value allowed.</param>
        public DecimalRangeValidatorAttribute(int minValue, int maxValue)
        {
            // The extreme values of the type mean "no bound". For example, int.MinValue as the
            // minimum disables the lower check.
            this.minValue = (minValue > int.MinValue) ? (Decimal)minValue : (Decimal?)null;
            this.maxValue = (maxValue < int.MaxValue) ? (Decimal)maxValue : (Decimal?)null;
        }

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="minValue">The minimal value allowed.</param>
        /// <param name="maxValue">The maximum value allowed.</param>
        public DecimalRangeValidatorAttribute(long minValue, long maxValue)
        {
            this.minValue = (minValue > long.MinValue) ? (Decimal)minValue : (Decimal?)null;
            this.maxValue = (maxValue < long.MaxValue) ? (Decimal)maxValue : (Decimal?)null;
        }

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="minValue">The minimal value allowed.</param>
        /// <param name="maxValue">The maximum value allowed.</param>
        public DecimalRangeValidatorAttribute(double minValue, double maxValue)
        {
            // new Decimal(double) throws OverflowException for values outside the decimal range,
            // such as 1e30. Only the exact double.MinValue and double.MaxValue are turned into
            // null.
            this.minValue = (minValue > double.MinValue) ? new Decimal(minValue) : (Decimal?)null;
            this.maxValue = (maxValue < double.MaxValue) ? new Decimal(maxValue) : (Decimal?)null;
        }

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="minValue">The minimal value allowed.</param>
        /// <param name="maxValue">The maximum value allowed.</param>
        [CLSCompliant(false)]
        public DecimalRangeValidatorAttribute(ulong minValue, ulong maxValue)
        {
            // Zero, which is ulong.MinValue, is treated as no lower bound. This has no effect,
            // because the validator does not accept any value below zero either way.
            this.minValue = (minValue > ulong.MinValue) ? new Decimal?((Decimal)minValue) : null;
            this.maxValue = (maxValue < ulong.MaxValue) ? new Decimal?((Decimal)maxValue) : null;
        }

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="minValueBits">The minimum value allowed.</param>
        /// <param name="maxValueBits">The maximum value allowed.</param>
        public DecimalRangeValidatorAttribute(int[] minValueBits, int[] maxValueBits)
        {
            // Each array is passed to decimal's bits constructor, so it must hold four ints in the
            // layout Decimal.GetBits returns. Null means no bound.
            this.minValue = (minValueBits != null) ? new Decimal(minValueBits) : (Decimal?)null;
            this.maxValue = (maxValueBits != null) ? new Decimal(maxValueBits) : (Decimal?)null;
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

        /// <summary>
        /// Gets the type of the associated validator class.
        /// </summary>
        /// <value>Returns the type of the <see cref="DecimalRangeValidator"/> class.</value>
        public override Type ValidatorType
        {
            get
            {
                return (typeof(DecimalRangeValidator));
            }
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Creates the instance of the validator associated with this instance.
        /// </summary>
        /// <returns>
        /// The newly created instance of the validator associated with this instance.
        /// </returns>
        protected override IValidator CreateValidator()
        {
            // A new validator is created from the stored bounds. It is cached through the base
            // ValidatorInstance.
            return (new DecimalRangeValidator(this.minValue, this.maxValue));
        }
        #endregion
        #endregion
    }
}
