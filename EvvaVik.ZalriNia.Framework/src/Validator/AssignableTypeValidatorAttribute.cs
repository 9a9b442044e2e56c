using System;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An validator attribute class which represents specification for validation using a
    /// <see cref="AssignableTypeValidator"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class AssignableTypeValidatorAttribute : ValidatorAttribute
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type baseType;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        /// <param name="baseType">The type allowed to be assignable.</param>
        public AssignableTypeValidatorAttribute(Type baseType)
        {
            // The value is not checked here. A null base type makes AssignableTypeValidator throw
            // ArgumentNullException when the validator is first created.
            this.baseType = baseType;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the base.
        /// </summary>
        public Type BaseType
        {
            get
            {
                return (this.baseType);
            }
        }

        /// <summary>
        /// Gets the type of the associated validator class.
        /// </summary>
        /// <value>Returns the type of the <see cref="AssignableTypeValidator"/> class.</value>
        public override Type ValidatorType
        {
            get
            {
                // This override is needed because the base field is never set by this constructor.
                return (typeof(AssignableTypeValidator));
            }
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Creates the instance of the validator associated with this instance.
        /// </summary>
        /// <returns>The newly created instance of the validator associated with this instance.</returns>
        protected override IValidator CreateValidator()
        {
            // The constructor is called directly, because the validator has no parameterless
            // constructor for reflection to use.
            return (new AssignableTypeValidator(this.baseType));
        }
        #endregion
        #endregion
    }
}
