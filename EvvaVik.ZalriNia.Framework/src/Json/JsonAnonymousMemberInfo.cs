/*
 * Describes a JSON member that has no known .NET type, so parsed values land in generic
 * containers. Nested arrays become JsonArray instances backed by an ArrayList, and nested objects
 * become string-keyed dictionaries. SetValue stores each value into the enclosing dictionary under
 * this member's name. The explicit interface members only forward to internal methods, which
 * JsonArray and JsonRootMemberInfo also call directly.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Json {
    [DebuggerDisplay(@"\{Name = {name}\}")]
    internal class JsonAnonymousMemberInfo : IJsonMemberAccessor, IJsonStructureCreator {
        /// <summary>
        /// The name is kept as an object and used unchanged as the dictionary key; only the Name
        /// property turns it into a string.
        /// </summary>
        private readonly object name;

        internal JsonAnonymousMemberInfo() : this(null) {}
        internal JsonAnonymousMemberInfo(object name) {
            this.name = name;
        }

        // { IJsonMemberAccessor, IJsonStructureCreator
        TypeCode IJsonStructureCreator.UnderlyingTypeCode {
            get { return TypeCode.Empty; }
        }
        string IJsonMemberAccessor.Name {
            get { return (name == null) ? null : name.ToString(); }
        }
        bool IJsonMemberAccessor.IsRawValue {
            get { return false; }
        }
        JsonArray IJsonStructureCreator.CreateArray(object bean) {
            return CreateArray();
        }
        object IJsonStructureCreator.CreateObject(object bean) {
            return CreateObject();
        }
        void IJsonMemberAccessor.SetValue(object bean, object value, CultureInfo culture) {
            SetValue(bean, value, culture);
        }
        // } IJsonMemberAccessor, IJsonStructureCreator

        internal static JsonArray CreateArray() {
            return new JsonArray(null, new ArrayList());
        }
        internal static object CreateObject() {
            return new OrderedDictionary<string, object>();
        }
        /// <summary>
        /// The bean must be an IDictionary, and the culture is ignored because values are stored
        /// unconverted.
        /// </summary>
        internal void SetValue(object bean, object value, CultureInfo culture) {
            ((IDictionary) bean)[name] = value;
        }
    }
}
