/*
 * Predicate deciding on a single MemberInfo.
 */
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection {
	public delegate bool MemberEvaluator(MemberInfo memberInfo);
}
