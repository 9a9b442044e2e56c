/*
 * Pairs a Type applicability test with validating a value for a member.
 */
using System;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator {
	public interface IValidator {
		bool CanValidate(Type type);

		void Validate(object value, MemberInfo memberInfo);
	}
}
