/*
 * Checks how SQL templates load. It covers the file syntax (encoding directive, comments,
 * includes, zone variants and statements over several lines) and that a path always returns the
 * same cached template. It also covers reloading when the file changes, and templates read from
 * embedded resources and from classes of constants. SqlTemplateManager reloads file templates on a
 * monitor thread, so the reload test polls until the new text appears.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using EvvaVik.ZalriNia.Framework.Data;
    using NUnit.Framework;

    [TestFixture]
    public class SqlTemplateTest
    {
        [Test]
        public void FileTemplateSyntax()
        {
            string path = Db.File("syntax.sql");
            // The file is written in ISO-8859-1 and declares that encoding, so é only reads
            // correctly if the directive is honoured.
            File.WriteAllText(path,
                "@encoding ISO-8859-1\n" +
                "# comment\n" +
                "-- comment\n" +
                "/** a comment\n" +
                "    over lines **/\n" +
                "@include constants:EvvaVik.ZalriNia.Framework.Tests/EvvaVik.ZalriNia.Framework.Tests.Data.Constants\n" +
                "A =\n" +
                "    SELECT 1 /* note */\n" +
                "    -- dropped\n" +
                "        + 1, '\u00e9'\n" +
                "B:lite = SELECT 'lite'\n" +
                "B = SELECT 'plain' || ${Lit.Separator}\n", Encoding.GetEncoding("ISO-8859-1"));
            SqlTemplate template = SqlTemplateManager.GetSqlTemplate(path);

            // A pair comment inside SQL closes on its line and the statements after it are kept.
            Assert.That(template.GetSqlStatementBlock("A").Statement.Value, Is.EqualTo("SELECT 1 /* note */ + 1, '\u00e9'"));
            // Asking with the zone "lite" picks B:lite, and asking without a zone picks the plain
            // B.
            Assert.That(template.GetSqlStatementBlock("B", "lite").Statement.Value, Is.EqualTo("SELECT 'lite'"));
            // The block keeps the variable reference as written; it is expanded only when a
            // command is built.
            Assert.That(template.GetSqlStatementBlock("B").Statement.Value, Is.EqualTo("SELECT 'plain' || ${Lit.Separator}"));
            // An unknown block name gives null rather than an error.
            Assert.That(template.GetSqlStatementBlock("C"), Is.Null);
            // The manager caches templates by path.
            Assert.That(SqlTemplateManager.GetSqlTemplate(path), Is.SameAs(template));

            using (ICommonDbConnection connection = DataManager.CreateConnection("sqlite", template))
            {
                // Lit.Separator comes from the included constants as the literal ',', so the query
                // returns "plain,".
                Assert.That(connection.CreateCommand("B").ExecuteScalar(), Is.EqualTo("plain,"));
            }
        }

        [Test]
        public void FileTemplateReloadsWhenChanged()
        {
            SqlTemplate included = Db.Template("included", "I =\n    SELECT 'inc'\n");
            SqlTemplate template = Db.Template("reload", "@include included.sql\nA =\n    SELECT 1\n");
            int changes = 0;
            // The event is raised on the monitor's thread, so the counter is incremented
            // atomically.
            template.SqlTemplateChanged += (sender, e) => Interlocked.Increment(ref changes);
            // The monitor may still be reloading after the file's creation, which holds it open.
            for (int attempt = 0; ; attempt++)
            {
                // The write is retried every 50 ms; on the 51st failure the filter no longer
                // matches and the IOException ends the test.
                try
                {
                    File.WriteAllText(Db.File("reload.sql"), "@include included.sql\nA =\n    SELECT 2\n");
                    break;
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(50);
                }
            }

            // The file monitor reloads on its own thread.
            Stopwatch watch = Stopwatch.StartNew();
            // The test waits up to 10 seconds for the reload.
            while (Text(template, "A") != "SELECT 2" && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            Assert.That(Text(template, "A"), Is.EqualTo("SELECT 2"));
            Assert.That(changes, Is.GreaterThan(0));
            // The included template, which the manager holds, outlives the reload of the one that includes it.
            Assert.That(Text(template, "I"), Is.EqualTo("SELECT 'inc'"));
            // The included template keeps its own content after the reload.
            Assert.That(Text(included, "I"), Is.EqualTo("SELECT 'inc'"));
        }

        [Test]
        public void ResourceAndConstantsTemplates()
        {
            // The path after "resource:" names an assembly, then a resource in it.
            SqlTemplate resource = SqlTemplateManager.GetSqlTemplate("resource:EvvaVik.ZalriNia.Framework/EvvaVik.ZalriNia.Framework.Resources.Data.DbDataOperator.st");
            // A resource template keeps its variables unexpanded, like a file template.
            Assert.That(resource.GetSqlStatementBlock("Clear").Statement.Value, Is.EqualTo("DELETE FROM ${Clear_TableName}"));

            // Strings and chars are quoted SQL literals, booleans 1 and 0, numbers bare.
            SqlTemplate constants = SqlTemplateManager.GetSqlTemplate("constants:EvvaVik.ZalriNia.Framework.Tests/EvvaVik.ZalriNia.Framework.Tests.Data.Constants/p_");
            // The single quote inside the string is doubled in the SQL literal.
            Assert.That(constants.GetSqlStatementBlock("p_Lit.Name").Statement.Value, Is.EqualTo("'O''Brien'"));
            Assert.That(constants.GetSqlStatementBlock("p_Lit.Separator").Statement.Value, Is.EqualTo("','"));
            Assert.That(constants.GetSqlStatementBlock("p_Lit.Yes").Statement.Value, Is.EqualTo("1"));
            Assert.That(constants.GetSqlStatementBlock("p_Lit.Max").Statement.Value, Is.EqualTo("3"));

            // A missing resource throws, unless the caller asks for no errors.
            Assert.Throws<FileNotFoundException>(() => SqlTemplateManager.GetSqlTemplate("resource:EvvaVik.ZalriNia.Framework/NoSuch.st"));
            // With errors turned off, a template that finds no statements is returned, not null.
            Assert.That(SqlTemplateManager.GetSqlTemplate("resource:EvvaVik.ZalriNia.Framework/NoSuch.st", false).GetSqlStatementBlock("Clear"), Is.Null);
        }

        private static string Text(SqlTemplate template, string name)
        {
            // Returning null for a missing block lets the poll loop keep waiting while a reload is
            // still in progress.
            SqlStatementBlock block = template.GetSqlStatementBlock(name);
            return block != null ? block.Statement.Value : null;
        }
    }
}
