/*
 * Shows how a template statement's variables and conditional blocks turn into command text. It
 * covers plain, braced and parenthesised references, and variables with defaults, alternates,
 * one-time use or a required value. It also covers blocks that depend on parameters, parameter
 * lists, the connection's zone and statement options, and blocks nested in other blocks.
 * CommandText is rebuilt from the current parameters, so adding a parameter changes the text of
 * the same command.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using EvvaVik.ZalriNia.Framework.Data;
    using NUnit.Framework;

    [TestFixture]
    public class SqlStatementBuildTest
    {
        [Test]
        public void VariablesBuildTheSql()
        {
            // The blocks x, y, z, once and cond serve as variables that Q refers to.
            SqlTemplate template = Db.Template("build",
                "x = 1\ny = 2\nz = 3\nonce = 4\ncond = @p + 1\n" +
                "Q =\n    SELECT $x + ${y} + $(z) AS a, ${once=1}${once=1} AS b, ${none:-7} AS c, '${x:+8}${none:+9}$$' AS d," +
                " $(cond:@p:0) AS e, COALESCE(0${@list|@p*|, |, |}) AS f, $(x:@p2:0)$(x:@+p2:0) AS g, $(x:@!p,p2:0) AS h\n");
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            using (ICommonDbCommand command = connection.CreateCommand("Q"))
            {
                // Traced without parameters: x, y and z give 1 + 2 + 3, and once is written only
                // one time. ${none:-7} falls back to 7, and ${x:+8} gives 8 because x is defined,
                // while ${none:+9} gives nothing. $$ is a single $, and e, the list and both parts
                // of g fall back or write nothing. h writes 1 because neither p nor p2 is set.
                Assert.That(command.CommandText, Is.EqualTo("SELECT 1 + 2 + 3 AS a, 4 AS b, 7 AS c, '8$' AS d, 0 AS e, COALESCE(0) AS f, 00 AS g, 1 AS h"));

                // A null value counts as set only with '+'; '!' writes the block when none is set.
                command.Parameters.Add("p2", null);
                command.Parameters.Add("p", 5);
                // With p2 null and p 5: e writes cond, and the list writes ", " before each
                // parameter matching p*. In g, @p2 gives 0 because a null counts as unset, while
                // @+p2 gives 1. h gives 0 because p is set.
                Assert.That(command.CommandText, Is.EqualTo("SELECT 1 + 2 + 3 AS a, 4 AS b, 7 AS c, '8$' AS d, @p + 1 AS e, COALESCE(0, @p2, @p) AS f, 01 AS g, 0 AS h"));
                using (ICommonDbDataReader reader = command.ExecuteReader())
                {
                    Assert.That(reader.Read(), Is.True);
                    // Executed with p = 5, the block @p + 1 evaluates to 6.
                    Assert.That(reader.GetInt64("e"), Is.EqualTo(6));
                }
            }
        }

        [Test]
        public void OptionsAndZoneChooseTheBlocks()
        {
            // x:lite is the variant of x for the zone "lite", and ${Where:-} is empty unless
            // something supplies Where.
            SqlTemplate template = Db.Template("zone", "x = 1\nx:lite = 2\nR =\n    SELECT $x FROM (SELECT 1 AS n) ${Where:-}\n");
            using (ICommonDbConnection plain = DataManager.CreateConnection("sqlite", template))
            using (ICommonDbConnection zoned = DataManager.CreateConnection("sqliteZone", template))
            {
                // The trailing space stays where Where expands to nothing.
                Assert.That(plain.CreateCommand("R").CommandText, Is.EqualTo("SELECT 1 FROM (SELECT 1 AS n) "));
                // The option x = 3 replaces the template's x when the command is built.
                Assert.That(plain.CreateCommand("R", new SqlStatementOption { { "x", "3" } }).ExecuteScalar(), Is.EqualTo(3L));

                // The connection's zone picks x:lite and its statement option adds Where.
                ICommonDbCommand command = zoned.CreateCommand("R");
                command.Parameters.Add("n", 1);
                // The sqliteZone setting has the zone "lite" and the statement option Where that
                // ConnectionTest reads.
                Assert.That(command.CommandText, Is.EqualTo("SELECT 2 FROM (SELECT 1 AS n) WHERE n = @n"));
                Assert.That(command.ExecuteScalar(), Is.EqualTo(2L));

                // A statement option wins over the connection's.
                command = zoned.CreateCommand("R", new SqlStatementOption { { "Where", "WHERE n = 2" } });
                // With WHERE n = 2 the inner row, whose n is 1, is filtered out, so the scalar is
                // null.
                Assert.That(command.ExecuteScalar(), Is.Null);
            }
        }

        [Test]
        public void MissingRequiredVariableThrows()
        {
            // ${x:?text} requires x and gives its text as the error message.
            SqlTemplate template = Db.Template("required", "Q =\n    SELECT ${x:?x is needed}\n");
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            {
                // The exception names the missing variable and carries the template's message.
                var error = Assert.Throws<VariableNotFoundException>(() => connection.CreateCommand("Q").ExecuteScalar());
                Assert.That(error.Name, Is.EqualTo("x"));
                StringAssert.Contains("x is needed", error.Message);
                Assert.That(connection.CreateCommand("Q", new SqlStatementOption { { "x", "1" } }).ExecuteScalar(), Is.EqualTo(1L));
            }
        }

        [Test]
        public void CommandTextFollowsParametersThroughNestedBlocks()
        {
            // Main writes Filter, and Filter writes Cond only when parameter p is present.
            SqlTemplate template = Db.Template("nested", "Main =\n    SELECT n FROM (SELECT 1 AS n) ${Filter:-}\nFilter = $(Cond:@p)\nCond = WHERE n = @p\n");
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            using (ICommonDbCommand command = connection.CreateCommand("Main"))
            {
                // Without p, the nested block writes nothing.
                Assert.That(command.CommandText, Is.EqualTo("SELECT n FROM (SELECT 1 AS n) "));
                command.Parameters.Add("p", 2);
                Assert.That(command.CommandText, Is.EqualTo("SELECT n FROM (SELECT 1 AS n) WHERE n = @p"));
                // The query selects a row whose n is 1, so p = 2 filters it out and the scalar is
                // null.
                Assert.That(command.ExecuteScalar(), Is.Null);
            }
        }
    }
}
