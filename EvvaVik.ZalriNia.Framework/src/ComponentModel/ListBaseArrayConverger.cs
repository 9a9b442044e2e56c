using System;
using System.Collections;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>Represents a type converter that converts list base converter to array.</summary>
    public class ListBaseArrayConverger : TypeConverter {
        private readonly Type arrayType;
        private readonly Type elementType;

        /// <summary>
        /// The array type is built once from the element type, so CanConvertTo only matches an
        /// exact T[] for this element type.
        /// </summary>
        public ListBaseArrayConverger(Type elementType) {
            this.elementType = elementType;
            this.arrayType = elementType.MakeArrayType();
        }

        /// <summary>Returns whether this converter can convert an object to the given destination type using the context.</summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return destinationType == arrayType || base.CanConvertTo(context, destinationType);
        }

        /// <summary>Converts the given value object to the specified type, using the specified context and culture information.</summary>	
        public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType) {
            if (destinationType == null) {
                throw new System.ArgumentNullException("destinationType");
            }

            if (destinationType == arrayType) {
                if (value == null) {
                    return null;
                }

                // A value that is not an IList falls through to the base converter. CopyTo throws
                // if a list item cannot be stored in an element-typed array.
                var list = value as IList;
                if (list != null) {
                    var count = list.Count;
                    // The array is sized from Count taken just before the copy, so the list must
                    // not change between these two lines.
                    var array = Array.CreateInstance(elementType, count);

                    list.CopyTo(array, 0);

                    return array;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
