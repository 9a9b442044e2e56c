/*
 * Runs the Closure Compiler build task, using a jar at a fixed system path. It runs once on a
 * valid script and once on a broken one. Each test gets a fresh temporary directory, which
 * TearDown disposes. A RecordingBuildEngine captures what the task logs, so the test can check
 * where a parse error is reported.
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
    public class ClosureCompilerTest
    {
        private TemporaryDirectory dir;

        [SetUp]
        public void SetUp()
        {
            this.dir = new TemporaryDirectory();
        }

        [TearDown]
        public void TearDown()
        {
            this.dir.Dispose();
        }

        [Test]
        public void MinifiesAndReportsErrorsWithTheirPlace()
        {
            string good = Path.Combine(this.dir.Path, "good.js");
            string bad = Path.Combine(this.dir.Path, "bad.js");
            // The local variable text gives the minifier something to inline and the parameter
            // name something to shorten.
            File.WriteAllText(good, "function greet(name) {\n    var text = \"Hello, \" + name;\n    return text;\n}\n");
            File.WriteAllText(bad, "function f() {\n    var x = ;\n}\n");
            var engine = new RecordingBuildEngine();
            var task = new ClosureCompiler
            {
                BuildEngine = engine,
                Jar = new TaskItem("/usr/share/java/closure-compiler.jar"),
                Sources = new ITaskItem[] { new TaskItem(good) },
                Outputs = new ITaskItem[] { new TaskItem(Path.Combine(this.dir.Path, "out/good.min.js")) },
            };
            // The failure message joins the logged errors, so a missing jar or compiler fault
            // shows up in the assertion text.
            Assert.That(task.Execute(), Is.True, string.Join("\n", engine.Errors.Select(e => e.Message)));
            // The expected output has name renamed to a and the local folded into the return.
            Assert.That(File.ReadAllText(Path.Combine(this.dir.Path, "out/good.min.js")), Does.Contain("function greet(a){return\"Hello, \"+a}"));
            // A source map is expected beside the output, named with .map in place of .js.
            Assert.That(File.Exists(Path.Combine(this.dir.Path, "out/good.min.map")), Is.True);

            // The same task object is reused, so only its inputs and outputs change for the second
            // run.
            task.Sources = new ITaskItem[] { new TaskItem(bad) };
            task.Outputs = new ITaskItem[] { new TaskItem(Path.Combine(this.dir.Path, "out/bad.min.js")) };
            Assert.That(task.Execute(), Is.False);
            BuildErrorEventArgs error = engine.Errors.First();
            // Column 13 is the semicolon: four spaces plus the eight characters of "var x = " take
            // columns 1 to 12.
            Assert.That(new[] { error.File, error.LineNumber.ToString(), error.ColumnNumber.ToString() }, Is.EqualTo(new[] { bad, "2", "13" }));
            StringAssert.Contains("Parse error", error.Message);
            // A failed compile must leave no output file behind.
            Assert.That(File.Exists(Path.Combine(this.dir.Path, "out/bad.min.js")), Is.False);
        }
    }
}
