/*
 * Checks which converters TypeExtendedDescriptor hands out. It returns the framework's converters
 * for bool, nullable bool and JsonRawValue, and honours a TypeConverter attribute on a field. For
 * int it gives the standard converter. A list-to-array conversion is also checked.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using EvvaVik.ZalriNia.Framework.ComponentModel;
    using EvvaVik.ZalriNia.Framework.Json;
    using NUnit.Framework;

    [TestFixture]
    public class ConverterTest
    {
        [Test]
        public void DescriptorHandsOutTheFrameworkConverters()
        {
            TypeConverter boolean = TypeExtendedDescriptor.GetConverter(typeof(bool));
            Assert.That(boolean, Is.InstanceOf<BooleanExtendedConverter>());
            // Numeric text is accepted besides True and False; exactly three of these five strings
            // give true.
            Assert.That(new[] { "1", "0", "-1", "2", "False" }, Has.Exactly(3).Matches<string>(text => (bool)boolean.ConvertFrom(text)));
            // Asking with an instance gives the same converter type as asking with its type.
            Assert.That(TypeExtendedDescriptor.GetConverter(true), Is.InstanceOf<BooleanExtendedConverter>());

            TypeConverter nullable = TypeExtendedDescriptor.GetConverter(typeof(bool?));
            Assert.That(nullable, Is.InstanceOf<NullableExtendedConverter>());
            // Whitespace-only text converts to null for a nullable type.
            Assert.That(nullable.ConvertFrom(" "), Is.Null);
            Assert.That(nullable.ConvertFrom("1"), Is.EqualTo(true));

            TypeConverter json = TypeExtendedDescriptor.GetConverter(typeof(JsonRawValue));
            Assert.That(json, Is.InstanceOf<JsonRawValueConverter>());
            var raw = (JsonRawValue)json.ConvertFrom("{\"a\":1}");
            // The raw JSON comes back as the same text it was read from.
            Assert.That(json.ConvertTo(raw, typeof(string)), Is.EqualTo("{\"a\":1}"));

            // The TypeConverter attribute on the Kind field decides the converter used for it.
            TypeConverter declared = TypeExtendedDescriptor.GetConverter(typeof(Holder).GetField("Kind"), typeof(Type));
            Assert.That(declared.ConvertFrom("System.String"), Is.EqualTo(typeof(string)));
            TypeConverter withType = TypeExtendedDescriptor.GetConverter(typeof(Holder).GetField("Count"), typeof(int?));
            // The Count field's NullableExtendedConverter turns empty text into null.
            Assert.That(withType.ConvertFrom(""), Is.Null);
            Assert.That(TypeExtendedDescriptor.GetConverter(typeof(int)), Is.InstanceOf<Int32Converter>());

            // The element type is given up front, so a List<int> can be turned into an int array.
            var array = new ListBaseArrayConverger(typeof(int)).ConvertTo(new List<int> { 1, 2 }, typeof(int[]));
            Assert.That(array, Is.EqualTo(new[] { 1, 2 }));
        }

        public class Holder
        {
            [TypeConverter(typeof(TypeNameConverter))]
            public Type Kind;

            [TypeConverter(typeof(NullableExtendedConverter))]
            public int? Count;
        }
    }
}
