/*
 * Lets the component-model type-conversion machinery turn a string into a JsonRawValue and back,
 * so such values can be read from and written to text settings.
 */
using System;
using System.ComponentModel;
using EvvaVik.ZalriNia.Framework.Json;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>
    /// <see cref="JsonRawValue" /> <see cref="TypeConverter" />
    /// </summary>
    public class JsonRawValueConverter : TypeConverter {
        public JsonRawValueConverter() { }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return (sourceType == typeof(String)) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return (destinationType == typeof(String)) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// A null value gives null. Only a value whose exact type is String is wrapped, and a
        /// zero-length string yields the shared JsonRawValue.Empty instead of a new instance. Any
        /// other value goes to the base TypeConverter, which throws NotSupportedException for types
        /// it cannot convert.
        /// </summary>
        public override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value) {
            if (value == null) {
                return null;
            }

            if (value.GetType() == typeof(String)) {
                var str = (String)value;
                return (str.Length != 0) ? new JsonRawValue(str) : JsonRawValue.Empty;
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// For a string target, null maps to null and a JsonRawValue maps to its Value. Other
        /// values and other targets fall to the base TypeConverter, which produces strings through
        /// ToString.
        /// </summary>
        public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType) {
            if (destinationType == null) {
                throw new ArgumentNullException("destinationType");
            }

            if (destinationType == typeof(String)) {
                if (value == null) {
                    return null;
                }

                if (value is JsonRawValue) {
                    return ((JsonRawValue)value).Value;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
