/*
 * Converts between type names and Type objects for the component model. ConvertFrom looks up a
 * non-empty string through TypeFinder.GetType with throwing on, and returns null and Type values
 * unchanged. ConvertTo writes a Type as its assembly-qualified name. Other source and destination
 * types go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>
    /// Converts between a type name and the <see cref="Type"/> that <see cref="TypeFinder"/> finds
    /// for it.
    /// </summary>
    public class TypeNameConverter : TypeConverter {
        public TypeNameConverter() {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            // Any type assignable to Type counts as a source, matching the is Type check in
            // ConvertFrom.
            return sourceType == typeof(string) || typeof(Type).IsAssignableFrom(sourceType) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Null and empty text give null, a <see cref="Type"/> is returned as it is, and an unknown
        /// type name throws.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value == null || value is Type) {
                return value;
            }

            var typeName = value as string;
            if (typeName != null) {
                // Only the empty string gives null; whitespace-only text is not trimmed and goes
                // to TypeFinder as a name.
                return typeName.Length != 0 ? TypeFinder.GetType(typeName, true) : null;
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            if (destinationType == null) {
                throw new ArgumentNullException("destinationType");
            }

            if (destinationType == typeof(string)) {
                // A null value becomes a null string, not an empty one.
                if (value == null) {
                    return null;
                }

                var type = value as Type;
                if (type != null) {
                    return type.AssemblyQualifiedName;
                }
            }

            // A non-Type value bound for string, or any other destination, is left to the base
            // converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
