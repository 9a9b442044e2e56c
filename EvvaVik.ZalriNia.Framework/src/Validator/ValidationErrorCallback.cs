/*
 * Receives the validator, value, exception and a MemberInfo array, validationStack.
 */
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator {
	public delegate void ValidationErrorCallback(IValidator validator, object value, ValidationException ex, MemberInfo[] validationStack);
}
