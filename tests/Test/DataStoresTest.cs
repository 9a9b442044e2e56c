/*
 * Checks the data-store constraint and comparer against a database opened from Text and filled by
 * its Fill statement, which holds ann (34, null note) and bob (41, note Big). Expected data is
 * tab-separated text: a line naming the table with optional where and order-by parts, a line of
 * column names, then one line per row. Blank lines separate tables and lines starting with # are
 * comments. Streams and files carry this text into DbDataComparer.Compare and
 * SameDataStoresConstraint, and the notify callback receives line, table, row, field, actual and
 * expected for each difference.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Data;
    using EvvaVik.ZalriNia.Framework.Test;
    using EvvaVik.ZalriNia.Framework.Tests.Data;
    using NUnit.Framework;

    [TestFixture]
    public class DataStoresTest
    {
        private const string Text =
            "Create =\n    CREATE TABLE person (id INTEGER PRIMARY KEY, name TEXT, age INTEGER, note TEXT)\n" +
            "Fill =\n    INSERT INTO person VALUES (1, 'ann', 34, NULL), (2, 'bob', 41, 'Big')\n" +
            "Names =\n    SELECT name FROM person ORDER BY id\n" +
            "Turned =\n    SELECT note, name, id FROM person ORDER BY id\n";

        // The data file as a resource (with variables) against a transaction, a file
        // against a connection and a command; a failure names line, table, row and field.
        [Test]
        public void StoresSameAsComparesTheDatabaseWithADataFile()
        {
            using (ICommonDbConnection connection = Open())
            {
                var variables = new Dictionary<string, object> { { "who", "bob" }, { "min", 40 } };
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    Assert.That(transaction, Stores.SameAs(typeof(DataStoresTest).Assembly, "EvvaVik.ZalriNia.Framework.Tests.Resources.Test.Stores.txt", variables));
                }
                Assert.That(connection.CreateCommand("Names"), new SameDataStoresConstraint(Write("names.txt", "name\nann\nbob\n")));

                string path = Write("ages.txt", "person\t\tid\nid\tage\n1\t34\n2\t40\n");
                var failure = Assert.Throws<AssertionException>(() => Assert.That(connection, new SameDataStoresConstraint(path)));
                StringAssert.Contains("Expected: 40", failure.Message);
                StringAssert.Contains("But was:  41", failure.Message);
                StringAssert.Contains("Expected data: file \"" + path + "\", line 4", failure.Message);
                StringAssert.Contains("Table: person, field: age", failure.Message);
                StringAssert.Contains("Row: 2", failure.Message);
            }
        }

        // Notify hears every difference while it returns true: a value, an extra row (as a
        // data line), a missing row; where, order by and comments; the result is false.
        [Test]
        public void CompareNotifiesEachDifference()
        {
            var seen = new List<string>();
            DbDataComparerNotify notify = (line, table, row, field, actual, expected) =>
            {
                seen.Add(line + " " + table + " " + row + " " + field + " " + actual + "|" + expected);
                return true;
            };
            using (ICommonDbConnection connection = Open())
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                // The where part age > 40 leaves only bob, and the quoted "bob" matches the text
                // value.
                Assert.That(DbDataComparer.Compare(transaction, Stream("person\tage > 40\nid\tname\n2\t\"bob\"\n"), null, notify), Is.True);
                Assert.That(DbDataComparer.Compare(transaction, Stream("person\t\tid\nid\tname\n1\tamy\n\nperson\tid = 2\nid\n2\n3\n\nperson\tid < 3\tid DESC\n# a comment\nid\n2\n1\n"), null, notify), Is.False);
            }
            Assert.That(seen, Is.EqualTo(new[]
            {
                "3 person 1 name ann|amy",
                "4 person 2  2\tbob|",
                "8 person 2  |3",
            }));
        }

        // Error paths: a provider error names the line and table; an unknown variable throws; in
        // reader mode an extra row is reported in the header's columns.
        [Test]
        public void ComparerErrorPaths()
        {
            using (ICommonDbConnection connection = Open())
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    var error = Assert.Throws(Is.InstanceOf<System.Data.Common.DbException>(), () => DbDataComparer.Compare(transaction, Stream("# none\nmissing\nid\n"), null, null));
                    StringAssert.StartsWith("Reading the table \"missing\" at line 2 failed: ", error.Message);
                    Assert.Throws<VariableNotFoundException>(() => DbDataComparer.Compare(transaction, Stream("person\nname\n${nobody}\n"), new Dictionary<string, object>(), null));
                }

                string extra = null;
                using (ICommonDbDataReader reader = connection.CreateCommand("Turned").ExecuteReader())
                {
                    // The reader yields note, name, id, but the extra row reaches notify in the
                    // header's order, id then name.
                    Assert.That(DbDataComparer.Compare(reader, Stream("id\tname\n1\tann\n"), null, (line, table, row, field, actual, expected) =>
                    {
                        extra = (string)actual;
                        return true;
                    }), Is.False);
                }
                Assert.That(extra, Is.EqualTo("2\tbob"));
            }
        }

        private static ICommonDbConnection Open()
        {
            // The Fill statement inserts the two rows that every comparison here expects.
            ICommonDbConnection connection = Db.Open("stores", Text);
            connection.CreateCommand("Fill").ExecuteNonQuery();
            return connection;
        }

        private static Stream Stream(string text)
        {
            // Wraps the text's UTF-8 bytes in a fresh stream positioned at the start.
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        private static string Write(string name, string text)
        {
            string path = Db.File(name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
