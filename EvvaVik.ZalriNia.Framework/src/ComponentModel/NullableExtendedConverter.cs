using System;
using System.ComponentModel;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>
    /// A <see cref="NullableConverter"/> that reads blank text as null and converts other values
    /// with the converter that <see cref="TypeExtendedDescriptor"/> gives for the underlying type.
    /// </summary>
    public class NullableExtendedConverter : NullableConverter {
        private readonly TypeConverter underlyingConverter;

        public NullableExtendedConverter(Type type)
            : base(type) {
            this.underlyingConverter = TypeExtendedDescriptor.GetConverter(this.UnderlyingType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return this.underlyingConverter.CanConvertFrom(context, sourceType) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value == null || value.GetType() == this.UnderlyingType) {
                return value;
            }

            var text = value as string;
            if (text != null && text.Trim().Length == 0) {
                return null;
            }

            return this.underlyingConverter.ConvertFrom(context, culture, value);
        }
    }
}
