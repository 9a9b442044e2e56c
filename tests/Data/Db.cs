namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System.IO;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Data;
    using NUnit.Framework;

    /// <summary>
    /// Template files that the data tests write for themselves, connections over them, and the
    /// tables of the test sites.
    /// </summary>
    internal static class Db
    {
        /// <summary>Returns the path of a file in the tests' own data folder.</summary>
        internal static string File(string name)
        {
            string folder = Path.Combine(TestContext.CurrentContext.WorkDirectory, "data");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Writes a template file and returns it through the template manager. A file that already
        /// holds the text is left alone: rewriting it makes the file monitor reload a template that
        /// may be in use, and a reload that reads the file half written finds no statements.
        /// </summary>
        internal static SqlTemplate Template(string name, string text)
        {
            string path = File(name + ".sql");
            if (!System.IO.File.Exists(path) || System.IO.File.ReadAllText(path) != text)
                System.IO.File.WriteAllText(path, text, new UTF8Encoding(false));
            return SqlTemplateManager.GetSqlTemplate(path);
        }

        /// <summary>Opens the connection "sqlite" over a written template and runs its Create statement.</summary>
        internal static ICommonDbConnection Open(string name, string text)
        {
            ICommonDbConnection connection = DataManager.CreateConnection("sqlite", Template(name, text));
            connection.CreateCommand("Create").ExecuteNonQuery();
            return connection;
        }

        /// <summary>Runs the CreateTables statement of a template over a configured connection.</summary>
        internal static void CreateTables(string connectionName, string templatePath)
        {
            using (ICommonDbConnection connection = DataManager.CreateConnection(connectionName, SqlTemplateManager.GetSqlTemplate(templatePath)))
            using (ICommonDbCommand command = connection.CreateCommand("CreateTables"))
                command.ExecuteNonQuery();
        }
    }
}
