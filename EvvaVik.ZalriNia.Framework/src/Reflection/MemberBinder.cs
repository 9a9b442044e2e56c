using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Properties;
namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Provides the utility methods for member binding.
    /// </summary>
    public static class MemberBinder
    {
        /// <summary>
        /// Gets the value of the member's expression from the specific instance.
        /// </summary>
        /// <param name="target">The object to get the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <returns>The object gets the member's value.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to bind the member's binding expression.</exception>
        public static object GetValue(object target, string expression)
        {
            // A null target yields null rather than throwing, and only public members are bound.
            return GetValue(target, expression, null, MemberAccessLevel.PublicOnly);
        }

        /// <summary>
        /// Gets the value of the member's expression from the specific instance.
        /// </summary>
        /// <param name="target">The object to get the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <param name="baseType">Base of <paramref name="target"/> type，if <c>null</c> use <c>target.GetType()</c> insteard.</param>
        /// <param name="memberAccessLevel">The <see cref="MemberAccessLevel"/>.</param>
        /// <returns>The object gets the member's value.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to the target member.</exception>
        public static object GetValue(object target, string expression, Type baseType, MemberAccessLevel memberAccessLevel)
        {
            // The expression is checked before the target, so a null expression throws even when
            // the target is null.
            if (expression == null)
                throw new ArgumentNullException("expression");

            if (target == null)
                return null;

            // When no base type is given the lookup starts from the runtime type, so members
            // declared only on a derived class are found.
            if (baseType == null)
                baseType = target.GetType();

            return GetValueImpl(target, expression, baseType, memberAccessLevel);
        }

        /// <summary>
        /// Gets the static value of the member's expression from the specific instance.
        /// </summary>
        /// <param name="type">The type to get the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <returns>The object gets the member's value.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to the target member.</exception>
        public static object GetStaticValue(Type type, string expression)
        {
            return GetStaticValue(type, expression, MemberAccessLevel.PublicOnly);
        }

        /// <summary>
        /// Gets the static value of the member's expression from the specific instance.
        /// </summary>
        /// <param name="type">The type to get the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <param name="memberAccessLevel">The <see cref="MemberAccessLevel"/>.</param>
        /// <returns>The object gets the member's value.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to the target member.</exception>
        public static object GetStaticValue(Type type, string expression, MemberAccessLevel memberAccessLevel)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (expression == null)
                throw new ArgumentNullException("expression");

            // A null instance is passed, so only static members can be read at the first step;
            // later steps bind against the value returned.
            return GetValueImpl(null, expression, type, memberAccessLevel);
        }

        /// <summary>
        /// Sets the value to the member's expression in the specific instance.
        /// </summary>
        /// <param name="target">The object to set the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <param name="value">The new property value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to bind the member's binding expression.</exception>
        public static void SetValue(object target, string expression, object value)
        {
            SetValue(target, expression, null, MemberAccessLevel.PublicOnly, value);
        }

        /// <summary>
        /// Sets the value to the member's expression in the specific instance.
        /// </summary>
        /// <param name="target">The object to set the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <param name="baseType">Base of <paramref name="target"/> type，if <c>null</c> use <c>target.GetType()</c> insteard.</param>
        /// <param name="memberAccessLevel">The <see cref="MemberAccessLevel"/>.</param>
        /// <param name="value">The new property value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to bind the member's binding expression.</exception>
        public static void SetValue(object target, string expression, Type baseType, MemberAccessLevel memberAccessLevel, object value)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // A null target makes the call a silent no-op instead of an error.
            if (target == null)
                return;

            if (baseType == null)
                baseType = target.GetType();

            SetValueImpl(target, expression, baseType, memberAccessLevel, value);
        }

        /// <summary>
        /// Sets the static value to the member's expression in the specific instance.
        /// </summary>
        /// <param name="type">The type to set the value.</param>
        /// <param name="expression">The expression to find the target property.</param>
        /// <param name="value">The new property value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">It was not found to the target member.</exception>
        public static void SetStaticValue(Type type, string expression, object value)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (expression == null)
                throw new ArgumentNullException("expression");

            // Static setting always uses public-only binding; there is no overload taking an
            // access level.
            SetValueImpl(null, expression, type, MemberAccessLevel.PublicOnly, value);
        }

        #region ==================== Private ====================

        private static object GetValueImpl(object target, string expression, Type baseType, MemberAccessLevel memberAccessLevel)
        {
            object targetObject;
            MemberValueAccessor targetAccessor;
            object[] targetIndex;
            // False means the path stopped early on a null intermediate value or the expression
            // was blank, and null is returned in both cases.
            if (!ResolveTarget(target, expression, baseType, memberAccessLevel, out targetObject, out targetAccessor, out targetIndex))
                return null;

            return GetValue(targetObject, targetAccessor, targetIndex);
        }

        private static void SetValueImpl(object target, string expression, Type baseType, MemberAccessLevel memberAccessLevel, object value)
        {
            object targetObject;
            MemberValueAccessor targetAccessor;
            object[] targetIndex;
            if (!ResolveTarget(target, expression, baseType, memberAccessLevel, out targetObject, out targetAccessor, out targetIndex))
                return;

            // An indexed final step writes one element of the collection that the member holds:
            // an array slot, else the collection's Item indexer. The value is converted to the
            // element type and the member itself keeps its collection.
            object collection = null;
            PropertyInfo indexerProperty = null;
            Type valueType = targetAccessor.Type;
            if (targetIndex != null)
            {
                collection = targetAccessor.GetValue(targetObject);
                if (collection == null)
                    return;

                if (collection is Array)
                {
                    valueType = collection.GetType().GetElementType();
                }
                else
                {
                    indexerProperty = collection.GetType().GetProperty("Item", CollectionPropertyBindingFlags, null, null, new Type[] { targetIndex[0].GetType() }, null);
                    if (indexerProperty == null)
                        throw new ArgumentException(Utility.Format(Resources.Argument_PropertyBinder_PropertyNotFound, "Item", collection.GetType().FullName), "expression");

                    valueType = indexerProperty.PropertyType;
                }
            }

            // A value that is already an instance of the target type is assigned as is; null skips
            // conversion and is assigned directly.
            bool ready = value != null && valueType.IsInstanceOfType(value);
            if (ready == false && value != null)
            {
                System.ComponentModel.TypeConverter converter = TypeExtendedDescriptor.GetConverter(valueType);
                // Conversion goes through the type converter for the target type, so a string such
                // as "42" can be assigned to an int member when its converter accepts strings.
                if (converter == null || !converter.CanConvertFrom(value.GetType()))
                    throw new ArgumentException(Utility.Format(Resources.Argument_PropertyBinder_CannotConvertValue, value, valueType), "value");

                value = converter.ConvertFrom(value);
            }

            if (indexerProperty != null)
                indexerProperty.SetValue(collection, value, targetIndex);
            else if (collection != null)
                ((Array)collection).SetValue(value, (int)targetIndex[0]);
            else
                targetAccessor.SetValue(targetObject, value);
        }

        private static bool ResolveTarget(object baseObject, string expression, Type baseType, MemberAccessLevel memberAccessLevel, out object targetObject, out MemberValueAccessor targetAccessor, out object[] targetIndex)
        {
            // Leading and trailing whitespace is ignored, and an expression that is empty after
            // trimming resolves to nothing without throwing.
            expression = expression.Trim();
            if (expression.Length == 0)
            {
                targetObject = null;
                targetAccessor = null;
                targetIndex = null;
                return false;
            }

            // The first step honours the requested access level; later steps recompute the flags.
            BindingFlags flags = (memberAccessLevel == MemberAccessLevel.PublicOnly ? PublicMemberBindingFlags : AllMemberBindingFlags);
            Type targetType = baseType;
            targetObject = baseObject;
            targetAccessor = null;
            targetIndex = null;
            int startIndex = 0;
            while (true)
            {
                // Each match must begin exactly where the previous one ended, so any unparsable
                // text between segments raises an invalid-expression error instead of being
                // skipped.
                Match match = ExpressionRegex.Match(expression, startIndex);
                if (!match.Success || match.Index != startIndex)
                    throw new ArgumentException(Utility.Format(Resources.Argument_PropertyBinder_InvalidExpression, expression), "expression");

                #region 查找属性或字段

                // Properties are tried before fields, and only parameterless properties match
                // (Type.EmptyTypes), so a class indexer is never picked up as a named member.
                MemberInfo targetMember = (MemberInfo)targetType.GetProperty(match.Groups["name"].Value, flags, null, null, Type.EmptyTypes, null) ?? targetType.GetField(match.Groups["name"].Value, flags);
                if (targetMember == null)
                    throw new ArgumentException(Utility.Format(Resources.Argument_PropertyBinder_PropertyNotFound, match.Groups["name"].Value, targetType.FullName), "expression");

                #endregion

                targetAccessor = MemberValueAccessor.GetInstance(targetMember);
                // A bracketed or parenthesised index is parsed here, for example "Items[2]" gives
                // the object array {2}.
                targetIndex = CorrectIndex(match.Groups["index"].Value);

                #region 查找下一个级联属性

                // The tail group is empty only at the end of the input, so the last segment's
                // accessor and index are left for the caller to read or write.
                if (match.Groups["tail"].Length == 0)
                    break;

                targetObject = GetValue(targetObject, targetAccessor, targetIndex);
                // A null intermediate value ends resolution quietly, so "A.B" on an object whose A
                // is null reads as null and writes nothing.
                if (targetObject == null)
                    return false;

                // Each later step binds against the runtime type of the intermediate value, not
                // its declared type.
                targetType = targetObject.GetType();
                startIndex = match.Index + match.Length;
                // After the first step, any level except PublicAndNonPublic falls back to
                // public-only binding.
                flags = (memberAccessLevel != MemberAccessLevel.PublicAndNonPublic ? PublicMemberBindingFlags : AllMemberBindingFlags);

                #endregion
            }

            return true;
        }

        /// <summary>
        /// The index text is one of three forms: digits, a double-quoted string with doubled quotes
        /// as escape, or a single-quoted string with doubled apostrophes as escape.
        /// </summary>
        private static object[] CorrectIndex(string index)
        {
            if (index.Length == 0)
                return null;

            // The surrounding quotes are stripped and each doubled quote becomes one, so "a""b"
            // becomes the key a"b.
            if (index[0] == '"')
                return new object[] { index.Substring(1, index.Length - 2).Replace("\"\"", "\"") };

            if (index[0] == '\'')
                return new object[] { index.Substring(1, index.Length - 2).Replace("''", "'") };

            // The regex allows only digits here, so the invariant culture only affects how the
            // number is read; a value too large for int throws OverflowException.
            return new object[] { int.Parse(index, System.Globalization.CultureInfo.InvariantCulture) };

        }

        private static object GetValue(object target, MemberValueAccessor memberAccessor, object[] index)
        {
            if (index == null)
                return memberAccessor.GetValue(target);

            object value = memberAccessor.GetValue(target);
            // A null collection reads as null, like any other null step of the path.
            if (value == null)
                return null;
            // Integer indexes go to arrays and lists first; a value that is none of these falls
            // through to its Item indexer.
            if (index[0] is int)
            {
                Array array = value as Array;
                if (array != null)
                    return array.GetValue((int)index[0]);

                IList<int> intList = value as IList<int>;
                if (intList != null)
                    return intList[(int)index[0]];

                IList list = value as IList;
                if (list != null)
                    return list[(int)index[0]];
            }

            // A string key, or an int on a non-list, is looked up through an Item indexer whose
            // single parameter type matches the index exactly.
            PropertyInfo indexerProperty = value.GetType().GetProperty("Item", CollectionPropertyBindingFlags, null, null, new Type[] { index[0].GetType() }, null);
            if (indexerProperty == null)
                throw new ArgumentException(Utility.Format(Resources.Argument_PropertyBinder_PropertyNotFound, "Item", value.GetType().FullName));

            return indexerProperty.GetValue(value, index);
        }
        #endregion
        /// <summary>
        /// One segment is a name, an optional [index] or (index) of digits or a quoted string, and
        /// then either a dot or the end of input; whitespace is allowed around each part.
        /// </summary>
        private static readonly Regex ExpressionRegex = new Regex(@"\s*(?<name>[^.\s[(]+)\s*(?:\[\s*(?<index>[0-9]+|""(?:""""|[^""])*""|'(?:''|[^'])*')\s*\]|\(\s*(?<index>[0-9]+|""(?:""""|[^""])*""|'(?:''|[^'])*')\s*\))?(?<tail>\s*\.|$)", RegexOptions.Compiled);
        /// <summary>
        /// IgnoreCase makes member names in expressions case-insensitive, and Static lets both
        /// static and instance members bind at every step.
        /// </summary>
        private static readonly BindingFlags PublicMemberBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase;
        private static readonly BindingFlags AllMemberBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase;
        /// <summary>
        /// Indexer lookup has no IgnoreCase and no NonPublic, so only the public Item property is
        /// used.
        /// </summary>
        private static readonly BindingFlags CollectionPropertyBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
    }
}
