using System;
using System.ComponentModel;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Json;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>
    /// Hands out type converters like <see cref="TypeDescriptor"/>, with the framework's own
    /// converters for the types they extend.
    /// </summary>
    public static class TypeExtendedDescriptor {
        /// <summary>
        /// Returns the converter for <paramref name="type"/>.
        /// </summary>
        public static TypeConverter GetConverter(Type type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            return GetExtendedConverter(type) ?? TypeDescriptor.GetConverter(type);
        }

        /// <summary>
        /// Returns the converter named by the <see cref="TypeConverterAttribute"/> of
        /// <paramref name="memberInfo"/>, else the converter for <paramref name="type"/>.
        /// </summary>
        public static TypeConverter GetConverter(MemberInfo memberInfo, Type type) {
            if (memberInfo == null) {
                throw new ArgumentNullException("memberInfo");
            }

            if (type == null) {
                throw new ArgumentNullException("type");
            }

            var attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(TypeConverterAttribute), true);
            if (attribute != null && !string.IsNullOrEmpty(attribute.ConverterTypeName)) {
                Type converterType = TypeFinder.GetType(attribute.ConverterTypeName, true);
                // As TypeDescriptor does, a converter with a constructor taking the type (such as
                // NullableExtendedConverter) is given the member type.
                if (converterType.GetConstructor(new[] { typeof(Type) }) != null) {
                    return InstanceCreator.Invoke<TypeConverter>(converterType, new[] { typeof(Type) }, new object[] { type });
                }

                return InstanceCreator.Invoke<TypeConverter>(converterType);
            }

            return GetConverter(type);
        }

        /// <summary>
        /// Returns the converter for the type of <paramref name="component"/>.
        /// </summary>
        public static TypeConverter GetConverter(object component) {
            if (component == null) {
                throw new ArgumentNullException("component");
            }

            return GetExtendedConverter(component.GetType()) ?? TypeDescriptor.GetConverter(component);
        }

        private static TypeConverter GetExtendedConverter(Type type) {
            if (type == typeof(bool)) {
                return new BooleanExtendedConverter();
            }

            if (type == typeof(JsonRawValue)) {
                return new JsonRawValueConverter();
            }

            if (Nullable.GetUnderlyingType(type) != null) {
                return new NullableExtendedConverter(type);
            }

            return null;
        }
    }
}
