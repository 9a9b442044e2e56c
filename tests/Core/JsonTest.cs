/*
 * Tests JsonOperator in both directions using attribute-marked classes. JsonMember sets the member
 * name, the time encoding as POSIX seconds or a date format, raw text and the hiding of nulls.
 * ItemJson is expected from writing NewItem and gives back its values when read, so the two tests
 * share one round trip. Other checks cover dictionaries, indentation, untyped trees, Fill,
 * malformed input and an unsigned enum flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EvvaVik.ZalriNia.Framework.Json;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    public enum JsonColor { Red, Green }

    public enum JsonBigFlag : ulong { Top = ulong.MaxValue }

    [JsonBean]
    public class JsonItem
    {
        [JsonMember("name")] public string Name;
        [JsonMember] public long Big;
        [JsonMember] public JsonColor Color;
        [JsonMember(PosixTimeDecimalDigits = 0)] public DateTime When;
        [JsonMember(Format = "yyyyMMdd")] public DateTime Day;
        [JsonMember(ValueType = JsonValueType.Raw)] public string Raw;
        [JsonMember] public List<int> Numbers;
        /// <summary>
        /// Hidden is null in NewItem, so it is absent from ItemJson.
        /// </summary>
        [JsonMember(HideIfNull = true)] public string Hidden;
    }

    [JsonBean]
    public class JsonStamp
    {
        /// <summary>
        /// A negative digit count scales the other way: -3 writes the seconds divided by 1000.
        /// </summary>
        [JsonMember(PosixTimeDecimalDigits = -3)] public DateTime When;
    }

    [TestFixture]
    public class JsonTest
    {
        /// <summary>
        /// 9007199254740993 is 2^53 + 1, which a double cannot hold exactly, so the long must pass
        /// through unrounded. 86400 seconds after the epoch is 1970-01-02 UTC.
        /// </summary>
        private const string ItemJson = "{\"name\":\"a\\\"b\",\"Big\":9007199254740993,\"Color\":\"Green\",\"When\":86400,\"Day\":\"20240102\",\"Raw\":{\"x\":[1,2]},\"Numbers\":[1,2]}";

        private static JsonItem NewItem()
        {
            return new JsonItem
            {
                Name = "a\"b", Big = 9007199254740993, Color = JsonColor.Green,
                When = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), Day = new DateTime(2024, 1, 2),
                Raw = "{\"x\":[1,2]}", Numbers = new List<int> { 1, 2 },
            };
        }

        // Beans, dictionaries, enumerables, primitives, DateTime, raw values, indent and big numbers.
        [Test]
        public void ObjectToJson()
        {
            Assert.AreEqual(ItemJson, JsonOperator.ToString(NewItem()));
            // With BigNumericToString set, the same long is written as a string.
            Assert.AreEqual("\"9007199254740993\"", JsonOperator.ToString(9007199254740993L, new JsonWriterSettings { BigNumericToString = true }));

            var dictionary = new Dictionary<string, object> { { "n", 1.5 }, { "e", JsonColor.Red }, { "l", new[] { true, false } }, { "z", null } };
            // Keys keep insertion order, the enum is written by name and the null value as null.
            Assert.AreEqual("{\"n\":1.5,\"e\":\"Red\",\"l\":[true,false],\"z\":null}", JsonOperator.ToString(dictionary));
            Assert.AreEqual("\"2024-01-02T03:04:05Z\"", JsonOperator.ToString(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc)));
            // Negative digits count thousands of seconds for -3.
            Assert.AreEqual("{\"When\":100}", JsonOperator.ToString(new JsonStamp { When = new DateTime(1970, 1, 2, 3, 46, 40, DateTimeKind.Utc) }));
            Assert.AreEqual("\"a\\\"b\\n\\u0001\"", JsonOperator.EscapeJsonLiteral("a\"b\n\u0001"));

            var writer = new StringWriter { NewLine = "\n" };
            JsonOperator.Write(writer, new[] { 1, 2 }, new JsonWriterSettings { Indent = "  " });
            Assert.AreEqual("[\n  1,\n  2\n]", writer.ToString());
        }

        // Untyped tree, typed bean (raw member kept as text), typed collection, Fill.
        [Test]
        public void JsonToObject()
        {
            var tree = (IDictionary<string, object>)JsonOperator.FromString("{\"b\":{\"c\":12345678901},\"a\":[1,2.5,\"x\",null,true]}");
            // The untyped dictionary keeps keys in document order, not sorted.
            CollectionAssert.AreEqual(new[] { "b", "a" }, tree.Keys);
            // 12345678901 is beyond int range, so it is read as a long; 1 in the array stays an
            // int and 2.5 a double.
            Assert.AreEqual(12345678901L, ((IDictionary<string, object>)tree["b"])["c"]);
            CollectionAssert.AreEqual(new object[] { 1, 2.5, "x", null, true }, (IList)tree["a"]);

            var item = JsonOperator.FromString<JsonItem>(ItemJson);
            Assert.AreEqual("a\"b", item.Name);
            Assert.AreEqual(9007199254740993, item.Big);
            Assert.AreEqual(JsonColor.Green, item.Color);
            Assert.AreEqual(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), item.When);
            Assert.AreEqual(new DateTime(1970, 1, 2, 3, 46, 40, DateTimeKind.Utc), JsonOperator.FromString<JsonStamp>("{\"When\":100}").When);
            Assert.AreEqual(new DateTime(2024, 1, 2), item.Day);
            // The Raw member receives the object's JSON text unparsed.
            Assert.AreEqual("{\"x\":[1,2]}", item.Raw);
            CollectionAssert.AreEqual(new[] { 1, 2 }, item.Numbers);

            var list = JsonOperator.Read<List<JsonItem>>(new StringReader("[{\"name\":\"p\"},{\"name\":\"q\"}]"));
            Assert.AreEqual("q", list[1].Name);

            // Fill updates the given instance in place and returns it; members missing from the
            // JSON, such as Color, keep their values.
            var filled = JsonOperator.Fill("{\"name\":\"z\"}", item);
            Assert.AreSame(item, filled);
            Assert.AreEqual("z", item.Name);
            Assert.AreEqual(JsonColor.Green, item.Color);
        }

        // Error path: malformed JSON is a FormatException.
        [Test]
        public void MalformedJsonThrows()
        {
            // This input ends before the closing brace; the next lacks a comma between elements,
            // and the last has an unfinished literal.
            Assert.Throws<FormatException>(() => JsonOperator.FromString("{\"a\":1"));
            Assert.Throws<FormatException>(() => JsonOperator.FromString("[1 2]"));
            Assert.Throws<FormatException>(() => JsonOperator.FromString("{\"a\":tru}"));
        }

        // An unsigned enum above long.MaxValue as a boolean.
        [Test]
        public void UnsignedEnumAsBoolean()
        {
            var writer = new StringWriter();
            using (var jsonWriter = new JsonWriter(writer))
            {
                jsonWriter.WriteBooleanLiteral(JsonBigFlag.Top);
            }
            Assert.AreEqual("true", writer.ToString());
        }
    }
}
