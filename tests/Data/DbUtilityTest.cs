/*
 * Checks the SQL dialect helpers that a connection's Utility gives for SQLite and for SQL Server.
 * They cover quoting names, parameter markers, LIKE escaping, identity statements, and rendering a
 * command with its parameters written inline. The SQLite case runs the SQL it builds; the SQL
 * Server case only compares strings, so it needs no server. Run passes any SQL text through the
 * template's ${Sql} block as a statement option.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using EvvaVik.ZalriNia.Framework.Data;
    using NUnit.Framework;

    [TestFixture]
    public class DbUtilityTest
    {
        [Test]
        public void SQLiteDialect()
        {
            // Run takes its whole text from a statement option, and Like declares backslash as its
            // escape character.
            SqlTemplate template = Db.Template("sqlite-dialect",
                "Create =\n    CREATE TABLE t (id INTEGER PRIMARY KEY AUTOINCREMENT, s TEXT)\n" +
                "Run = ${Sql}\n" +
                "Like = SELECT COUNT(*) FROM t WHERE s LIKE @p ESCAPE '\\'\n");
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            {
                ICommonDbUtility utility = connection.Utility;
                Assert.That(utility.EscapeTableName("t", "main"), Is.EqualTo("\"main\".\"t\""));
                Assert.That(utility.EscapeFieldName("s"), Is.EqualTo("\"s\""));
                // The escaped name gets the prefix P_, and the marker adds @.
                Assert.That(utility.CreateParameterMarker(utility.EscapeParameterName("id")), Is.EqualTo("@P_id"));
                // Each of _, % and \ gets a backslash in front of it.
                Assert.That(utility.EscapeLike("a_%\\"), Is.EqualTo("a\\_\\%\\\\"));
                // SQLite has no value to fetch before an insert, so this returns null.
                Assert.That(utility.GetNextSequenceValueForInsert("t", null), Is.Null);

                connection.CreateCommand("Create").ExecuteNonQuery();
                Run(connection, utility.GetResetSequenceValue("t", 10, null));
                object id = Run(connection, "INSERT INTO t (s) VALUES ('a_b'), ('axb'); " + utility.GetCurrentSequenceValueAfterInsert("t", null));
                Assert.That(id, Is.EqualTo(11L));

                // The escaped wild card matches only itself.
                ICommonDbCommand like = connection.CreateCommand("Like");
                // The pattern is "a\_%". It matches a_b, but not axb, because the underscore no
                // longer stands for any character.
                like.Parameters.Add("p", utility.EscapeLike("a_") + "%");
                Assert.That(like.ExecuteScalar(), Is.EqualTo(1L));
                // GetSqlStatement writes the parameter inline as a quoted literal.
                Assert.That(utility.GetSqlStatement(like), Is.EqualTo("SELECT COUNT(*) FROM t WHERE s LIKE 'a\\_%' ESCAPE '\\'"));
                Assert.That(utility.GetParameterLiterals(like)["p"], Is.EqualTo("'a\\_%'"));
            }
        }

        [Test]
        public void SqlServerDialectWithoutServer()
        {
            SqlTemplate template = Db.Template("sqlserver-dialect", "Pair = SELECT @a, @b\n");
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlserver", template))
            {
                ICommonDbUtility utility = connection.Utility;
                // SQL Server escapes %, _ and [ by putting each one in brackets.
                Assert.That(utility.EscapeLike("50%_[a"), Is.EqualTo("50[%][_][[]a"));
                // A ] inside a name is doubled before the whole name is bracketed.
                Assert.That(utility.EscapeTableName("a]b", "dbo"), Is.EqualTo("[dbo].[a]]b]"));
                Assert.That(utility.EscapeFieldName("f"), Is.EqualTo("[f]"));
                Assert.That(utility.CreateParameterMarker(utility.EscapeParameterName("id")), Is.EqualTo("@P_id"));
                Assert.That(utility.GetCurrentSequenceValueAfterInsert("t", "dbo"), Is.EqualTo("SELECT SCOPE_IDENTITY();"));
                StringAssert.Contains("DBCC CHECKIDENT ([dbo].[t], RESEED, 9);", utility.GetResetSequenceValue("t", 10, "dbo"));

                ICommonDbCommand command = connection.CreateCommand("Pair");
                command.Parameters.Add("a", 5);
                command.Parameters.Add("b", "O'x");
                // Each parameter becomes a DECLARE whose type follows its value. 5 gives INT and
                // the three-character string gives NVARCHAR(3), with its quote doubled.
                Assert.That(utility.GetSqlStatement(command), Is.EqualTo("DECLARE @a AS INT = 5; DECLARE @b AS NVARCHAR(3) = 'O''x'; SELECT @a, @b"));
                Assert.That(utility.GetParameterLiterals(command)["@b"], Is.EqualTo("'O''x'"));
            }
        }

        /// <summary>
        /// The value of the "Sql" option becomes the whole statement of the Run block.
        /// </summary>
        private static object Run(ICommonDbConnection connection, string sql)
        {
            return connection.CreateCommand("Run", new SqlStatementOption { { "Sql", sql } }).ExecuteScalar();
        }
    }
}
