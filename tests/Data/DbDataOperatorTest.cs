/*
 * Exercises the bean mapper DbDataOperator against the SQLite table item. It covers inserting with
 * the identity written back, filling by key or from a prefixed reader, updating, and updating or
 * deleting by example. It also covers reading all rows, resetting the identity sequence and
 * importing a tab-separated data file. Each test opens its own template through Db.Open, which
 * runs Create, and works inside a transaction that is disposed without a commit. The nested Item
 * bean maps to the table through its attributes.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Data;
    using NUnit.Framework;

    [TestFixture]
    public class DbDataOperatorTest
    {
        /// <summary>
        /// AUTOINCREMENT gives SQLite a sqlite_sequence row for item, which ResetSequence and
        /// Import reset. The column default 'x' applies only when an insert omits note.
        /// </summary>
        private const string Text =
            "Create =\n    CREATE TABLE item (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, note TEXT DEFAULT 'x')\n" +
            "Seed =\n    INSERT INTO item (name) VALUES ('s1'), ('s2'), ('s3')\n" +
            "All =\n    SELECT * FROM item ORDER BY id\n" +
            "Prefixed =\n    SELECT id, name AS p_Name FROM item WHERE id = 2\n";

        [Test]
        public void BeansAreReadAndWritten()
        {
            using (ICommonDbConnection connection = Db.Open("orm", Text))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                var a = new Item { Name = "a" };
                // Insert writes the generated identity back into the bean's Id.
                DbDataOperator.Insert(transaction, a);
                var b = new Item { Name = "b", Note = DbValue.DbDefault };
                DbDataOperator.Insert(transaction, b);
                // In a fresh table the two inserts get ids 1 and 2.
                Assert.That(new[] { a.Id, b.Id }, Is.EqualTo(new long?[] { 1, 2 }));

                var read = new Item { Id = 2 };
                // Fill looks up the row by the bean's primary key and returns false when none
                // matches, as for Id 9.
                Assert.That(DbDataOperator.Fill(transaction, read), Is.True);
                Assert.That(new[] { read.Name, read.Note }, Is.EqualTo(new[] { "b", "none" }));
                Assert.That(DbDataOperator.Fill(transaction, new Item { Id = 9 }), Is.False);
                // With a prefix, the columns named prefix + property name fill the bean.
                using (ICommonDbDataReader reader = transaction.CreateCommand("Prefixed").ExecuteReader())
                {
                    reader.Read();
                    // The query aliases name as p_Name, so the prefix "p_" maps that column to
                    // Name.
                    Assert.That(DbDataOperator.Fill(reader, "p_", new Item()).Name, Is.EqualTo("b"));
                }

                a.Name = "a2";
                // DbNull writes SQL NULL. A plain null would be skipped, because the bean is not
                // strict.
                a.Note = DbValue.DbNull;
                DbDataOperator.Update(transaction, a);
                // The first bean holds the values to set and the second is the example. Only Name
                // = "b" is set in the example, so one row matches and the count is 1.
                Assert.That(DbDataOperator.UpdateAll(transaction, new Item { Note = "n" }, new Item { Name = "b" }), Is.EqualTo(1));
                IList<Item> all = DbDataOperator.ReadAll<Item>(transaction.CreateCommand("All"));
                // a2's note was set to NULL and reads back as null, which is why its entry ends
                // with "/".
                Assert.That(all.Select(item => item.Name + "/" + item.Note), Is.EqualTo(new[] { "a2/", "b/n" }));

                DbDataOperator.Delete(transaction, a);
                // An example with no fields set matches every remaining row; after a is deleted
                // only b is left, so 1 row goes.
                Assert.That(DbDataOperator.DeleteAll(transaction, new Item()), Is.EqualTo(1));
                DbDataOperator.ResetSequence(transaction, "item");
                var c = new Item { Name = "c" };
                DbDataOperator.Insert(transaction, c);
                // With the table empty and its sequence reset, the next identity is 1 again.
                Assert.That(c.Id, Is.EqualTo(1));
            }
        }

        [Test]
        public void UpdateOfMissingRowThrows()
        {
            using (ICommonDbConnection connection = Db.Open("orm-missing", Text))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                // No row has Id 9, so the update affects 0 rows, and the exception's message gives
                // that count.
                var error = Assert.Throws<UnexpectedAffectedRowsException>(() => DbDataOperator.Update(transaction, new Item { Id = 9, Name = "x" }));
                StringAssert.Contains("but 0 rows", error.Message);
            }
        }

        [Test]
        public void ImportReplacesTheTableAndResetsItsIdentity()
        {
            // The file begins with a comment, then the table name and a header of column names.
            // The header's "(memo)" column is not stored. ${v} is filled from the variables, a
            // quoted value keeps its space, and a back-quoted value is run as SQL. The {{{ }}}
            // block runs its statement with variables applied.
            const string Data =
                "# test data\n" +
                "item\n" +
                "NAME\tNOTE\t(memo)\n" +
                "a\t${v}\tignored\n" +
                "\"b c\"\t`SELECT upper('q')`\n" +
                "\n" +
                "{{{\n" +
                "INSERT INTO item (name) VALUES ('${v}')\n" +
                "}}}\n";
            using (ICommonDbConnection connection = Db.Open("import", Text))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                transaction.CreateCommand("Seed").ExecuteNonQuery();
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Data)))
                {
                    // The result 3 matches the three rows the table holds afterwards.
                    Assert.That(DbDataOperator.Import(transaction, stream, new Dictionary<string, object> { { "v", "vv" } }), Is.EqualTo(3));
                }
                IList<Item> all = DbDataOperator.ReadAll<Item>(transaction.CreateCommand("All"));
                // The row inserted by the raw block names no note, so it takes the column default
                // 'x'.
                Assert.That(all.Select(item => item.Id + ":" + item.Name + "/" + item.Note), Is.EqualTo(new[] { "1:a/vv", "2:b c/Q", "3:vv/x" }));
            }
        }

        // Without an AUTOINCREMENT table SQLite has no sqlite_sequence, and no sequence to reset.
        [Test]
        public void ImportResetsNothingWithoutAnAutoincrementTable()
        {
            using (ICommonDbConnection connection = Db.Open("import-plain", "Create =\n    CREATE TABLE note (id INTEGER PRIMARY KEY, text TEXT)\n"))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("note\nTEXT\na\n")))
            {
                // The import succeeds and counts its single row, even though the table has no
                // sequence.
                Assert.That(DbDataOperator.Import(transaction, stream), Is.EqualTo(1));
            }
        }

        // Not strict: a null field is not set, so example beans name only the fields they hold.
        [DbTable("item", Strict = false)]
        public class Item
        {
            /// <summary>
            /// This field gives the schema "main" for the table.
            /// </summary>
            [DbSchema]
            public string Schema = "main";

            /// <summary>
            /// Id is nullable, so it stays null until an insert fills in the identity.
            /// </summary>
            [DbField(IsPrimaryField = true, IsIdentity = true)]
            public long? Id { get; set; }

            [DbField]
            public string Name { get; set; }

            /// <summary>
            /// This expression is written in place of a value whenever Note holds
            /// DbValue.DbDefault.
            /// </summary>
            [DbField(DefaultExpression = "'none'")]
            public object Note { get; set; }
        }
    }
}
