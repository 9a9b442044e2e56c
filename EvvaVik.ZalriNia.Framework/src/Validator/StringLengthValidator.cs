using System.Text;
using System.Reflection;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// Validator to validate the length of a string.
    /// </summary>
    [DebuggerDisplay(@"\{Min = {minLength} Max = {maxLength}\}")]
    public class StringLengthValidator : StringValidatorBase
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Encoding encoding;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int minLength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int maxLength;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringLengthValidator"/> class.
        /// </summary>
        /// <param name="minLength">Minimum length allowed.</param>
        /// <param name="maxLength">Maximum length allowed.</param>
        public StringLengthValidator(int minLength, int maxLength)
            : this(null, minLength, maxLength)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringLengthValidator"/> class.
        /// </summary>
        /// <param name="encoding">Encoding used for length calculation.</param>
        /// <param name="minLength">Minimum length allowed.</param>
        /// <param name="maxLength">Maximum length allowed.</param>
        public StringLengthValidator(Encoding encoding, int minLength, int maxLength)
            : this(encoding, minLength, maxLength, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringLengthValidator"/> class.
        /// </summary>
        /// <param name="encoding">Encoding used for length calculation.</param>
        /// <param name="minLength">Minimum length allowed.</param>
        /// <param name="maxLength">Maximum length allowed.</param>
        /// <param name="validateEmptyText">
        /// A value that specifies whether empty string should be validated (True) or not (False).
        /// </param>
        public StringLengthValidator(Encoding encoding, int minLength, int maxLength, bool validateEmptyText)
            : base(validateEmptyText)
        {
            this.encoding = encoding;
            // A negative limit is clamped to 0, which means no limit on that side.
            this.minLength = (minLength >= 0) ? minLength : 0;
            this.maxLength = (maxLength >= 0) ? maxLength : 0;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the encoding.
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                return (this.encoding);
            }
        }

        /// <summary>
        /// Gets the minimum length.
        /// </summary>
        public int MinLength
        {
            get
            {
                return (this.minLength);
            }
        }

        /// <summary>
        /// Gets the maximum length.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return (this.maxLength);
            }
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// Checks whether the given string's length is within the specified range.
        /// </summary>
        /// <param name="value">The string to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">
        /// 	<para><paramref name="value"/> was not a valid string.</para>
        /// </exception>
        protected override void ValidateString(string value, MemberInfo memberInfo)
        {
            // With both limits at 0, every string passes and the length is never measured.
            if (this.minLength <= 0 && this.maxLength <= 0)
            {
                return;
            }

            // With an encoding set, the length is counted in bytes. For example, "é" counts as 2
            // in UTF-8 but 1 in chars.
            int valueLength = (this.encoding != null)
                ? this.encoding.GetByteCount(value)
                : value.Length;

            // Both limits are inclusive. For example, with a maximum of 255, 255 passes and 256
            // fails.
            if (this.minLength > 0 && this.minLength > valueLength)
            {
                throw new ValidationException(
                    Utility.Format(Resources.Validation_StringLengthValidator_MinLength, this.minLength),
                    memberInfo);
            }
            if (this.maxLength > 0 && this.maxLength < valueLength)
            {
                throw new ValidationException(
                    Utility.Format(Resources.Validation_StringLengthValidator_MaxLength, this.maxLength),
                    memberInfo);
            }
        }
        #endregion
        #endregion
    }
}
