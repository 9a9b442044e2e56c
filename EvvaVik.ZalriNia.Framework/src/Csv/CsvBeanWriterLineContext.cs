/*
 * Per-row state for writing a bean as CSV. It holds the source object, format provider and column
 * formatter, and it reads columns that map into a dictionary member. For the first such column of
 * a label, it reads the member once, builds a getter bound to that dictionary and caches it. Later
 * columns with the same label reuse the getter, each looking up its own
 * ReadTargetOptionColumnLabel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Csv {
    /// <summary>Bean writer line context.</summary>
    internal class CsvBeanWriterLineContext {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Object bean;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IFormatProvider formatProvider;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CsvColumnFormatter columnFormatter;
        /// <summary>
        /// Maps each label to a getter bound to the dictionary read from this bean. A null entry
        /// marks a null member.
        /// </summary>
        private IDictionary<string, GetDictionaryValueDelegate> optionalMemberDictionary;

        internal CsvBeanWriterLineContext(Object bean, IFormatProvider formatProvider, CsvColumnFormatter columnFormatter) {
            this.bean = bean;
            this.formatProvider = formatProvider;
            this.columnFormatter = columnFormatter;
        }

        internal Object Bean {
            get {
                return this.bean;
            }
        }

        internal IFormatProvider FormatProvider {
            get {
                return this.formatProvider;
            }
        }

        internal CsvColumnFormatter ColumnFormatter {
            get {
                return this.columnFormatter;
            }
        }

        /// <summary>
        /// A null member is cached as a null getter, so every column of that label yields null
        /// without the member being read again.
        /// </summary>
        internal Object GetOptionalMemberValue(CsvColumnInfo csvColumnInfo) {
            var label = csvColumnInfo.Label;
            GetDictionaryValueDelegate getValue;

            if (this.optionalMemberDictionary != null) {
                if (this.optionalMemberDictionary.TryGetValue(label, out getValue)) {
                    return (getValue != null) ? getValue(csvColumnInfo.ReadTargetOptionColumnLabel) : null;
                }
            }

            else {
                this.optionalMemberDictionary = new Dictionary<string, GetDictionaryValueDelegate>();
            }

            var dictionary = csvColumnInfo.GetMemberValue(this.bean);

            // A non-null member whose type gives no dictionary getter throws, naming the bean
            // type, the label and the member value.
            if (!GetGetDictionaryValueDelegate(dictionary, out getValue)) {
                throw new ArgumentException(Utility.Format(Resources.Argument_CsvBeanWriterLineContext_MemberValueIsNotDictionary, this.bean.GetType().Name, label, dictionary));
            }

            this.optionalMemberDictionary.Add(label, getValue);

            // Example: label Extra holding a dictionary with key x mapped to 1 gives 1 for the
            // column whose option label is x.
            return (getValue != null) ? getValue(csvColumnInfo.ReadTargetOptionColumnLabel) : null;
        }

        /// <summary>
        /// Returns true with a null getter for a null dictionary, which callers treat as every
        /// value missing. Returns false only when ReflectionUtility gives no getter for the type.
        /// </summary>
        private static bool GetGetDictionaryValueDelegate(Object dictionary, out GetDictionaryValueDelegate getValue) {
            if (dictionary == null) {
                getValue = null;
                return true;
            }

            var getFromDictionary = ReflectionUtility.CreateGetFromDictionaryDelegate(dictionary.GetType());
            if (getFromDictionary == null) {
                getValue = null;
                return false;
            }

            getValue = delegate(Object key) { return getFromDictionary(dictionary, key); };
            return true;
        }

        private delegate Object GetDictionaryValueDelegate(Object key);
    }
}
