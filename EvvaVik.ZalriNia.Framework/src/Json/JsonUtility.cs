using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Json {
    /// <summary>
    /// Helpers of the JSON reader and writer: literal conversion, member value kinds and the
    /// collections that arrays are read into.
    /// </summary>
    internal static class JsonUtility {
        private const BindingFlags InstanceInvokeBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Ticks of 1970-01-01T00:00:00Z, the start of POSIX time.
        /// </summary>
        internal static readonly long EpochTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

        #region literals

        /// <summary>
        /// Converts the constants null, true and false.
        /// </summary>
        internal static bool TryConvertFromConstantLiteral(string value, out object result) {
            switch (value) {
            case "null":
                result = null;
                return true;
            case "true":
                result = true;
                return true;
            case "false":
                result = false;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Converts a quoted string literal, resolving its escapes. An unclosed literal or an
        /// unknown escape is not a string literal.
        /// </summary>
        internal static bool TryConvertFromStringLiteral(string value, CultureInfo culture, out object result) {
            result = null;
            if (value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
                return false;
            var builder = new StringBuilder(value.Length - 2);
            var end = value.Length - 1;
            for (var i = 1; i < end; i++) {
                var ch = value[i];
                if (ch != '\\') {
                    builder.Append(ch);
                    continue;
                }
                // A backslash right before the closing quote escapes it, so the literal is not
                // closed.
                if (++i >= end)
                    return false;
                switch (value[i]) {
                case '"': builder.Append('"'); break;
                case '\\': builder.Append('\\'); break;
                case '/': builder.Append('/'); break;
                case 'b': builder.Append('\b'); break;
                case 'f': builder.Append('\f'); break;
                case 'n': builder.Append('\n'); break;
                case 'r': builder.Append('\r'); break;
                case 't': builder.Append('\t'); break;
                case 'u':
                    int code;
                    if (i + 4 >= end || !int.TryParse(value.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        return false;
                    builder.Append((char)code);
                    i += 4;
                    break;
                default:
                    return false;
                }
            }
            result = builder.ToString();
            return true;
        }

        /// <summary>
        /// Converts a number literal to the numeric type of <paramref name="typeCode"/>; for a
        /// string member the literal text itself is kept. Otherwise an integer becomes Int32,
        /// Int64 or Decimal, the first that holds it, and a fraction or exponent the type chosen by
        /// <paramref name="floatValueType"/> (Double for Auto).
        /// </summary>
        internal static bool TryConvertFromNumberLiteral(string value, CultureInfo culture, TypeCode typeCode, JsonFloatValueType floatValueType, out object result) {
            const NumberStyles Styles = NumberStyles.Float;
            switch (typeCode) {
            case TypeCode.SByte: { sbyte v; if (sbyte.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Byte: { byte v; if (byte.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Int16: { short v; if (short.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.UInt16: { ushort v; if (ushort.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Int32: { int v; if (int.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.UInt32: { uint v; if (uint.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Int64: { long v; if (long.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.UInt64: { ulong v; if (ulong.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Single: { float v; if (float.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Double: { double v; if (double.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.Decimal: { decimal v; if (decimal.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case TypeCode.String: { double v; if (double.TryParse(value, Styles, culture, out v)) { result = value; return true; } break; }
            }
            // A literal that does not fit the member type is still read as a number, so the
            // member reports the mismatch when the value is set.
            if (value.IndexOfAny(new[] { '.', 'e', 'E' }) < 0) {
                int i; long l; decimal d;
                if (int.TryParse(value, Styles, culture, out i)) { result = i; return true; }
                if (long.TryParse(value, Styles, culture, out l)) { result = l; return true; }
                if (decimal.TryParse(value, Styles, culture, out d)) { result = d; return true; }
            }
            switch (floatValueType) {
            case JsonFloatValueType.Single: { float v; if (float.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            case JsonFloatValueType.Decimal: { decimal v; if (decimal.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            default: { double v; if (double.TryParse(value, Styles, culture, out v)) { result = v; return true; } break; }
            }
            result = null;
            return false;
        }

        #endregion

        #region member types

        /// <summary>
        /// Resolves what an Auto member holds: a raw value type is Raw, a dictionary stays Auto
        /// (an object), any other enumerable except a string is Array. For an Array the element
        /// type comes from <paramref name="elementType"/>, else from the array or the
        /// IEnumerable&lt;T&gt; of the type, else it stays null.
        /// </summary>
        internal static JsonValueType ResolveRealValueType(Type instanceType, Type elementType, JsonValueType valueType, out Type arrayMemberType) {
            arrayMemberType = null;
            if (valueType == JsonValueType.Auto) {
                var type = Nullable.GetUnderlyingType(instanceType) ?? instanceType;
                if (typeof(IJsonRawValue).IsAssignableFrom(type))
                    return JsonValueType.Raw;
                if (type == typeof(string) || typeof(IDictionary).IsAssignableFrom(type) || TypeFinder.FindInterface(type, typeof(IDictionary<,>)).Length > 0 || !typeof(IEnumerable).IsAssignableFrom(type))
                    return JsonValueType.Auto;
                valueType = JsonValueType.Array;
            }
            if (valueType == JsonValueType.Array) {
                if (elementType != null)
                    arrayMemberType = elementType;
                else if (instanceType.IsArray)
                    arrayMemberType = instanceType.GetElementType();
                else {
                    var enumerables = TypeFinder.FindInterface(instanceType, typeof(IEnumerable<>));
                    if (enumerables.Length > 0)
                        arrayMemberType = enumerables[0].GetGenericArguments()[0];
                }
            }
            return valueType;
        }

        /// <summary>
        /// Chooses the collection that a JSON array is read into: a List&lt;T&gt; converted to the
        /// array at the end for an array type, a List&lt;T&gt; (or an ArrayList without an element
        /// type) for an interface or abstract type, else the member type itself.
        /// </summary>
        internal static void PrepareArrayCollectionType(Type instanceType, Type arrayMemberType, out Type arrayCollectionType, out TypeConverter arrayCollectionConverger) {
            arrayCollectionConverger = null;
            if (instanceType.IsArray) {
                var elementType = instanceType.GetElementType();
                arrayCollectionType = typeof(List<>).MakeGenericType(elementType);
                arrayCollectionConverger = new ListBaseArrayConverger(elementType);
                return;
            }
            if (instanceType.IsInterface || instanceType.IsAbstract) {
                arrayCollectionType = arrayMemberType != null ? typeof(List<>).MakeGenericType(arrayMemberType) : typeof(ArrayList);
                return;
            }
            arrayCollectionType = instanceType;
        }

        #endregion

        #region arrays

        internal static JsonArray CreateArray(string name, Type instanceType, Type arrayCollectionType, TypeConverter arrayCollectionConverger, Type arrayMemberType, TypeConverter arrayMemberTypeConverter) {
            var collection = InstanceCreator.Invoke<object>(arrayCollectionType, InstanceInvokeBindingFlags, null, null);
            return new JsonArray(name, collection, arrayCollectionConverger, instanceType, arrayMemberType, arrayMemberTypeConverter);
        }

        internal static JsonArray CreateArray(string name, Type instanceType, Type arrayMemberType, TypeConverter arrayMemberTypeConverter) {
            Type arrayCollectionType;
            TypeConverter arrayCollectionConverger;
            PrepareArrayCollectionType(instanceType, arrayMemberType, out arrayCollectionType, out arrayCollectionConverger);
            return CreateArray(name, instanceType, arrayCollectionType, arrayCollectionConverger, arrayMemberType, arrayMemberTypeConverter);
        }

        /// <summary>
        /// Creates the array for an element of an outer array, of type <paramref name="instanceType"/>;
        /// a type that is not a collection cannot take a JSON array.
        /// </summary>
        internal static JsonArray CreateArray(string name, Type instanceType) {
            Type arrayMemberType;
            if (ResolveRealValueType(instanceType, null, JsonValueType.Auto, out arrayMemberType) != JsonValueType.Array)
                throw new FormatException(Utility.Format(Resources.Format_JsonRootMemberInfo_RootMemberIsNotArray, instanceType.FullName));
            return CreateArray(name, instanceType, arrayMemberType, arrayMemberType != null ? TypeExtendedDescriptor.GetConverter(arrayMemberType) : null);
        }

        #endregion
    }
}
