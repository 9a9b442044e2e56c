/*
 * Per-row state for reading CSV into a bean. It holds the target object and trim flags, and it
 * routes columns that map into a dictionary member. The first such column for a label creates the
 * dictionary with InstanceCreator, assigns it to the bean's member and caches a setter. Later
 * columns with the same label reuse that setter, so one dictionary collects them all, each entry
 * keyed by the column's ReadTargetOptionColumnLabel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Csv {
    /// <summary>Bean reader line context.</summary>
    internal class CsvBeanReaderLineContext {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Object bean;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Boolean trimStart;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Boolean trimEnd;
        /// <summary>
        /// Maps each label to a setter bound to the dictionary made for this bean. The map is
        /// created on first use.
        /// </summary>
        private IDictionary<string, SetDictionaryValueDelegate> optionalMemberDictionary;

        internal CsvBeanReaderLineContext(Object bean, Boolean trimStart, Boolean trimEnd) {
            this.bean = bean;
            this.trimStart = trimStart;
            this.trimEnd = trimEnd;
        }

        internal Object Bean {
            get {
                return this.bean;
            }
        }

        internal Boolean TrimStart {
            get {
                return this.trimStart;
            }
        }

        internal Boolean TrimEnd {
            get {
                return this.trimEnd;
            }
        }

        /// <summary>
        /// True when either side is to be trimmed.
        /// </summary>
        internal Boolean Trim {
            get {
                return this.trimStart || this.trimEnd;
            }
        }

        /// <summary>
        /// Example: two columns labelled Extra with option labels x and y produce one dictionary on
        /// the bean's Extra member, holding x and y.
        /// </summary>
        internal void SetOptionalMemberValue(CsvColumnInfo csvColumnInfo, Object value) {
            var label = csvColumnInfo.Label;
            SetDictionaryValueDelegate setValue;

            if (this.optionalMemberDictionary != null) {
                if (this.optionalMemberDictionary.TryGetValue(label, out setValue)) {
                    setValue(csvColumnInfo.ReadTargetOptionColumnLabel, value);
                    return;
                }
            }

            else {
                this.optionalMemberDictionary = new Dictionary<string, SetDictionaryValueDelegate>();
            }

            var dictionary = InstanceCreator.Invoke<Object>(csvColumnInfo.InstanceType);
            csvColumnInfo.SetMemberValue(this.bean, dictionary);

            // If the type yields no dictionary setter, this throws after the new instance has
            // already been assigned to the bean.
            if (!GetSetDictionaryValueDelegate(dictionary, out setValue)) {
                throw new ArgumentException(Utility.Format(Resources.Argument_CsvBeanReaderLineContext_MemberTypeIsNotDictionary, this.bean.GetType().Name, label, csvColumnInfo.InstanceType.Name));
            }

            this.optionalMemberDictionary.Add(label, setValue);
            setValue(csvColumnInfo.ReadTargetOptionColumnLabel, value);
        }

        /// <summary>
        /// The delegate closes over this dictionary instance, so the cached setter writes only to
        /// this bean's dictionary. Returns false when ReflectionUtility can make no setter for the
        /// type.
        /// </summary>
        private static bool GetSetDictionaryValueDelegate(Object dictionary, out SetDictionaryValueDelegate setValue) {
            var setToDictionary = ReflectionUtility.CreateSetToDictionaryDelegate(dictionary.GetType());
            if (setToDictionary == null) {
                setValue = null;
                return false;
            }

            setValue = delegate(Object key, Object value) { setToDictionary(dictionary, key, value); };
            return true;
        }

        private delegate void SetDictionaryValueDelegate(Object key, Object value);
    }
}
