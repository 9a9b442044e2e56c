using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// An validator attribute class which represents common member of string validator attributes.
    /// </summary>
    /// <remarks>
    /// <seealso cref="StringValidatorBase"/>
    /// </remarks>
    public abstract class StringValidatorBaseAttribute : ValidatorAttribute
    {
        #region Fields
        /// <summary>
        /// Derived attributes must pass this value into their validator's constructor. The base
        /// class does not use it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool validateEmptyText;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the attribute class.
        /// </summary>
        protected StringValidatorBaseAttribute()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value that specifies whether empty string should be validated (True) or not (False).
        /// </summary>
        public bool ValidateEmptyText
        {
            get
            {
                return (this.validateEmptyText);
            }
            set
            {
                this.validateEmptyText = value;
            }
        }
        #endregion
    }
}
