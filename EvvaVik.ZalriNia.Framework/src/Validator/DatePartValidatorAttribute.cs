using System;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Specifies validation using a <see cref="DatePartValidator"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class DatePartValidatorAttribute : ValidatorAttribute
    {
        #region Fields
        /// <summary>
        /// The validator holds no state, so every attribute shares this one instance.
        /// </summary>
        private static readonly DatePartValidator DefaultValidator = new DatePartValidator();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        public DatePartValidatorAttribute()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the associated validator class.
        /// </summary>
        /// <value>Returns the type of the <see cref="DatePartValidator"/> class.</value>
        public override Type ValidatorType
        {
            get
            {
                return (typeof(DatePartValidator));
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
            // The shared instance is returned instead of a new one per attribute.
            return (DatePartValidatorAttribute.DefaultValidator);
        }
        #endregion
        #endregion
    }
}
