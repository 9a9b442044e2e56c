using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.Compilation;
using EvvaVik.ZalriNia.Framework.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    /// <summary>
    /// Converts a <see cref="string"/> object to a <see cref="Type"/> object within the current web configuration context.
    /// </summary>
    public class WebTypeNameConverter : TypeNameConverter {

        /// <summary>
        /// Initializes a new instance of the <see cref="WebTypeNameConverter"/> class.
        /// </summary>
        public WebTypeNameConverter() {
        }

        /// <summary>
        /// Converts the given object to a <see cref="Type"/> object.
        /// </summary>
        /// <param name="context">The context in which the conversion occurs.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value object to convert from.</param>
        /// <returns>
        /// <c>null</c>, if the value cannot be converted into a <see cref="Type"/> object (e.g. an empty <see cref="string"/>); otherwise, the newly created <see cref="Type"/> object. If the value is a <see cref="Type"/> object itself, it will be returned directly.
        /// </returns>
        /// <seealso cref="TypeConverter.ConvertFrom(ITypeDescriptorContext, CultureInfo, object)"/>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            // A null value converts to null without reaching the base converter.
            if (value == null) {
                return null;
            }

            // Only a value that is exactly a string is looked up through the build manager, which
            // also finds types compiled by the web application. No match, or any other value,
            // falls through to the base converter.
            if (value.GetType() == typeof(string)) {
                // throwOnError is false, so an unknown name gives null instead of an exception.
                Type type = BuildManager.GetType((string)value, false);
                if (type != null) {
                    return type;
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
