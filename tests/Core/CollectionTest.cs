/*
 * Tests for the collection types. KeyObjectCollection derives each key from its item and keeps
 * list order and key lookup in step. CascadingDictionary lays a child's own entries over a parent
 * dictionary. The last test covers the CollectionUtility helpers and GenericWrapperEnumerator.
 * Each test builds a small collection and checks counts, order and which inputs throw.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using EvvaVik.ZalriNia.Framework.Collection;
    using NUnit.Framework;

    [TestFixture]
    public class CollectionTest
    {
        [Test]
        public void KeyObjectCollectionKeepsOrderAndKeysInStep()
        {
            // The selector makes each Uri's host its key, so the keys start as "a" and "c".
            var items = new KeyObjectCollection<string, Uri>(uri => uri.Host) { new Uri("http://a/"), new Uri("http://c/") };
            // Inserting at index 1 gives the order a, b, c, and the next check shows that key "c"
            // and index 2 reach the same object.
            items.Insert(1, new Uri("http://b/"));
            Assert.That(((IEnumerable<Uri>)items).Select(u => u.Host), Is.EqualTo(new[] { "a", "b", "c" }));
            Assert.That(items["c"], Is.SameAs(items[2]));
            // After "a" is removed, "c" moves from index 2 to index 1, and lookup by key follows
            // it.
            Assert.That(items.RemoveAt("a"), Is.True);
            Assert.That(items["c"], Is.SameAs(items[1]));
            Assert.Throws<ArgumentException>(() => items.Add(new Uri("http://b/x")));

            IDictionary<string, Uri> dictionary = items;
            dictionary.Add("d", new Uri("http://d/"));
            Assert.That(dictionary.ContainsKey("d"), Is.True);
            // Through the dictionary view, the given key must equal the key derived from the
            // value: "e" against host "f" throws.
            Assert.Throws<ArgumentException>(() => dictionary.Add("e", new Uri("http://f/")));
            Assert.Throws<ArgumentException>(() => items["b"] = new Uri("http://g/"));
            // The read-only wrapper, built after "d" was added, finds it by key.
            Assert.That(new ReadOnlyKeyObjectCollection<string, Uri>(items)["d"].Host, Is.EqualTo("d"));
        }

        [Test]
        public void CascadingDictionaryShowsParentEntriesUnderItsOwn()
        {
            var parent = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            // The child adds b=20 and c=30 over the parent's a=1 and b=2.
            var child = new CascadingDictionary<Dictionary<string, int>, string, int>(parent) { { "b", 20 }, { "c", 30 } };
            // "a" comes from the parent (1) and "b" from the child's own entry (20), so 1 + 20 =
            // 21.
            Assert.That(child["a"] + child["b"], Is.EqualTo(21));
            // Count covers the union of keys a, b and c; ThisCount counts only the child's own two
            // entries.
            Assert.That(child.Count, Is.EqualTo(3));
            Assert.That(child.ThisCount, Is.EqualTo(2));
            // For the shadowed key "b", enumeration yields the child's 20, not the parent's 2.
            Assert.That(child.OrderBy(p => p.Key).Select(p => p.Value), Is.EqualTo(new[] { 1, 20, 30 }));

            var copy = new DictionaryEntry[3];
            ((ICollection)child).CopyTo(copy, 0);
            Assert.That(copy.Select(e => e.Key), Is.EquivalentTo(new[] { "a", "b", "c" }));

            // A pair counts only with its value.
            ICollection<KeyValuePair<string, int>> pairs = child;
            Assert.That(pairs.Contains(new KeyValuePair<string, int>("a", 1)), Is.True);
            // The pair ("b", 2) is not contained because the visible value of "b" is 20.
            Assert.That(pairs.Contains(new KeyValuePair<string, int>("b", 2)), Is.False);
            // The value must match as well: ("c", 3) removes nothing, while ("c", 30) removes the
            // entry.
            Assert.That(pairs.Remove(new KeyValuePair<string, int>("c", 3)), Is.False);
            Assert.That(pairs.Remove(new KeyValuePair<string, int>("c", 30)), Is.True);

            // With an ignore-case comparer, the child's "A" covers the parent's "a", so the
            // visible keys are only A and b.
            var ignoreCase = new CascadingDictionary<Dictionary<string, int>, string, int>(StringComparer.OrdinalIgnoreCase, parent) { { "A", 10 } };
            Assert.That(ignoreCase.Count, Is.EqualTo(2));
        }

        [Test]
        public void CollectionUtilityAndWrapperEnumerator()
        {
            // Both collections hold the same key with the values 1 and 2 in the same order, so
            // they compare equal and hash alike.
            var first = new NameValueCollection { { "k", "1" }, { "k", "2" } };
            var second = new NameValueCollection { { "k", "1" }, { "k", "2" } };
            Assert.That(CollectionUtility.Equals(first, second), Is.True);
            Assert.That(CollectionUtility.GetHashCode(first), Is.EqualTo(CollectionUtility.GetHashCode(second)));
            Assert.That(CollectionUtility.Equals(new NameValueCollection(), null, true), Is.True);
            // Two elements are compared from index 1 of each array, {2, 3} against {2, 3}, so the
            // differing first element is not looked at.
            Assert.That(CollectionUtility.Equals(new[] { 1, 2, 3 }, 1, new[] { 9, 2, 3 }, 1, 2), Is.True);
            Assert.That(CollectionUtility.Join(new[] { 1 }, new[] { 2, 3 }), Is.EqualTo(new[] { 1, 2, 3 }));
            Assert.That(CollectionUtility.Exists(new[] { 1, 2 }, n => n > 1), Is.True);
            Assert.That(CollectionUtility.CastAll<object, string>(new object[] { "x" }), Is.EqualTo(new[] { "x" }));

            // The wrapper gives a typed Current over the non-generic ArrayList enumerator; the
            // loop checks that it yields p then q.
            var enumerator = new GenericWrapperEnumerator<string>(new ArrayList { "p", "q" }.GetEnumerator());
            var seen = new List<string>();
            while (enumerator.MoveNext())
            {
                seen.Add(enumerator.Current);
            }

            Assert.That(seen, Is.EqualTo(new[] { "p", "q" }));
        }
    }
}
