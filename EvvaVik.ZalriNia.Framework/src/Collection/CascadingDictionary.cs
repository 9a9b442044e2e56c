namespace EvvaVik.ZalriNia.Framework.Collection {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Represents cascading the collection of keys and values.
	/// </summary>
	/// <typeparam name="T">The type of the cascading.</typeparam>
	/// <typeparam name="TKey">The type of the keys in the parent dictionary.</typeparam>
	/// <typeparam name="TValue">The type of the values in the parent dictionary.</typeparam>
	[SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "OK, Needs.")]
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	public class CascadingDictionary<T, TKey, TValue> : IDictionary<TKey, TValue>, IDictionary where T : IDictionary<TKey, TValue> {
		/// <summary>
		/// Declarations.
		/// </summary>
		private readonly Dictionary<TKey, TValue> dictionary;
		/// <summary>
		/// Not readonly, because the Parent setter can swap or detach the fallback at any time. A
		/// value equal to default(T), such as null for reference types, means "no parent"
		/// everywhere in this class.
		/// </summary>
		private T parent;

		#region Constructor

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public CascadingDictionary() : this(default(T)) {
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="parent">The parent collection of instance.</param>
		public CascadingDictionary(T parent) {
			// The local store holds only entries written through this instance. The parent is only
			// read, never written.
			this.dictionary = new Dictionary<TKey, TValue>();
			this.parent = parent;
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="comparer">The parent collection of instance.</param>
		public CascadingDictionary(IEqualityComparer<TKey> comparer) : this(comparer, default(T)) {
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="comparer">The equality comparer implementation.</param>
		/// <param name="parent">The parent collection of instance.</param>
		public CascadingDictionary(IEqualityComparer<TKey> comparer, T parent) {
			this.parent = parent;
			this.dictionary = new Dictionary<TKey, TValue>(comparer);
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		public CascadingDictionary(int capacity) : this(capacity, default(T)) {
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		/// <param name="parent">The parent collection of instance.</param>
		public CascadingDictionary(int capacity, T parent) {
			this.parent = parent;
			this.dictionary = new Dictionary<TKey, TValue>(capacity);
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		/// <param name="comparer">The equality comparer implementation.</param>
		public CascadingDictionary(int capacity, IEqualityComparer<TKey> comparer) : this(capacity, comparer, default(T)) {
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		/// <param name="comparer">The equality comparer implementation.</param>
		/// <param name="parent">The parent collection of instance.</param>
		public CascadingDictionary(int capacity, IEqualityComparer<TKey> comparer, T parent) {
			this.parent = parent;
			this.dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		/// <value>The parent.</value>
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "OK, Can change parent collection.")]
		public T Parent {
			get { return parent; }
			set { parent = value; }
		}

		#endregion

		#region IDictionary<TKey,TValue> Members

		/// <summary>
		/// Gets the number of key/value pairs contained in the current dictionary.
		/// </summary>
		/// <value>The number of key/value pairs contained in the <see cref="IDictionary{TKey, TValue}"/>.</value>
		public int Count {
			// This counts the merged view, so a key present both locally and in the parent is
			// counted once. For example, a local {a,b} and a parent {b,c} give 3. Each call copies
			// both dictionaries, which costs O(local + parent).
			get { return CombineParent().Count; }
		}

		/// <summary>
		/// Gets the number of key/value pairs contained in the current dictionary.
		/// </summary>
		/// <value>The number of key/value pairs contained in the current <see cref="IDictionary{TKey, TValue}"/>.</value>
		public int ThisCount {
			// This counts only local entries and ignores the parent. In the example above it gives
			// 2.
			get { return dictionary.Count; }
		}

		/// <summary>
		/// Gets a collection containing the keys in the <see cref="IDictionary{TKey, TValue}"/>.
		/// </summary>
		/// <value>Returns <see cref="ICollection{TKey}"/>.</value>
		public ICollection<TKey> Keys {
			// This returns a snapshot of the merged keys when a parent exists. Later changes to
			// either dictionary do not show up in a collection already returned.
			get { return CombineParent().Keys; }
		}

		/// <summary>
		/// Gets a collection containing the keys in the current <see cref="IDictionary{TKey, TValue}"/>.
		/// </summary>
		/// <value>Returns <see cref="ICollection{TKey}"/>.</value>
		public ICollection<TKey> ThisKeys {
			get { return dictionary.Keys; }
		}

		/// <summary>
		/// Gets a collection containing the values in the <see cref="IDictionary{TKey, TValue}"/>.
		/// </summary>
		/// <value>Returns <see cref="ICollection{TValue}"/>.</value>
		public ICollection<TValue> Values {
			// Merged values follow the same rule as Keys: a local value hides the parent's value
			// for the same key.
			get { return CombineParent().Values; }
		}

		/// <summary>
		/// Gets a collection containing the values in the current <see cref="IDictionary{TKey, TValue}"/>.
		/// </summary>
		/// <value>Returns <see cref="ICollection{TValue}"/>.</value>
		public ICollection<TValue> ThisValues {
			get { return dictionary.Values; }
		}

		#endregion

		#region IDictionary Members

		/// <summary>
		/// Gets a value indicating whether the <see cref="IDictionary"/> has a fixed size.
		/// </summary>
		/// <value><c>true</c> if the <see cref="IDictionary"/> object has a fixed size; otherwise, <c>false</c>.</value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		bool IDictionary.IsFixedSize {
			// These flags report on the local store, because all writes land there.
			get { return ((IDictionary)dictionary).IsFixedSize; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IDictionary"/> is read-only.
		/// </summary>
		/// <value><c>true</c> if the <see cref="IDictionary"/> is read-only; otherwise, <c>false</c>.</value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		bool IDictionary.IsReadOnly {
			get { return ((IDictionary)dictionary).IsReadOnly; }
		}

		/// <summary>
		/// Gets an <see cref="ICollection"/> object containing the keys of the <see cref="IDictionary"/>.
		/// </summary>
		/// <value>An <see cref="ICollection"/> object containing the keys of the <see cref="IDictionary"/>.</value>
		ICollection IDictionary.Keys {
			get { return ((IDictionary)CombineParent()).Keys; }
		}

		/// <summary>
		/// Gets an <see cref="ICollection"/> object containing the values of the <see cref="IDictionary"/>.
		/// </summary>
		/// <value>An <see cref="ICollection"/> object containing the values of the <see cref="IDictionary"/>.</value>
		ICollection IDictionary.Values {
			get { return ((IDictionary)CombineParent()).Values; }
		}

		#endregion

		#region ICollection<KeyValuePair<TKey,TValue>> Members

		/// <summary>
		/// Gets a value indicating whether the <see cref="ICollection{TKey, TValue}"/> is read-only.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly {
			get { return false; }
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Gets a value indicating whether access to the <see cref="ICollection"/> is synchronized (thread safe).
		/// </summary>
		/// <value><c>true</c> if access to the <see cref="ICollection"/> is synchronized (thread safe); otherwise, <c>false</c>.</value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		bool ICollection.IsSynchronized {
			get { return ((ICollection)dictionary).IsSynchronized; }
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="ICollection"/>.
		/// </summary>
		/// <value>An object that can be used to synchronize access to the <see cref="ICollection"/>.</value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported.")]
		object ICollection.SyncRoot {
			get { return ((ICollection)dictionary).SyncRoot; }
		}

		#endregion

		#region IDictionary<TKey,TValue> Members

		/// <summary>
		/// Gets or sets the element with the specified key.
		/// </summary>
		/// <value>The element with the specified key.</value>
		/// <exception cref="KeyNotFoundException">The property is retrieved and key does not exist in the collection.</exception>
		public TValue this[TKey key] {
			get {
				// With a parent, the local entry wins and the lookup then falls back to the
				// parent. A key missing from both makes the parent's indexer throw, typically
				// KeyNotFoundException.
				if (!Equals(this.parent, default(T))) {
					TValue value;

					if (this.dictionary.TryGetValue(key, out value)) {
						return value;
					}

					return this.parent[key];
				}
				else {
					// Without a parent, the local dictionary's indexer throws for a missing key.
					return this.dictionary[key];
				}
			}
			set {
				// A write always goes to the local store, even when the key exists only in the
				// parent. This shadows the parent's value and leaves the parent unchanged.
				this.dictionary[key] = value;
			}
		}

		#endregion

		#region IDictionary Members

		/// <summary>
		/// Gets or sets the element with the specified key.
		/// </summary>
		/// <value>The element with the specified key.</value>
		object IDictionary.this[object key] {
			get {
				// The key is checked before the cast, so a wrongly typed key is reported by the
				// verifier instead of failing as an InvalidCastException.
				CollectionUtility.VerifyDictionaryKey<TKey>(key);
				return this[(TKey)key];
			}
			set {
				CollectionUtility.VerifyDictionaryKey<TKey>(key);
				CollectionUtility.VerifyDictionaryValue<TValue>(value);
				this[(TKey)key] = (TValue)value;
			}
		}

		#endregion

		#region IDictionary<TKey,TValue> Members

		/// <summary>
		/// Adds an element with the specified key and value into collection.
		/// </summary>
		/// <param name="key">Target key.</param>
		/// <param name="value">Target value.</param>
		/// <exception cref="ArgumentException">An element with the same key already exists in collection.</exception>
		public void Add(TKey key, TValue value) {
			// Add checks duplicates only against local keys. A key that exists only in the parent
			// can be added and then shadows it.
			this.dictionary.Add(key, value);
		}

		/// <summary>
		/// Removes the element with the specified key from collection.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param>
		/// <returns>true if the element is successfully remove; false if key was not found in collection.</returns>
		public bool Remove(TKey key) {
			// Only a local entry is removed. If the parent holds the same key, that key stays
			// visible through the indexer, ContainsKey and the merged views.
			return this.dictionary.Remove(key);
		}

		/// <summary>
		/// Clears all element from collection.
		/// </summary>
		public void Clear() {
			// Only the local store is emptied. Parent entries remain visible afterwards.
			this.dictionary.Clear();
		}

		/// <summary>
		/// Determines whether the collection contains an element with the specified key.
		/// </summary>
		/// <param name="key">The key to locate in the collection.</param>
		/// <returns>true if collection contains an element with the key; otherwise, false.</returns>
		public bool ContainsKey(TKey key) {
			// The local store is checked first, and the parent is consulted only on a miss and
			// only when a parent is set.
			return this.dictionary.ContainsKey(key) ? true : (!Equals(this.parent, default(T)) && this.parent.ContainsKey(key));
		}

		/// <summary>
		/// Determined whether collection contains an element with the specified value.
		/// </summary>
		/// <param name="value">The value to locate in the collection.</param>
		/// <returns>true if collection contains an element with the value; otherwise, false.</returns>
		public bool ContainsValue(TValue value) {
			if (this.dictionary.ContainsValue(value)) {
				return true;
			}

			if (Equals(this.parent, default(T))) {
				return false;
			}

			// A plain Dictionary parent can use its own ContainsValue and skip enumerating its
			// Values.
			var targetDictionary = this.parent as Dictionary<TKey, TValue>;

			if (targetDictionary != null) {
				return targetDictionary.ContainsValue(value);
			}

			var targetCollection = this.parent.Values;

			// A null search value is matched by reference, so the default comparer is never asked
			// to compare against null.
			if (ReferenceEquals(value, null)) {
				foreach (TValue entry in targetCollection) {
					if (ReferenceEquals(entry, null)) {
						return true;
					}
				}
			}
			else {
				var comparer = EqualityComparer<TValue>.Default;

				foreach (TValue entry in targetCollection) {
					if (comparer.Equals(value, entry)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="key">The key to locate in the collection.</param>
		/// <param name="value">When this method returns, contains the value associated with the specified key, if key is located in the collection; otherwise, the default value for the type of the value.</param>
		/// <returns>true if the collection contains an element with the specified key, and value will contain the value for key; if not found, value will contain the default value for the type of the value.</returns>
		public bool TryGetValue(TKey key, out TValue value) {
			// On a local miss, the out value is overwritten by the parent lookup. When no parent
			// is set, it stays as default from the local TryGetValue.
			return this.dictionary.TryGetValue(key, out value) ? true : (!Equals(this.parent, default(T)) && this.parent.TryGetValue(key, out value));
		}

		#endregion

		#region IEnumerable<KeyValuePair<TKey,TValue>> Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			// This enumerates a merged snapshot, so changing this dictionary during the loop does
			// not invalidate the enumerator when a parent exists.
			return CombineParent().GetEnumerator();
		}

		/// <summary>
		/// Returns a read-only cascading dictionary for the collection.
		/// </summary>
		/// <returns>A read-only cascading collection.</returns>
		public ReadOnlyDictionary<TKey, TValue> AsReadOnly() {
			// The wrapper wraps this instance and not a copy, so it reflects both later local
			// writes and parent changes.
			return new ReadOnlyDictionary<TKey, TValue>(this);
		}

		#endregion

		#region ICollection<KeyValuePair<TKey,TValue>> Members

		/// <summary>
		/// Adds an item to the <see cref="ICollection{TKey, TValue}"/>.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="ICollection{TKey, TValue}"/>.</param>
		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) {
			this.Add(item.Key, item.Value);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="ICollection"/>
		/// </summary>
		/// <param name="item">The object to remove from the <see cref="ICollection{TKey, TValue}"/>.</param>
		/// <returns><c>true</c> if item was successfully removed from the <see cref="ICollection{TKey, TValue}"/>;
		/// otherwise, <c>false</c>. This method also returns false if item is not found in the original <see cref="ICollection{TKey, TValue}"/>.</returns>
		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
			// Only a local entry with the same value is removed.
			return ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Remove(item);
		}

		/// <summary>
		/// Determines whether the <see cref="ICollection{TKey, TValue}"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="ICollection{TKey, TValue}"/>.</param>
		/// <returns><c>true</c> if item is found in the <see cref="ICollection{TKey, TValue}"/>; otherwise, <c>false</c>.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Exists same member.")]
		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) {
			TValue value;
			return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
		}

		/// <summary>
		/// Copies the <see cref="ICollection{TKey, TValue}"/> elements to an <see cref="Array"/>
		///	starting at a particular <see cref="Array"/> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="ICollection{TKey, TValue}"/>.
		/// The <see cref="Array"/> must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		/// <exception cref="ArgumentException">The number of elements in the source <see cref="ICollection{TKey, TValue}"/> is greater than the available space from arrayIndex to the end of the destination array.</exception>
		/// <exception cref="ArgumentNullException">array is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentOutOfRangeException">arrayIndex is negative or greater than the length of array.</exception>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Exists same member.")]
		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			if (array == null) {
				throw new ArgumentNullException("array");
			}

			if (array.Rank != 1) {
				throw new ArgumentException(Properties.Resources.Argument_RankMultiDimNotSupported, "array");
			}

			if (array.GetLowerBound(0) != 0) {
				throw new ArgumentException(Properties.Resources.Argument_NonZeroLowerBound, "array");
			}

			// An arrayIndex equal to Length is allowed, so that an empty source can be copied to
			// the end.
			if (arrayIndex < 0 || arrayIndex > array.Length) {
				throw new ArgumentOutOfRangeException(Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
			}

			// The space check uses the merged Count. This matches the merged enumeration that
			// follows.
			if (array.Length - arrayIndex < Count) {
				throw new ArgumentException(Properties.Resources.Argument_ArrayPlusOffTooSmall, "array");
			}

			foreach (var entry in this)
				array[arrayIndex++] = entry;
		}

		#endregion

		#region IDictionary Members

		/// <summary>
		/// Adds an element with the provided key and value top the <see cref="IDictionary"/> object.
		/// </summary>
		/// <param name="key">The Object to use as the key of the element to add.</param>
		/// <param name="value">The Object to use as the value of the element to add.</param>
		void IDictionary.Add(object key, object value) {
			CollectionUtility.VerifyDictionaryKey<TKey>(key);
			CollectionUtility.VerifyDictionaryValue<TValue>(value);
			Add((TKey)key, (TValue)value);
		}

		/// <summary>
		/// Removes the element with the specified key from the <see cref="IDictionary"/> object.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param>
		void IDictionary.Remove(object key) {
			CollectionUtility.VerifyDictionaryKey<TKey>(key);
			Remove((TKey)key);
		}

		/// <summary>
		/// Determines whether the <see cref="IDictionary"/> object contains an element with the specified key.
		/// </summary>
		/// <param name="key">The key to locate in the <see cref="IDictionary"/> object.</param>
		/// <returns><c>true</c> if the <see cref="IDictionary"/> contains an element with the key; otherwise, <c>false</c>.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Exists same member.")]
		bool IDictionary.Contains(object key) {
			CollectionUtility.VerifyDictionaryKey<TKey>(key);
			return ContainsKey((TKey)key);
		}

		/// <summary>
		/// Returns an <see cref="IDictionaryEnumerator"/> object for the <see cref="IDictionary"/>.
		/// </summary>
		/// <returns>An <see cref="IDictionaryEnumerator"/> object for the <see cref="IDictionary"/>.</returns>
		IDictionaryEnumerator IDictionary.GetEnumerator() {
			return ((IDictionary)CombineParent()).GetEnumerator();
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Copies the elements of the <see cref="ICollection"/> object to an <see cref="Array"/> at a particular <see cref="Array"/> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="ICollection{TKey, TValue}"/>.
		/// The <see cref="Array"/> must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Exists same member.")]
		void ICollection.CopyTo(Array array, int index) {
			((ICollection)CombineParent()).CopyTo(array, index);
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// This builds the merged view: local entries first, then parent entries whose keys are not
		/// already present locally.
		/// </summary>
		private IDictionary<TKey, TValue> CombineParent() {
			// With no parent, the live local dictionary is returned and not a copy. The merged
			// views are then live, while with a parent they are snapshots.
			if (Equals(parent, default(T))) {
				return dictionary;
			}

			// The copy keeps the local comparer, so parent keys are matched by the local equality
			// rules when checking for shadowing.
			var newCollection = new Dictionary<TKey, TValue>(dictionary, dictionary.Comparer);

			// Parent keys that the local comparer treats as equal to an already-added key are
			// skipped instead of throwing.
			foreach (var entry in parent) {
				if (!newCollection.ContainsKey(entry.Key)) {
					newCollection.Add(entry.Key, entry.Value);
				}
			}

			return newCollection;
		}
	}
}
