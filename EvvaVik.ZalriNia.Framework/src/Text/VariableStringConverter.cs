/*
 * Converts a string into a VariableString that holds the text still unexpanded, and turns a
 * VariableString back into that same text. Any other source or destination type is handed to the
 * base TypeConverter.
 */
namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Converts between a text and a <see cref="VariableString"/>, so that configuration properties
    /// and XML bean members can hold one.
    /// </summary>
    internal sealed class VariableStringConverter : TypeConverter {
        public VariableStringConverter() {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Only string input is wrapped here. Variables stay unresolved until VariableString.Expand
        /// is called, so a conversion does not depend on resolvers. Null or non-string input falls
        /// through to the base conversion.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            var text = value as string;
            if (text != null) {
                return new VariableString(text);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            // A string destination whose value is not a VariableString, such as null, also goes to
            // the base conversion.
            if (destinationType == typeof(string)) {
                var variableString = value as VariableString;
                if (variableString != null) {
                    return variableString.Value;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
