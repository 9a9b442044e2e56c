/*
 * Predicate over a MemberInfo paired with an Attribute.
 */
using System;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection {
	public delegate bool MemberAttributeEvaluator(MemberInfo memberInfo, Attribute attribute);
}
