/*
 * Keeps the key-value pairs in a Dictionary for lookup and the same keys in a List for order, and
 * every change goes to both, so the list holds exactly the dictionary's keys in insertion order.
 * Enumeration, the Keys list, the ValueCollection view and the CopyTo methods all walk that list
 * and fetch each value from the dictionary. The non-generic IDictionary members cast their
 * arguments and forward to the generic ones.
 */
namespace EvvaVik.ZalriNia.Framework.Collection {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	/// A dictionary that keeps its entries in the order they were added; keys, values and the
	/// enumerator all follow that order.
	/// </summary>
	/// <typeparam name="TKey">The type of the keys.</typeparam>
	/// <typeparam name="TValue">The type of the values.</typeparam>
	[Serializable]
	[DebuggerDisplay("Count = {Count}")]
	public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary {
		private readonly Dictionary<TKey, TValue> dictionary;
		private readonly List<TKey> keys;
		private readonly ValueCollection values;

		#region Constructor

		/// <summary>
		/// Initializes a new instance that uses the default comparer of the key type.
		/// </summary>
		public OrderedDictionary() : this((IEqualityComparer<TKey>)null) {
		}

		/// <summary>
		/// Initializes a new instance that compares keys with <paramref name="comparer"/>.
		/// </summary>
		/// <param name="comparer">The key comparer, or null for the default one.</param>
		public OrderedDictionary(IEqualityComparer<TKey> comparer) {
			// A null comparer makes the Dictionary use the default comparer for TKey, and Remove
			// reuses this same comparer to find the key in the ordered list.
			this.dictionary = new Dictionary<TKey, TValue>(comparer);
			this.keys = new List<TKey>();
			// The view is made once and reads the current state each time, so Values always
			// returns this same object.
			this.values = new ValueCollection(this);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a read-only view of this dictionary that keeps its order.
		/// </summary>
		public IDictionary<TKey, TValue> AsReadOnly() {
			// The wrapper reads through to this instance, so it keeps the insertion order and
			// shows later changes made here.
			return new System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>(this);
		}

		#endregion

		#region IDictionary<TKey, TValue> Members

		public int Count {
			get { return this.keys.Count; }
		}

		public ICollection<TKey> Keys {
			// A read-only wrapper over the order list, so it follows later changes and cannot be
			// used to edit the keys.
			get { return this.keys.AsReadOnly(); }
		}

		public ICollection<TValue> Values {
			get { return this.values; }
		}

		public TValue this[TKey key] {
			// A missing key throws KeyNotFoundException here, while the IDictionary indexer
			// returns null for it.
			get { return this.dictionary[key]; }
			set {
				// Setting an existing key keeps its position; a new key goes to the end.
				if (!this.dictionary.ContainsKey(key))
					this.keys.Add(key);
				this.dictionary[key] = value;
			}
		}

		public void Add(TKey key, TValue value) {
			// The dictionary is updated first, so a duplicate key throws before the order list
			// changes and the two stay in step.
			this.dictionary.Add(key, value);
			this.keys.Add(key);
		}

		public bool ContainsKey(TKey key) {
			return this.dictionary.ContainsKey(key);
		}

		public bool Remove(TKey key) {
			if (!this.dictionary.Remove(key))
				return false;
			// The list is searched with the dictionary's comparer, so a key that is equal only
			// under that comparer is still found: with a case-insensitive comparer and keys "A",
			// "b", Remove("B") removes "b" from the dictionary and then finds it at index 1. The
			// scan is linear in Count.
			var comparer = this.dictionary.Comparer;
			this.keys.RemoveAt(this.keys.FindIndex(k => comparer.Equals(k, key)));
			return true;
		}

		public bool TryGetValue(TKey key, out TValue value) {
			return this.dictionary.TryGetValue(key, out value);
		}

		public void Clear() {
			this.dictionary.Clear();
			this.keys.Clear();
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			// This walks the order list, so adding or removing a key during enumeration makes the
			// List enumerator throw InvalidOperationException.
			foreach (var key in this.keys)
				yield return new KeyValuePair<TKey, TValue>(key, this.dictionary[key]);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly {
			get { return false; }
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) {
			this.Add(item.Key, item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) {
			// Both key and value must match, so a key that is present with another value does not
			// count as contained.
			return ((ICollection<KeyValuePair<TKey, TValue>>)this.dictionary).Contains(item);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
			// Removes only when both key and value match; otherwise it returns false and nothing
			// changes.
			return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && this.Remove(item.Key);
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			// Copies an ordered snapshot, and List.CopyTo throws if the array is null or has too
			// little room after arrayIndex.
			new List<KeyValuePair<TKey, TValue>>(this).CopyTo(array, arrayIndex);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		#endregion

		#region IDictionary Members

		bool IDictionary.IsFixedSize {
			get { return false; }
		}

		bool IDictionary.IsReadOnly {
			get { return false; }
		}

		ICollection IDictionary.Keys {
			get { return this.keys.AsReadOnly(); }
		}

		ICollection IDictionary.Values {
			get { return this.values; }
		}

		object IDictionary.this[object key] {
			get {
				TValue value;
				// A key of another type and a missing key both give null instead of throwing.
				if (key is TKey && this.dictionary.TryGetValue((TKey)key, out value))
					return value;
				return null;
			}
			// Keys or values of the wrong type make the casts throw; an existing key keeps its
			// position.
			set { this[(TKey)key] = (TValue)value; }
		}

		void IDictionary.Add(object key, object value) {
			this.Add((TKey)key, (TValue)value);
		}

		bool IDictionary.Contains(object key) {
			return key is TKey && this.dictionary.ContainsKey((TKey)key);
		}

		void IDictionary.Remove(object key) {
			// A key of another type is ignored without an exception.
			if (key is TKey)
				this.Remove((TKey)key);
		}

		IDictionaryEnumerator IDictionary.GetEnumerator() {
			return new DictionaryEnumerator(this.GetEnumerator());
		}

		bool ICollection.IsSynchronized {
			get { return false; }
		}

		object ICollection.SyncRoot {
			// Shares the inner dictionary's sync root, which ValueCollection also returns through
			// its owner.
			get { return ((ICollection)this.dictionary).SyncRoot; }
		}

		void ICollection.CopyTo(Array array, int index) {
			// Builds DictionaryEntry items in insertion order, so the copy matches the order of
			// the IDictionary enumerator.
			var entries = new List<DictionaryEntry>(this.Count);
			foreach (var pair in this)
				entries.Add(new DictionaryEntry(pair.Key, pair.Value));
			((ICollection)entries.ToArray()).CopyTo(array, index);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// A live view of the values in key order.
		/// </summary>
		[Serializable]
		private sealed class ValueCollection : ICollection<TValue>, ICollection {
			private readonly OrderedDictionary<TKey, TValue> owner;

			internal ValueCollection(OrderedDictionary<TKey, TValue> owner) {
				this.owner = owner;
			}

			public int Count {
				get { return this.owner.Count; }
			}

			public bool IsReadOnly {
				get { return true; }
			}

			public bool Contains(TValue item) {
				// This is a linear search over all values.
				return this.owner.dictionary.ContainsValue(item);
			}

			public void CopyTo(TValue[] array, int arrayIndex) {
				new List<TValue>(this).CopyTo(array, arrayIndex);
			}

			public IEnumerator<TValue> GetEnumerator() {
				// Reads the owner's current key list on each enumeration, so the view follows
				// later changes.
				foreach (var key in this.owner.keys)
					yield return this.owner.dictionary[key];
			}

			IEnumerator IEnumerable.GetEnumerator() {
				return this.GetEnumerator();
			}

			void ICollection<TValue>.Add(TValue item) {
				// The view cannot change the dictionary, so Add, Clear and Remove all throw.
				throw new NotSupportedException();
			}

			void ICollection<TValue>.Clear() {
				throw new NotSupportedException();
			}

			bool ICollection<TValue>.Remove(TValue item) {
				throw new NotSupportedException();
			}

			bool ICollection.IsSynchronized {
				get { return false; }
			}

			object ICollection.SyncRoot {
				get { return ((ICollection)this.owner).SyncRoot; }
			}

			void ICollection.CopyTo(Array array, int index) {
				((ICollection)new List<TValue>(this).ToArray()).CopyTo(array, index);
			}
		}

		private sealed class DictionaryEnumerator : IDictionaryEnumerator {
			private readonly IEnumerator<KeyValuePair<TKey, TValue>> enumerator;

			internal DictionaryEnumerator(IEnumerator<KeyValuePair<TKey, TValue>> enumerator) {
				this.enumerator = enumerator;
			}

			public DictionaryEntry Entry {
				get { return new DictionaryEntry(this.enumerator.Current.Key, this.enumerator.Current.Value); }
			}

			public object Key {
				get { return this.enumerator.Current.Key; }
			}

			public object Value {
				get { return this.enumerator.Current.Value; }
			}

			public object Current {
				// Returns the boxed DictionaryEntry for the current pair, built from the wrapped
				// generic enumerator.
				get { return this.Entry; }
			}

			public bool MoveNext() {
				return this.enumerator.MoveNext();
			}

			public void Reset() {
				this.enumerator.Reset();
			}
		}

		#endregion
	}
}
