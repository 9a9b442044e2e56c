/*
 * Tests the AsJson modifier on NUnit's equality constraint. Actual JSON text, or an object written
 * as JSON, is compared by structure with expected text, or with dictionaries and arrays whose
 * leaves may be markers or NUnit constraints. A failure message names the JSONPath of the
 * difference.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using System.Collections.Generic;
    using EvvaVik.ZalriNia.Framework.Json;
    using EvvaVik.ZalriNia.Framework.Test;
    using NUnit.Framework;

    [JsonBean]
    public class JsonOrder
    {
        [JsonMember] public long Id;
        [JsonMember] public string Name;
    }

    [TestFixture]
    public class JsonConstraintTest
    {
        // JSON text against markers and constraints; text against text in another key
        // order; a bean written with the given settings.
        [Test]
        public void AsJsonComparesStructures()
        {
            var expected = new Dictionary<string, object>
            {
                { "id", JsonExpectedData.NotZero }, { "name", JsonExpectedData.NotEmpty }, { "note", JsonExpectedData.Null },
                { "tags", JsonExpectedData.Empty }, { "when", JsonExpectedData.Any }, { "owner", JsonExpectedData.NotNull },
                { "items", new object[] { new Dictionary<string, object> { { "n", Is.GreaterThan(1) } }, 5 } },
            };
            // The items array mixes a dictionary holding a constraint, n > 1 checked against 2,
            // with the plain value 5.
            Assert.That("{\"id\":7,\"name\":\"a\",\"note\":null,\"tags\":[],\"when\":1,\"owner\":{},\"items\":[{\"n\":2},5]}", Is.EqualTo(expected).AsJson());
            Assert.That("{\"a\":1,\"b\":[true,\"x\"]}", Is.EqualTo("{\"b\":[true,\"x\"],\"a\":1}").AsJson());
            // 9007199254740993 is 2^53 + 1, which a double cannot hold exactly; BigNumericToString
            // writes it as the string that the expected text holds.
            Assert.That(new JsonOrder { Id = 9007199254740993, Name = "n" }, Is.EqualTo("{\"Id\":\"9007199254740993\",\"Name\":\"n\"}").AsJson(new JsonWriterSettings { BigNumericToString = true }));
        }

        // A failure names the JSON path: a value, a constraint inside the expected data, the
        // members, an array length.
        [Test]
        public void AsJsonFailureNamesThePath()
        {
            // A key containing a dot is written in bracket form, ['x.y'].
            Assert.That(Failure("{\"a\":{\"x.y\":[1,2]}}", "{\"a\":{\"x.y\":[1,3]}}"), Does.Contain("JSONPath: $.a['x.y'][1]").And.Contain("Expected: 3"));
            Assert.That(Failure("{\"n\":0}", new Dictionary<string, object> { { "n", Is.GreaterThan(1) } }), Does.Contain("JSONPath: $.n").And.Contain("greater than 1"));
            // Member mismatches are reported at the object's own path, with the missing and extra
            // names counted.
            Assert.That(Failure("{\"a\":1,\"c\":2}", "{\"a\":1,\"b\":2}"), Does.Contain("JSONPath: $").And.Contain("Missing (1): < b >").And.Contain("Extra (1): < c >"));
            Assert.That(Failure("{\"l\":[1]}", "{\"l\":[1,2]}"), Does.Contain("JSONPath: $.l").And.Contain("array with 2 elements, actual is array with 1 elements"));
        }

        private static string Failure(object actual, object expected)
        {
            return Assert.Throws<AssertionException>(() => Assert.That(actual, Is.EqualTo(expected).AsJson())).Message;
        }
    }
}
