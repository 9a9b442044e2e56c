/*
 * Runs the JSLint4Java build task on a two-line script with the --undef option. It checks that the
 * single finding is logged as a build warning, not an error. The warning text has the form
 * jslint:path:line:column:message.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Build
{
    using System.IO;
    using System.Linq;
    using EvvaVik.ZalriNia.Framework.Build;
    using EvvaVik.ZalriNia.Framework.IO;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using NUnit.Framework;

    [TestFixture]
    public class JSLint4JavaTest
    {
        [Test]
        public void ReportsAFindingAsAWarning()
        {
            // The test project's build puts the jslint4java stand-in (stubs/jslint4java) into its bin/.
            string jar = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../../../stubs/jslint4java/bin/jslint4java.jar"));
            // The temporary file is removed when the using block ends.
            using (var file = new TemporaryFile())
            {
                string source = file.Path;
                File.WriteAllText(source, "var a = 1;\ncount = a;\n");
                var engine = new RecordingBuildEngine();
                var task = new JSLint4Java
                {
                    BuildEngine = engine,
                    Jar = new TaskItem(jar),
                    Options = "--undef",
                    Sources = new ITaskItem[] { new TaskItem(source) },
                };
                // Execute still returns true, because the finding is logged as a warning and not
                // as an error.
                Assert.That(task.Execute(), Is.True, string.Join("\n", engine.Errors.Select(e => e.Message)));
                Assert.That(engine.Warnings.Select(w => w.Message), Is.EqualTo(new[] { "jslint:" + source + ":2:1:'count' is not defined." }));
            }
        }
    }
}
