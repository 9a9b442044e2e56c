namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using EvvaVik.ZalriNia.Framework.Test;
    using NUnit.Framework;

    [TestFixture]
    public class TraceListenerTest
    {
        // The source test.listeners (app.config) has an NUnitTraceListener to Error, a
        // CascadingTraceListener to the listener in the domain data, one to the shared listener
        // when no data names one, and a RedirectTraceListener to the Trace listeners.
        [Test]
        public void SourceListenersForwardTheEvent()
        {
            const string Event = "test.listeners Warning: 3 : hello";
            AppDomain.CurrentDomain.SetData("test.cascade", new Kept("data"));
            var trace = new Kept("trace");
            var error = new StringWriter();
            TextWriter testError = TestContext.Error;
            Trace.Listeners.Add(trace);
            TestContext.Error = error;
            try
            {
                new TraceSource("test.listeners").TraceEvent(TraceEventType.Warning, 3, "hello");
            }
            finally
            {
                TestContext.Error = testError;
                Trace.Listeners.Remove(trace);
            }
            Assert.That(error.ToString(), Is.EqualTo(Event + Environment.NewLine));
            Assert.That(Kept.Take("data"), Is.EqualTo(Event + "\n"));
            Assert.That(Kept.Take("test.kept"), Is.EqualTo(Event + "\n"));
            Assert.That(Kept.Take("trace"), Is.EqualTo(Event + "\r\n"));
        }

        // A failed Trace.Assert fails the test.
        [Test]
        public void FailedTraceAssertFailsTheTest()
        {
            var listener = new AssertionFailureDetectionTraceListener();
            Trace.Listeners.Insert(0, listener);
            try
            {
                var failure = Assert.Throws<AssertionException>(() => Trace.Assert(false, "broken", "detail"));
                Assert.That(failure.Message, Is.EqualTo("ASSERTION FAILED: broken" + Environment.NewLine + "detail"));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
