namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using EvvaVik.ZalriNia.Framework.Data;
    using NUnit.Framework;

    [TestFixture]
    public class SmokeTest
    {
        [Test]
        public void Smoke()
        {
            using (ICommonDbConnection c = DataManager.CreateConnection("sqlite"))
            using (ICommonDbCommand cmd = c.CreateCommand(new SqlStatement(Tpl(), "A")))
            {
                Assert.That(cmd.ExecuteScalar(), Is.EqualTo(2L));
            }
        }

        static SqlTemplate Tpl()
        {
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, "A =\n    SELECT 1 + 1\n");
            return SqlTemplateManager.GetSqlTemplate(path);
        }
    }
}
