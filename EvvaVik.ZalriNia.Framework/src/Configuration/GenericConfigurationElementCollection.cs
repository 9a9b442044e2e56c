/*
 * Strongly typed layer over ConfigurationElementCollection. Elements of type TValue are stored and
 * found by a TKey that each subclass reads from the element in GetRawElementKey, and the base
 * collection uses the same key through GetElementKey. Add, remove and index members pass straight
 * to the Base methods, and the generic collection and enumerator views cast the base results to
 * TValue. Elements created during deserialization come from CreateNewRawElement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Collection;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    // Generic Element Collection, Non-Exposed.
    [DebuggerDisplay("Count = {Count}")]
    public abstract class GenericConfigurationElementCollection<TKey, TValue> : ConfigurationElementCollection, ICollection<TValue>, IEnumerable<TValue>, IEnumerable
        where TValue : GenericConfigurationElement<TKey>, new() {
        protected GenericConfigurationElementCollection() { }

        protected GenericConfigurationElementCollection(IComparer comparer)
            : base(comparer) { }

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        bool ICollection<TValue>.IsReadOnly {
            get {
                return this.IsReadOnly();
            }
        }

        /// <summary>
        /// Returns null when no element has the key, as BaseGet does.
        /// </summary>
        public virtual TValue this[TKey key] {
            get {
                if (ReferenceEquals(key, null)) {
                    throw new ArgumentNullException("key");
                }

                return (TValue)this.BaseGet(key);
            }
            // The element must carry the key; an existing entry under it is replaced.
            set {
                if (ReferenceEquals(key, null)) {
                    throw new ArgumentNullException("key");
                }

                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                // Example: setting this["a"] to an element whose key is "b" throws instead of
                // storing the element under another name.
                if (!key.Equals(this.GetRawElementKey(value))) {
                    throw new ArgumentException(Framework.Properties.Resources.Argument_NotMatchKeyAndElementKey);
                }

                // Removing first turns the assignment into a replacement even when the collection
                // would throw on duplicates.
                if (this.BaseGet(key) != null) {
                    this.BaseRemove(key);
                }

                this.BaseAdd(value);
            }
        }

        public virtual TValue GetAt(Int32 index) {
            return (TValue)this.BaseGet(index);
        }

        public virtual Int32 IndexOf(TValue element) {
            return this.BaseIndexOf(element);
        }

        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", Justification = "OK, Same as `BaseAdd'.")]
        public virtual void Add(TValue element) {
            this.BaseAdd(element);
        }

        public virtual void Remove(TValue element) {
            if (element == null) {
                throw new ArgumentNullException("element");
            }

            // Removal goes by the element's key, so whichever element holds that key is removed,
            // not only this instance.
            this.BaseRemove(GetRawElementKey(element));
        }

        public virtual void Remove(TKey key) {
            if (ReferenceEquals(key, null)) {
                throw new ArgumentNullException("key");
            }

            this.BaseRemove(key);
        }

        public virtual void RemoveAt(Int32 index) {
            this.BaseRemoveAt(index);
        }

        public void Clear() {
            this.BaseClear();
        }

        /// <summary>
        /// Hides the non-generic enumerator and wraps it in GenericWrapperEnumerator, so callers
        /// receive TValue items.
        /// </summary>
        public virtual new IEnumerator<TValue> GetEnumerator() {
            return new GenericWrapperEnumerator<TValue>(base.GetEnumerator());
        }

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
        bool ICollection<TValue>.Contains(TValue item) {
            return (this.BaseIndexOf(item) != -1);
        }

        void ICollection<TValue>.CopyTo(TValue[] array, int arrayIndex) {
            this.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The result reports whether BaseIndexOf found the item at the time of the call. Removal
        /// itself still goes by key.
        /// </summary>
        bool ICollection<TValue>.Remove(TValue item) {
            var isContains = (this.BaseIndexOf(item) != -1);
            this.Remove(item);
            return isContains;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Element creation is routed through CreateNewRawElement so subclasses can build TValue
        /// instances another way.
        /// </summary>
        protected override ConfigurationElement CreateNewElement() {
            return (ConfigurationElement)this.CreateNewRawElement();
        }

        protected virtual TValue CreateNewRawElement() {
            return new TValue();
        }

        protected override Object GetElementKey(ConfigurationElement element) {
            return GetRawElementKey((TValue)element);
        }

        protected abstract TKey GetRawElementKey(TValue element);

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        protected virtual T GetPropertyValue<T>(String propertyName) {
            return (T)this[propertyName];
        }

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        protected virtual T SetPropertyValue<T>(String propertyName, Object value) {
            var returnValue = (T)this[propertyName];
            this[propertyName] = value;
            return returnValue;
        }
    }
}
