/*
 * Covers three bean facilities. Paired beans map members between two types, converting an int to a
 * string and back where the types differ. Method beans build a call's arguments from fields marked
 * as parameters. Marked beans keep a change flag that follows nested beans and list contents until
 * AcceptChanges clears it.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using EvvaVik.ZalriNia.Framework.Bean;
    using NUnit.Framework;

    [TestFixture]
    public class BeanTest
    {
        [Test]
        public void PairedBeansConvertAndCopyBothWays()
        {
            PairedBeanInfo info = PairedBeanInfoManager.Get(typeof(Person));
            var record = (PersonRecord)info.ConvertToOther(new Person { Name = "Ann", Age = 30 });
            Assert.That(record.Name, Is.EqualTo("Ann"));
            // Age maps to the member named YearsOld, so 30 becomes the string "30".
            Assert.That(record.YearsOld, Is.EqualTo("30"));

            // The string "41" is turned back into the int 41.
            var person = (Person)info.ConvertFromOther(new PersonRecord { Name = "Bob", YearsOld = "41" });
            Assert.That(person.Age, Is.EqualTo(41));

            // CopyFromOther overwrites the existing Person in place instead of creating a new one.
            info.CopyFromOther(new PersonRecord { Name = "Cy", YearsOld = "5" }, person);
            Assert.That(person.Name + person.Age, Is.EqualTo("Cy5"));
            info.CopyToOther(person, record);
            Assert.That(record.Name + record.YearsOld, Is.EqualTo("Cy5"));
        }

        [Test]
        public void MethodBeanFillsParametersByPosition()
        {
            var args = new CallArgs();
            MethodBeanInfo info = MethodBeanInfoManager.Get(typeof(BeanTest).GetMethod("Call"), args);
            // The fields are declared b before a, yet the result is A-B, so a filled the first
            // parameter.
            Assert.That(info.Invoke(null, args), Is.EqualTo("A-B"));
        }

        [Test]
        public void MarkedBeansTrackChangesThroughNestedBeansAndLists()
        {
            var item = new Item();
            Assert.That(item.IsChanged, Is.False);
            item.Name = "a";
            Assert.That(item.IsChanged, Is.True);
            item.Child = new Item();
            item.AcceptChanges();
            // Setting Name to the value it already holds leaves the bean unchanged.
            item.Name = "a";
            Assert.That(item.IsChanged, Is.False);
            item.Child.Name = "b";
            // A change inside a nested child marks its parent changed.
            Assert.That(item.IsChanged, Is.True);

            var list = new MarkedBeanList<Item> { item };
            list.AcceptChanges();
            // AcceptChanges on the list also clears the flag of the item it holds.
            Assert.That(list.IsChanged || item.IsChanged, Is.False);
            item.Child.Name = "c";
            Assert.That(list.IsChanged, Is.True);
            list.AcceptChanges();
            list.Add(new Item());
            // Adding an item marks the list changed even though no item changed.
            Assert.That(list.IsChanged, Is.True);
        }

        public static string Call(string a, string b)
        {
            return a + "-" + b;
        }

        public class CallArgs
        {
            [MethodParameter]
            public string b = "B";

            [MethodParameter]
            public string a = "A";
        }

        [PairedBean(typeof(PersonRecord))]
        public class Person
        {
            [PairedMember]
            public string Name;

            /// <summary>
            /// Pairs Age with PersonRecord's member YearsOld, whose type is string.
            /// </summary>
            [PairedMember("YearsOld")]
            public int Age;
        }

        public class PersonRecord
        {
            public string Name;

            public string YearsOld;
        }

        public class Item : MarkedBean
        {
            private string name;
            private Item child;

            public string Name
            {
                get { return this.name; }
                // SetValue takes the field by reference so that it can store the value and update
                // the change flag.
                set { this.SetValue(value, ref this.name); }
            }

            public Item Child
            {
                get { return this.child; }
                set { this.SetValue(value, ref this.child); }
            }
        }
    }
}
