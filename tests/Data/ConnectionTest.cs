/*
 * Checks what DataManager reads from configuration: its providers, its diagnostic mode and its
 * named connection settings. It also checks creating a SQLite connection over a file, refusing an
 * unknown name, logging a failed open without its password, and routing SQLite errors to
 * InfoMessage handlers. Kept.Take("dataLog") is called once to empty the captured log before an
 * action and again to read what that action wrote.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System;
    using System.Data.Common;
    using System.Linq;
    using EvvaVik.ZalriNia.Framework.Data;
    using EvvaVik.ZalriNia.Framework.Data.SQLite;
    using EvvaVik.ZalriNia.Framework.Data.Sql;
    using EvvaVik.ZalriNia.Framework.Tests.Test;
    using NUnit.Framework;

    [TestFixture]
    public class ConnectionTest
    {
        [Test]
        public void ConnectionsComeFromConfiguration()
        {
            // Providers are looked up by their invariant provider name.
            Assert.That(DataManager.CommonDbProviders["System.Data.SQLite"], Is.InstanceOf<SQLiteProvider>());
            Assert.That(DataManager.CommonDbProviders["System.Data.SqlClient"], Is.InstanceOf<SqlProvider>());
            Assert.That(DataManager.DiagnosticMode, Is.True);

            // The framework's keys are taken out of what the driver gets.
            ConnectionSetting zone = DataManager.ConnectionSettings["sqliteZone"];
            // Only the driver's part stays in ConnectionString. The zone, EmptyToNull and the
            // statement options become separate properties of the setting.
            Assert.That(zone.ConnectionString, Is.EqualTo("data source=:memory:"));
            Assert.That(zone.Zone, Is.EqualTo("lite"));
            Assert.That(zone.EmptyToNull, Is.True);
            // This single statement option supplies the Where variable that SqlStatementBuildTest
            // expects from the sqliteZone connection.
            Assert.That(zone.StatementOption.Single().Statement.Value, Is.EqualTo("WHERE n = @n"));
            var server = (SqlConnectionSetting)DataManager.ConnectionSettings["sqlserver"];
            Assert.That(server.ProviderSettings["ZalriNia SqlClient DateTime2"], Is.EqualTo("true"));
            Assert.That(server.UseDateTime2, Is.True);
            Assert.That(server.ConnectionString, Does.Not.Contain("ZalriNia"));

            string file = Db.File("connection.db");
            // Deleting the file first lets the later Exists check prove that opening the
            // connection created it.
            System.IO.File.Delete(file);
            SqlTemplate template = Db.Template("connection", "Count =\n    SELECT COUNT(*) FROM sqlite_master\n");
            // This overload replaces the configured connection string of "sqlite" and binds the
            // connection to the given template.
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", "Data Source=" + file, template))
            {
                Assert.That(connection, Is.InstanceOf<SQLiteConnection>());
                // A new database has no schema entries, so the count is 0, which SQLite returns as
                // a long.
                Assert.That(connection.CreateCommand("Count").ExecuteScalar(), Is.EqualTo(0L));
            }
            Assert.That(System.IO.File.Exists(file), Is.True);
        }

        [Test]
        public void UnknownConnectionNameIsRefused()
        {
            // The ArgumentException names the parameter "name" and quotes the unknown setting name
            // in its message.
            var error = Assert.Throws<ArgumentException>(() => DataManager.CreateConnection("nosuch"));
            Assert.That(error.ParamName, Is.EqualTo("name"));
            StringAssert.Contains("'nosuch'", error.Message);
        }

        [Test]
        public void OpenFailureIsLoggedWithoutPassword()
        {
            // Taking the log here discards earlier entries, so the later read holds only this
            // open's messages.
            Kept.Take("dataLog");
            // FailIfMissing=True makes opening a missing file fail. The password is present only
            // so the test can check that the log leaves it out.
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", "Data Source=/nonexistent/x.db;FailIfMissing=True;Password=secret", null))
            {
                // Any DbException subtype satisfies the assert.
                Assert.Throws(Is.InstanceOf<DbException>(), () => connection.Open());
            }
            // In diagnostic mode the log names the setting and gives the connection string.
            string log = Kept.Take("dataLog");
            StringAssert.Contains("Could not open the connection 'sqlite'", log);
            StringAssert.Contains("/nonexistent/x.db", log);
            // The log gives the connection string's path, but not the password value.
            StringAssert.DoesNotContain("secret", log);
        }

        [Test]
        public void InfoMessagesComeFromTheSQLiteLog()
        {
            SqlTemplate template = Db.Template("info", "Bad =\n    SELECT * FROM nosuch\n");
            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            {
                string message = null;
                // The handler records SQLite's error number and text.
                InfoMessageEventHandler handler = (sender, e) => message = e.Number + " " + e.Message;
                connection.InfoMessage += handler;
                // The error still reaches the caller as SqlStatementCommandException; the
                // InfoMessage event is raised in addition to it.
                Assert.Throws<SqlStatementCommandException>(() => connection.CreateCommand("Bad").ExecuteScalar());
                // 1 is SQLite's generic error code, and it comes first, ahead of the message.
                StringAssert.StartsWith("1 no such table: nosuch", message);

                connection.InfoMessage -= handler;
                message = null;
                Assert.Throws<SqlStatementCommandException>(() => connection.CreateCommand("Bad").ExecuteScalar());
                // After the handler is removed, the same failure no longer reaches it.
                Assert.That(message, Is.Null);
            }
        }
    }
}
