/*
 * Converts strings to booleans, accepting integer text as well as the forms the base converter
 * already handles.
 */
namespace EvvaVik.ZalriNia.Framework.ComponentModel {
	using System;
	using System.ComponentModel;
	using System.Globalization;

	public class BooleanExtendedConverter : BooleanConverter {
		#region Constructor

		public BooleanExtendedConverter() {
		}

		#endregion

		#region Methods

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if (sourceType == typeof(string)) {
				return true;
			}

			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			var text = value as string;

			if (text != null) {
				// "0" is false, while "1" and "-1" are true, checked before any parsing.
				if (text == "0") {
					return false;
				}
				else if (text == "1" || text == "-1") {
					return true;
				}
				else {
					// Any other integer text is true unless it is zero, so "2" gives true and "00"
					// gives false.
					if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long intValue)) {
						return intValue != 0;
					}
				}
			}

			// Strings that are not integers, such as "True", and values that are not strings go to
			// BooleanConverter.
			return base.ConvertFrom(context, culture, value);
		}

		#endregion
	}
}
