using System;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An validator attribute class which represents specification for validation using 
    /// a <see cref="RequiredValidator"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class RequiredValidatorAttribute : ValidatorAttribute
    {
        #region Fields
        /// <summary>
        /// This validator is shared by all attributes, so RequiredValidator must not keep state for
        /// each use.
        /// </summary>
        private static readonly RequiredValidator DefaultValidator = new RequiredValidator();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        public RequiredValidatorAttribute()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the associated validator class.
        /// </summary>
        /// <value>Returns the type of the <see cref="RequiredValidator"/> class.</value>
        public override Type ValidatorType
        {
            get
            {
                return (typeof(RequiredValidator));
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
            return (RequiredValidatorAttribute.DefaultValidator);
        }
        #endregion
        #endregion
    }
}
