/*
 * Runs the service inside its debug dialog and drives that dialog from a WinForms timer. The
 * timer's ticks run on the dialog's own message loop, so each step can read and click buttons
 * while the blocking run call waits. Drive arms the timer, calls the run action, and counts a step
 * as done only when the step returns true; a step that returns false is tried again on the next
 * tick. Before each click, the tests wait on the worker's command queue, so commands reach the
 * worker one at a time and in the order the assertions expect.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvvaVik.ZalriNia.Framework.ServiceProcess;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.ServiceProcess
{
    /// <summary>
    /// Debug mode shows the service control dialog (an X display is needed: run under xvfb-run);
    /// a timer on the dialog's thread presses its buttons, each step once its condition holds.
    /// </summary>
    [TestFixture]
    public class ServiceControlDialogTest
    {
        static Button Find(Form form, string text)
        {
            // First throws if no button carries this exact text, so a renamed button fails the
            // step instead of yielding null.
            return form.Controls.OfType<Button>().First(button => button.Text == text);
        }

        /// <summary>
        /// Clicks only an enabled button and returns the Enabled state read after the click. A
        /// disabled button is left alone and the step returns false, to be tried on the next tick.
        /// </summary>
        static bool Click(Form form, string text)
        {
            var button = Find(form, text);
            if (button.Enabled)
            {
                button.PerformClick();
            }
            return button.Enabled;
        }

        static void Drive(Action run, params Func<Form, bool>[] steps)
        {
            var step = 0;
            var watch = Stopwatch.StartNew();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Ticks can come before the dialog opens or after it closes; with no open form
                    // the tick does nothing.
                    var form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                    if (form == null)
                    {
                        return;
                    }
                    // After 30 seconds the timer stops and the form is disposed so the run call
                    // can return; the step count then falls short and the final assertion fails.
                    if (watch.Elapsed > TimeSpan.FromSeconds(30))
                    {
                        timer.Stop();
                        form.Dispose();
                    }
                    else if (step < steps.Length && steps[step](form))
                    {
                        step++;
                    }
                };
                timer.Start();
                run();
            }
            Assert.That(step, Is.EqualTo(steps.Length), "steps done");
        }

        [Test]
        public void DebugModeRunsTheServiceFromTheDialog()
        {
            var program = new TestProgram();
            // Error is only a starting value that the run must overwrite, so just the value Run
            // returns can pass the Success check.
            var result = ServiceProgramResult.Error;
            // Start at once with the arguments; close the dialog when the service stops.
            Drive(() => result = program.Run("TestService", new[] { "debug", "-s", "-x", "--arguments=one two" }, new RecordingLogger()),
                form => Click(form, "Pause"),
                form => Click(form, "Continue"),
                form => program.Service.Commands.Count == 3 && Find(form, "Pause").Enabled && Click(form, "Custom command"),
                form => program.Service.Commands.Count == 4 && Find(form, "Pause").Enabled && Click(form, "Session change"),
                form => program.Service.Commands.Count == 5 && Find(form, "Pause").Enabled && Click(form, "Power event"),
                form => program.Service.Commands.Count == 6 && Find(form, "Pause").Enabled && Click(form, "Stop"));
            Assert.That(result, Is.EqualTo(ServiceProgramResult.Success));
            Assert.That(program.Service.Arguments, Is.EqualTo(new[] { "one", "two" }));
            Assert.That(program.Service.Commands, Is.EqualTo(new[] { "StartRequest", "PauseRequest", "ContinueRequest", "CustomCommandRequest:128", "SessionChangeRequest", "PowerEventRequest", "StopRequest" }));
        }

        [Test]
        public void ShutdownButtonEndsTheWorker()
        {
            var context = ServiceContext.Create(ServiceContextType.Application, "TestService", new RecordingLogger());
            TestService service = null;
            var exitCode = -1;
            Drive(() => exitCode = ServiceOperator.Run(context, c => service = new TestService(c, 0)),
                form => Click(form, "Start"),
                form => Click(form, "Shutdown"),
                form =>
                {
                    // Both the recorded ShutdownRequest and a re-enabled Start button are awaited
                    // before closing, so the worker has recorded the shutdown when the dialog
                    // goes.
                    if (service.Commands.Count != 2 || !Find(form, "Start").Enabled)
                    {
                        return false;
                    }
                    form.Close();
                    return true;
                });
            Assert.That(service.Commands, Is.EqualTo(new[] { "StartRequest", "ShutdownRequest" }));
            Assert.That(exitCode, Is.EqualTo(7));

            // The stopped service is no longer the context's: its stop is refused, not a null reference.
            var stop = typeof(ServiceContext).GetMethod("Stop", BindingFlags.Instance | BindingFlags.NonPublic);
            // Invoke wraps whatever the method throws in TargetInvocationException, so the refusal
            // is read from InnerException.
            Assert.That(Assert.Throws<TargetInvocationException>(() => stop.Invoke(context, null)).InnerException, Is.TypeOf<InvalidOperationException>());
        }
    }
}
