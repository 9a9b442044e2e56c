/*
 * Tests for the reflection helpers, using the nested types Node, Point and Weight as targets.
 * MemberBinder reads and writes along dotted paths with indexers. MemberValueAccessor reads and
 * writes a single field or property. MemberFinder, TypeFinder, InstanceCreator, MethodInvoker,
 * EventAccessor and ReflectionUtility are checked against the same types. The asserted results
 * show how names, case, null steps and conversions are handled.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using EvvaVik.ZalriNia.Framework.Reflection;
    using NUnit.Framework;

    [TestFixture]
    public class ReflectionTest
    {
        [Test]
        public void MembersAreReachedByPathNameAndType()
        {
            // Only index 2 of Items holds a node, so the path Child.Items[2].Name reaches "deep".
            var root = new Node { Child = new Node { Items = new List<Node> { null, null, new Node { Name = "deep" } } } };
            Assert.That(MemberBinder.GetValue(root, "Child.Items[2].Name"), Is.EqualTo("deep"));
            // The path is written in lower case and the value is a string, yet the int field Count
            // ends up as 42, so names match without case and the text is converted.
            MemberBinder.SetValue(root, "child.items[2].Count", "42");
            Assert.That(root.Child.Items[2].Count, Is.EqualTo(42));
            // "secret" is private and is reached here only because PublicAndNonPublic is passed.
            Assert.That(MemberBinder.GetValue(root, "secret", null, MemberAccessLevel.PublicAndNonPublic), Is.EqualTo("hidden"));
            // An unknown member name throws instead of reading as null.
            Assert.Throws<ArgumentException>(() => MemberBinder.GetValue(root, "Missing"));
            // A null collection reads as null, as any other null step does.
            Assert.That(MemberBinder.GetValue(root, "Items[0].Name"), Is.Null);
            // This holds even when the indexer is the last step of the path.
            Assert.That(MemberBinder.GetValue(root, "Items[0]"), Is.Null);

            // The accessor is built from the public field Count and writes and reads it on root
            // directly.
            MemberValueAccessor accessor = MemberValueAccessor.GetInstance(typeof(Node).GetField("Count"));
            accessor.SetValue(root, 7);
            Assert.That(accessor.GetValue(root), Is.EqualTo(7));
            // Searching by name with MemberTypes.Field finds the private field secret exactly
            // once.
            Assert.That(MemberFinder.FindAllByName(typeof(Node), "secret", MemberTypes.Field), Has.Length.EqualTo(1));

            // The full name is passed in upper case, and with these arguments the lookup still
            // returns Node.
            Assert.That(TypeFinder.GetType(typeof(Node).Assembly, typeof(Node).FullName.ToUpperInvariant(), false, true), Is.EqualTo(typeof(Node)));
            // With no assembly given, the name still resolves to NamedObject from the framework.
            Assert.That(TypeFinder.GetType("EvvaVik.ZalriNia.Framework.NamedObject"), Is.EqualTo(typeof(NamedObject)));
            Assert.That(TypeFinder.GetGenericCollectionMemberType(typeof(List<Node>)), Is.EqualTo(typeof(Node)));

            // The assembly-qualified name and the single string parameter type select the
            // Node(string) constructor.
            Node created = InstanceCreator.Invoke<Node>(typeof(Node).FullName + ", " + typeof(Node).Assembly.FullName, new[] { typeof(string) }, new object[] { "made" });
            Assert.That(created.Name, Is.EqualTo("made"));
            // Describe(3) appends 3 to the Name "made", giving "made3".
            Assert.That(MethodInvoker.Invoke<string>(created, "Describe", new[] { typeof(int) }, new object[] { 3 }, true), Is.EqualTo("made3"));
            // Node has no method named Nothing; with this call the result is null rather than an
            // exception.
            Assert.That(MethodInvoker.Invoke<string>(created, "Nothing", false), Is.Null);

            int raised = 0;
            EventHandler handler = (sender, e) => raised++;
            // The handler counts its calls: the first Raise runs while it is attached and the
            // second after it is removed, so the total is 1.
            Assert.That(EventAccessor.AddEventHandler(created, "Changed", handler), Is.True);
            created.Raise();
            Assert.That(EventAccessor.RemoveEventHandler(created, "Changed", handler), Is.True);
            created.Raise();
            Assert.That(raised, Is.EqualTo(1));

            var anonymous = new { A = 1, B = "b" };
            Assert.That(ReflectionUtility.IsAnonymousType(anonymous), Is.True);
            // The anonymous object's property names become the dictionary keys, so "B" maps to
            // "b".
            Assert.That(ReflectionUtility.ConvertToDictionary(anonymous)["B"], Is.EqualTo("b"));
            // SafeCast goes through the implicit int-to-Weight operator declared below, so Grams
            // is 5.
            Assert.That(ReflectionUtility.SafeCast<Weight>(5).Grams, Is.EqualTo(5));
        }

        [Test]
        public void SetValueWritesOneElementOfAnIndexedMember()
        {
            var node = new Node { Numbers = new List<int> { 1, 2, 3 }, Array = new[] { "a", "b" } };
            List<int> numbers = node.Numbers;
            // The indexed path writes into the existing list, so Numbers stays the same object and
            // only element 1 changes, from 2 to 20.
            MemberBinder.SetValue(node, "Numbers[1]", "20");
            MemberBinder.SetValue(node, "Array[0]", "z");
            Assert.That(node.Numbers, Is.SameAs(numbers));
            Assert.That(node.Numbers, Is.EqualTo(new[] { 1, 20, 3 }));
            Assert.That(node.Array, Is.EqualTo(new[] { "z", "b" }));
        }

        [Test]
        public void StructPropertiesAndParameterLists()
        {
            // A struct property goes through a boxed instance, which the setter changes.
            object point = new Point();
            MemberValueAccessor accessor = MemberValueAccessor.GetInstance(typeof(Point).GetProperty("X"));
            accessor.SetValue(point, 4);
            // GetValue reads from the same box, so it sees the 4 written by SetValue.
            Assert.That(accessor.GetValue(point), Is.EqualTo(4));

            // No parameter types means a parameterless member; one type is one parameter.
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            // The type after the flags is the member's type: the return type void for Raise, and
            // string for Describe and Name.
            Assert.That(MemberFinder.GetMethod(typeof(Node), "Raise", flags, typeof(void)), Is.Not.Null);
            Assert.That(MemberFinder.GetMethod(typeof(Node), "Describe", flags, typeof(string), typeof(int)), Is.Not.Null);
            Assert.That(MemberFinder.GetProperty(typeof(Node), "Name", flags, typeof(string)), Is.Not.Null);
        }

        public struct Point
        {
            public int X { get; set; }
        }

        public struct Weight
        {
            public int Grams;

            /// <summary>
            /// The implicit conversion that SafeCast uses in the reflection test.
            /// </summary>
            public static implicit operator Weight(int grams)
            {
                return new Weight { Grams = grams };
            }
        }

        /// <summary>
        /// Target type with a public field, a private field, two constructors, an event, properties
        /// and methods, covering each kind of member the helpers reach.
        /// </summary>
        public class Node
        {
            public int Count;
            /// <summary>
            /// Private, so the tests reach it only through non-public access.
            /// </summary>
            private string secret = "hidden";

            public Node()
            {
            }

            public Node(string name)
            {
                this.Name = name;
            }

            public event EventHandler Changed;

            public string Name { get; set; }

            public Node Child { get; set; }

            public List<Node> Items { get; set; }

            public List<int> Numbers { get; set; }

            public string[] Array { get; set; }

            public string Describe(int n)
            {
                return this.Name + n;
            }

            public void Raise()
            {
                // Changed is raised only while a handler is attached, which the EventAccessor test
                // relies on.
                if (this.Changed != null)
                {
                    this.Changed(this, EventArgs.Empty);
                }
            }
        }
    }
}
