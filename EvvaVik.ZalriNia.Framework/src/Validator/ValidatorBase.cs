using System;
using System.Reflection;
using System.Collections.Generic;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// A base class that implements <see cref="IValidator.Validate(Object)"/> method in order to simplify
    /// a <see cref="IValidator"/> implementation.
    /// </summary>
    /// <remarks>
    /// Although the <see cref="IValidator.Validate(Object)"/> is duplicated to the abstract method with
    /// reflection arguments, please notice that it is duplicated <b>ONLY</b> for convenience. Some validators
    /// are unable to use reflection arguments in the method, so the duplication is done here.
    /// </remarks>
    public abstract class ValidatorBase : IValidator
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidatorBase"/> class.
        /// </summary>
        protected ValidatorBase()
        {
        }

        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Determines whether the validator can validate the specified type.
        /// </summary>
        /// <param name="type">The type to be validated.</param>
        /// <returns><c>true</c> if the validator can validate the specified type; otherwise, <c>false</c>.</returns>
        /// <remarks>
        /// <para>
        /// In this implementation, it verifies <paramref name="type"/> is not null.
        /// </para>
        /// </remarks>
        public virtual bool CanValidate(Type type)
        {
            // A null type is the only type this base rejects. Subclasses narrow the check further.
            return type != null;
        }

        /// <summary>
        /// Checks whether the specified value is valid as instance of this type.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <exception cref="ValidationException">Validation failed.</exception>
        /// <remarks>
        /// <para>
        /// In this implementation, it simply invokes <see cref="Validate(Object, MemberInfo)"/> passing <c>null</c>
        /// as the second argument.
        /// </para>
        /// </remarks>
        public virtual void Validate(object value)
        {
            // Without a member, a resulting ValidationException carries a null member.
            this.Validate(value, null);
        }

        /// <summary>
        /// Checks whether the specified instance of this class and any inner object are valid.
        /// </summary>
        /// <param name="value">The instance to be validated.</param>
        /// <param name="callback">The callback to be invoked in the case validation failed.</param>
        /// <remarks>
        /// <para>
        /// In this implementation, it simply invokes <see cref="ValidatorBase.ValidateAll(Object, Stack&lt;MemberInfo&gt;, ValidationErrorCallback)"/>
        /// passing a new stack which stores <see cref="MemberInfo"/> as the second argument.
        /// </para>
        /// </remarks>
        public void ValidateAll(object value, ValidationErrorCallback callback)
        {
            // A fresh stack is created here, so each top-level call starts with no member context.
            this.ValidateAll(value, new Stack<MemberInfo>(), callback);
        }
        #endregion

        #region Protected
        /// <summary>
        /// Invokes the <see cref="IValidator.Validate(Object, MemberInfo)"/> method.
        /// </summary>
        /// <param name="validator">The instance of the validator providing validation.</param>
        /// <param name="value">The value to be validated.</param>
        /// <param name="validationStack">A stack which stores the <see cref="MemberInfo"/> object
        /// associated with <paramref name="value"/>.</param>
        /// <param name="callback">The callback invoked in the case of the validation failed. <c>null</c>
        /// if invoking validation failure is not necessary. This argument can be <c>null</c>.</param>
        /// <exception cref="InvalidOperationException">otherwise</exception>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="validator"/> was <c>null</c>.</para>
        /// </exception>
        protected static void CallValidate(IValidator validator, object value, Stack<MemberInfo> validationStack, ValidationErrorCallback callback)
        {
            // Both arguments are checked before the try block. An ArgumentNullException thrown
            // here therefore escapes and is not passed to the callback.
            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }
            if (validationStack == null)
            {
                throw new ArgumentNullException("validationStack");
            }

            try
            {
                // The innermost member is passed; the stack made by the public ValidateAll starts
                // empty, and then no member is passed.
                validator.Validate(value, validationStack.Count > 0 ? validationStack.Peek() : null);
            }
            catch (ValidationException ex)
            {
                // Only ValidationException is caught. With a null callback, failures are dropped
                // without any notice, and validation carries on.
                if (callback != null)
                {
                    // ToArray copies the stack with the innermost member first. The callback gets
                    // a snapshot, and that snapshot stays fixed when the stack changes later.
                    callback(validator, value, ex, validationStack.ToArray());
                }
            }
        }

        /// <summary>
        /// Invokes the <see cref="ValidatorBase.ValidateAll(Object, Stack&lt;MemberInfo&gt;, ValidationErrorCallback)}"/>
        /// method.
        /// </summary>
        /// <param name="validator">The instance of the validator providing validation.</param>
        /// <param name="value">The value to be validated.</param>
        /// <param name="validationStack">A stack which stores the <see cref="MemberInfo"/> object
        /// associated with <paramref name="value"/>.</param>
        /// <param name="callback">The callback invoked in the case of the validation failed.
        /// This argument can be <c>null</c>.</param>
        protected static void CallValidateAll(ValidatorBase validator, object value, Stack<MemberInfo> validationStack, ValidationErrorCallback callback)
        {
            // A null validator throws NullReferenceException here, not ArgumentNullException.
            validator.ValidateAll(value, validationStack, callback);
        }

        /// <summary>
        /// Checks whether the specified vlaue is a valid instance of this class and any inner object.
        /// </summary>
        /// <param name="value">The instance to be validated.</param>
        /// <param name="validationStack">A stack which stores the <see cref="MemberInfo"/> object
        /// associated with <paramref name="value"/>.</param>
        /// <param name="callback">The callback to be invoked in the case validation failed.
        /// This argument can be <c>null</c>.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="validationStack"/> was <c>null</c>.</para>
        /// </exception>
        protected virtual void ValidateAll(object value, Stack<MemberInfo> validationStack, ValidationErrorCallback callback)
        {
            // The base version validates only the value itself. Overrides can walk inner members,
            // pushing and popping on validationStack around each one.
            ValidatorBase.CallValidate(this, value, validationStack, callback);
        }
        #endregion
        #endregion

        #region Abstract Methods
        #region Public
        /// <summary>
        /// Checks whether the specified value is valid.
        /// </summary>
        /// <param name="value">The value to be validated.</param>
        /// <param name="memberInfo">Information about a source value.</param>
        /// <exception cref="ValidationException">Validation failed.</exception>
        public abstract void Validate(object value, MemberInfo memberInfo);
        #endregion
        #endregion
    }
}
