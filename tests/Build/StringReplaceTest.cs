/*
 * Tests the StringReplace task. Each old value is replaced by the new value at the same index in
 * every source spec, and item metadata carries over to the outputs. Lists of unequal length fail
 * with a logged error that gives both counts.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Build
{
    using System.Linq;
    using EvvaVik.ZalriNia.Framework.Build;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using NUnit.Framework;

    [TestFixture]
    public class StringReplaceTest
    {
        [Test]
        public void ReplacesSpecsAndRefusesUnequalCounts()
        {
            var engine = new RecordingBuildEngine();
            var source = new TaskItem("src/app.js");
            source.SetMetadata("Kind", "script");
            var task = new StringReplace
            {
                BuildEngine = engine,
                Sources = new ITaskItem[] { source },
                OldValues = new ITaskItem[] { new TaskItem("src/"), new TaskItem(".js") },
                NewValues = new ITaskItem[] { new TaskItem("bin/"), new TaskItem(".min.js") },
            };
            Assert.That(task.Execute(), Is.True);
            // Pairs apply in order: src/app.js becomes bin/app.js, then bin/app.min.js.
            Assert.That(task.Outputs.Single().ItemSpec, Is.EqualTo("bin/app.min.js"));
            Assert.That(task.Outputs.Single().GetMetadata("Kind"), Is.EqualTo("script"));

            task.NewValues = new ITaskItem[] { new TaskItem("bin/") };
            // Two old values against one new value make Execute return false instead of replacing.
            Assert.That(task.Execute(), Is.False);
            Assert.That(engine.Errors.Single().Message, Is.EqualTo("The number of 'OldValues' (2 items) and 'NewValues' (1 items) must be equal."));
        }
    }
}
