using System;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An attribute class which represents specification for validation using a validator or an expression.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = "OK, Inheritable.")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ValidatorAttribute : Attribute
    {
        #region Fields
        /// <summary>
        /// This field is left null when the protected constructor is used. Such subclasses must
        /// override ValidatorType or CreateValidator.
        /// </summary>
        private readonly Type validatorType;
        private IValidator validatorInstance;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="validatorType">Type of the validator.</param>
        public ValidatorAttribute(Type validatorType)
        {
            this.validatorType = validatorType;
        }

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        protected ValidatorAttribute()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the associated validator class.
        /// </summary>
        public virtual Type ValidatorType
        {
            get
            {
                return (this.validatorType);
            }
        }

        /// <summary>
        /// Gets the instance of the validator.
        /// </summary>
        public virtual IValidator ValidatorInstance
        {
            get
            {
                // The validator is created lazily on first access and cached for later calls. Two
                // threads that arrive together may each create an instance, and the last one
                // written is kept.
                return (this.validatorInstance ?? (this.validatorInstance = this.CreateValidator()));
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
        /// <remarks>
        /// In the base implementation, it simply create instance of the type provided in
        /// <see cref="ValidatorAttribute.ValidatorType"/> property.
        /// </remarks>
        protected virtual IValidator CreateValidator()
        {
            // This creates the validator from ValidatorType, so the type must implement IValidator
            // and be creatable by InstanceCreator.
            return (Reflection.InstanceCreator.Invoke<IValidator>(this.ValidatorType));
        }

        /// <summary>
        /// Discards the instance of the validator once created.
        /// </summary>
        protected virtual void ReleaseValidator()
        {
            // After this call, the next ValidatorInstance access creates a new validator.
            this.validatorInstance = null;
        }
        #endregion
        #endregion
    }
}
