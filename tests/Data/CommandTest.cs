/*
 * The fixture runs the data layer against SQLite through statement templates. Each test writes
 * Text to its own template file with Db.Template or Db.Open, opens a configured connection
 * ("sqlite" or "sqliteZone") over that template, and names statements by their block names. The
 * four tests cover, in turn, parameters and readers, connection settings and trace output, the
 * exceptions raised on failure, and data adapters that fill and write back.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using EvvaVik.ZalriNia.Framework.Data;
    using EvvaVik.ZalriNia.Framework.Tests.Test;
    using NUnit.Framework;

    [TestFixture]
    public class CommandTest
    {
        private const string Text =
            "Create =\n    CREATE TABLE t (n INTEGER PRIMARY KEY, s TEXT)\n" +
            "Insert =\n    INSERT INTO t (n, s) VALUES (@n, @s)\n" +
            "Select =\n    SELECT n, s FROM t ORDER BY n\n" +
            "Count = SELECT COUNT(*) FROM t\n" +
            "Slow = SELECT 1\n" +
            "IsNull = SELECT @s IS NULL\n" +
            "Bad = INSERT INTO nosuch VALUES (@n, @s)\n";

        [Test]
        public void CommandsRunThroughTheTemplate()
        {
            // The name "command" gives the file command.sql in the tests' data folder.
            SqlTemplate template = Db.Template("command", Text);
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            {
                connection.CreateCommand("Create").ExecuteNonQuery();
                // This overload names the template explicitly, while Create above resolves through
                // the connection's own template.
                ICommonDbCommand insert = connection.CreateCommand(template, "Insert");
                insert.Parameters.Add("n", 1);
                insert.Parameters.Add("s", "a");
                // ExecuteNonQuery returns the number of affected rows, one per insert.
                Assert.That(insert.ExecuteNonQuery(), Is.EqualTo(1));
                // The command is reused: n is changed in place, and s is replaced by a new
                // parameter holding null, so the second row is (2, NULL).
                insert.Parameters["n"].Value = 2;
                ICommonDbParameter s = insert.CreateParameter();
                s.ParameterName = "s";
                s.Value = null;
                insert.Parameters["s"] = s;
                Assert.That(insert.ExecuteNonQuery(), Is.EqualTo(1));
                // SQLite returns COUNT(*) as a 64-bit integer, hence 2L rather than 2.
                Assert.That(connection.CreateCommand(new SqlStatement(template, "Count")).ExecuteScalar(), Is.EqualTo(2L));
                // The parameter collection enumerates the same items whether read as a generic
                // list or as a non-generic ICollection.
                Assert.That(new List<ICommonDbParameter>(insert.Parameters), Is.EqualTo(insert.Parameters));
                Assert.That(new ArrayList((ICollection)insert.Parameters), Is.EqualTo(insert.Parameters));

                // Select orders by n, so the reader returns row 1 and then row 2.
                ICommonDbCommand select = connection.CreateCommand("Select", SqlStatementOption.Empty);
                var sources = new List<string>();
                select.CommandExecuting += (sender, e) => sources.Add(e.SourceName);
                using (ICommonDbDataReader reader = select.ExecuteReader())
                {
                    Assert.That(reader.Read(), Is.True);
                    Assert.That(reader.GetInt32("n"), Is.EqualTo(1));
                    Assert.That(reader.GetString("s"), Is.EqualTo("a"));
                    Assert.That(reader.Read(), Is.True);
                    // Row 2 holds NULL in s, so this overload returns the given default "none";
                    // column 1 is that same s, so the nullable default comes back null.
                    Assert.That(reader.GetString("s", "none"), Is.EqualTo("none"));
                    Assert.That(reader.GetInt32(1, (int?)null), Is.Null);
                }
                // Only one CommandExecuting event is expected, raised for ExecuteReader.
                Assert.That(sources, Is.EqualTo(new[] { "ExecuteReader" }));
            }
        }

        [Test]
        public void SettingsAndTraceApplyToCommands()
        {
            SqlTemplate template = Db.Template("command-settings", Text);
            using (ICommonDbConnection plain = DataManager.CreateConnection("sqlite", template))
            using (ICommonDbConnection zoned = DataManager.CreateConnection("sqliteZone", template))
            {
                // The test expects the timeout configured for the Slow statement to reach the
                // command as 7.
                Assert.That(plain.CreateCommand("Slow").CommandTimeout, Is.EqualTo(7));

                ICommonDbCommand command = plain.CreateCommand("IsNull");
                command.Parameters.Add("s", string.Empty);
                // On the plain connection the empty string is sent as text, so @s IS NULL gives 0.
                Assert.That(command.ExecuteScalar(), Is.EqualTo(0L));

                // EmptyToNull sends the empty text as NULL; the trace shows it with its time.
                command = zoned.CreateCommand("IsNull");
                command.Parameters.Add("s", string.Empty);
                // This first Take discards earlier dataLog text, so the later Take holds only this
                // command's trace.
                Kept.Take("dataLog");
                Assert.That(command.ExecuteScalar(), Is.EqualTo(1L));
                string log = Kept.Take("dataLog");
                // The trace shows the parameter written into the command text as NULL.
                StringAssert.Contains("CommandText: SELECT NULL IS NULL", log);
                StringAssert.Contains("Command finished", log);
                StringAssert.Contains("Time: ", log);
            }
        }

        [Test]
        public void FailuresCarryTheStatementAndParameters()
        {
            SqlTemplate template = Db.Template("command-failure", Text);
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            {
                // Bad inserts into a table that does not exist, so SQLite throws and the framework
                // wraps the error.
                ICommonDbCommand command = connection.CreateCommand("Bad");
                command.Parameters.Add("n", 1);
                command.Parameters.Add("s", "O'x");
                var error = Assert.Throws<SqlStatementCommandException>(() => command.ExecuteNonQuery());
                Assert.That(error.InnerException, Is.InstanceOf<SQLiteException>());
                Assert.That(error.SqlStatementIdentity.Name, Is.EqualTo("Bad"));
                // Parameter values are recorded as SQL literal text: the number 1 as "1", and the
                // string O'x quoted with its quote doubled, as 'O''x'.
                Assert.That(error.Parameters["n"], Is.EqualTo("1"));
                Assert.That(error.Parameters["s"], Is.EqualTo("'O''x'"));

                // A block name missing from the template fails with its own exception, which
                // carries that name.
                var missing = Assert.Throws<SqlStatementBlockNotFoundException>(() => connection.CreateCommand("Nope").ExecuteScalar());
                Assert.That(missing.Name, Is.EqualTo("Nope"));
            }
        }

        [Test]
        public void AdaptersFillAndUpdate()
        {
            // Db.Open has already run Create, so table t exists before the insert.
            using (ICommonDbConnection connection = Db.Open("adapter", Text))
            {
                ICommonDbCommand insert = connection.CreateCommand("Insert");
                insert.Parameters.Add("n", 1);
                insert.Parameters.Add("s", "a");
                insert.ExecuteNonQuery();

                ICommonDbDataAdapter adapter = connection.CreateAdapter("Select");
                var schema = new DataSet();
                // FillSchema reads only structure: no rows, plus the primary key n taken from the
                // table.
                adapter.FillSchema(schema, SchemaType.Source);
                Assert.That(schema.Tables[0].Rows.Count, Is.EqualTo(0));
                Assert.That(schema.Tables[0].PrimaryKey[0].ColumnName, Is.EqualTo("n"));
                var set = new DataSet();
                // Fill returns the number of rows loaded, here the single inserted row, for a
                // DataSet and a DataTable alike.
                Assert.That(adapter.Fill(set), Is.EqualTo(1));
                var table = new DataTable();
                Assert.That(adapter.Fill(table), Is.EqualTo(1));

                // The native adapter's command builder writes the changes back.
                using (new SQLiteCommandBuilder((SQLiteDataAdapter)adapter.NativeDbDataAdapter))
                {
                    table.Rows[0]["s"] = "b";
                    table.Rows.Add(2, "c");
                    // One modified row plus one added row makes 2 updated rows.
                    Assert.That(adapter.Update(table), Is.EqualTo(2));
                }
                Assert.That(connection.CreateCommand("Count").ExecuteScalar(), Is.EqualTo(2L));
                // Clearing and refilling reloads from the database, which shows that the change to
                // row 1 was stored.
                set.Clear();
                adapter.Fill(set);
                Assert.That(set.Tables[0].Rows[0]["s"], Is.EqualTo("b"));
            }
        }
    }
}
