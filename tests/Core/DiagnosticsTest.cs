/*
 * Tests the diagnostics helpers against configuration the test process loads: a LoggingHelper
 * built from a named section, a rolling trace listener with an id filter from the
 * system.diagnostics section, a shared listener, and a multi-line trace formatter. Each test
 * captures output in memory or in a temporary folder. Process-wide state that a test changes, the
 * console writer and environment variables, is put back in finally blocks so later tests see the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.IO;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    [TestFixture]
    public class DiagnosticsTest
    {
        // The "test.log" logger of the diagnostics section writes to its TraceSource (switch Warning),
        // the event log and the console (warnings and errors to Out); CascadingLogger passes on; CollectPropertyValues.
        [Test]
        public void LoggingHelperFromSection()
        {
            var console = new StringWriter();
            var original = Console.Out;
            // The previous value is kept so the finally block can restore it, including null when
            // it was unset.
            var eventLogType = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            using (var folder = new TemporaryDirectory())
            {
                // Mono reads this variable to store event log entries as files in the given
                // folder, so it must be set before the logger is created.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder.Path);
                // Console output is redirected before any logging so the exact Warning and Error
                // lines can be compared below.
                Console.SetOut(console);
                try
                {
                    var logger = new LoggingHelper("test.log");
                    var trace = new StringWriter();
                    ((TraceSource)logger).Listeners.Add(new System.Diagnostics.TextWriterTraceListener(trace));
                    Assert.IsFalse(logger.DebugEnabled());
                    // Trace is named as a target, but the Warning switch still drops this
                    // Information event, as the DoesNotContain below checks.
                    logger.Information(LoggingTargets.Trace | LoggingTargets.Console, 1, "info");
                    logger.Warning(2, "warn {0}", 7);
                    var cascading = new CascadingLogger(logger);
                    // The exception's type and message must reach the trace text, so the cascading
                    // logger has to forward the exception and not only the message.
                    cascading.Error(3, "fail", new InvalidOperationException("inner"));
                    cascading.Debug(4, "never");
                    ((TraceSource)logger).Flush();

                    var traced = trace.ToString();
                    StringAssert.DoesNotContain("info", traced);
                    StringAssert.Contains("warn 7", traced);
                    StringAssert.Contains("System.InvalidOperationException: inner", traced);
                    StringAssert.DoesNotContain("never", traced);
                    // Only the Warning and Error lines reach the console, in call order; "info"
                    // and the Debug text are absent.
                    Assert.AreEqual("Warning: warn 7" + Environment.NewLine + "Error: fail" + Environment.NewLine, console.ToString());

                    // The cast exposes the event log, whose entries are read back from the folder
                    // set above.
                    var entries = ((EventLog)logger).Entries.Cast<EventLogEntry>().Select(e => e.Message).ToList();
                    CollectionAssert.Contains(entries, "warn 7");
                }
                finally
                {
                    Console.SetOut(original);
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", eventLogType);
                }
            }

            // CollectPropertyValues reports ParamName with an empty index and each Data entry with
            // its key as the index, while Message is not among the values.
            var exception = new ArgumentException("bad", "name");
            exception.Data["key"] = "value";
            var values = new List<string>();
            LoggingHelper.CollectPropertyValues(exception, (name, index, value) => values.Add(name + "[" + index + "]=" + value));
            CollectionAssert.Contains(values, "ParamName[]=name");
            CollectionAssert.Contains(values, "Data[key]=value");
            CollectionAssert.DoesNotContain(values, "Message[]=bad");
        }

        // The rolling listener of <system.diagnostics> (path from a variable, 100-byte threshold) goes on to trace-1.log, ...
        // Its TraceIdFilter "1000:1999,!1500" drops 1500 and 2000.
        [Test]
        public void RollingListenerFromConfiguration()
        {
            using (var folder = new TemporaryDirectory())
            {
                // The configured listener path reads this variable, so it must be set before the
                // TraceSource is created and builds its listeners.
                Environment.SetEnvironmentVariable("TEST_TRACE_DIR", folder.Path);
                var source = new TraceSource("test.trace");
                try
                {
                    // The filter rejects 1500 and 2000, so four events are written. Each is over
                    // 100 bytes, so every event after the first rolls to a new file, giving four
                    // files.
                    foreach (var id in new[] { 1000, 1500, 1001, 2000, 1002, 1003 })
                    {
                        source.TraceEvent(TraceEventType.Information, id, new string('x', 100) + id);
                        Thread.Sleep(20); // fileCheckInterval="0" checks the size once per tick
                    }
                }
                finally
                {
                    source.Close();
                    Environment.SetEnvironmentVariable("TEST_TRACE_DIR", null);
                }
                // Ordinal sorting puts "trace-1.log" before "trace.log" because '-' sorts before
                // '.'.
                var files = Directory.GetFiles(folder.Path).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                CollectionAssert.AreEqual(new[] { "trace-1.log", "trace-2.log", "trace-3.log", "trace.log" }, files);
                var all = string.Concat(files.Select(f => File.ReadAllText(Path.Combine(folder.Path, f))));
                StringAssert.Contains("test.trace Information: 1000 : ", all);
                StringAssert.Contains("x1003", all);
                StringAssert.DoesNotContain("x1500", all);
                StringAssert.DoesNotContain("x2000", all);
            }
        }

        // A shared listener from configuration, a malformed id filter, and multi-line trace text.
        [Test]
        public void SharedListenerFilterAndMultilineText()
        {
            // The listener is looked up by its configured name; an unknown name gives null rather
            // than an exception.
            var listener = DiagnosticsUtility.GetSharedListener("test.rolling");
            Assert.IsInstanceOf<Framework.Diagnostics.TextWriterTraceListener>(listener);
            Assert.IsInstanceOf<TraceIdFilter>(listener.Filter);
            Assert.IsNull(DiagnosticsUtility.GetSharedListener("missing"));

            // "x" is not a number, so the id range text is rejected at construction.
            Assert.Throws<ArgumentException>(() => new TraceIdFilter("1:x"));

            var builder = new MultilineTraceStringBuilder("SQL", 3, "run", true);
            builder.Append("text", "a\nb");
            builder.Append("p", 0, "long value", 4);
            // Every line, the header included, gets the "[SQL:3]" prefix. "a\nb" becomes two
            // labelled lines, and the 10-character value, cut to 4 characters, is followed by
            // "..." and its full length.
            Assert.AreEqual("[SQL:3] run\n[SQL:3] text: a\n[SQL:3] text: b\n[SQL:3] p[0]: long... (10 characters)", builder.ToString());
        }
    }
}
