/*
 * Drives TestService through its IService interface with no host or dialog. Each test calls the
 * start, pause, continue, custom, power and stop methods directly, then reads the commands the
 * worker recorded and the event ids the RecordingLogger kept. The third case runs TestProgram
 * without a command line, so it takes the ServiceBase path instead of the debug dialog, and then
 * starts by hand the service that path created.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using EvvaVik.ZalriNia.Framework.ServiceProcess;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.ServiceProcess
{
    [TestFixture]
    public class ServiceTest
    {
        [Test]
        public void CommandsReachTheWorker()
        {
            var logger = new RecordingLogger();
            var service = new TestService(ServiceContext.Create(ServiceContextType.Application, "TestService", logger), 0);
            IService target = service;
            target.OnStart(new[] { "one", "two" });
            target.OnPause();
            target.OnContinue();
            target.OnCustomCommand(200);
            // The worker answers power events with ServiceCommandResponse(false), which comes back
            // here as the false result.
            Assert.That(target.OnPowerEvent(PowerBroadcastStatus.QuerySuspend), Is.False);
            target.OnStop();
            Assert.That(service.Arguments, Is.EqualTo(new[] { "one", "two" }));
            Assert.That(service.Commands, Is.EqualTo(new[] { "StartRequest", "PauseRequest", "ContinueRequest", "CustomCommandRequest:200", "PowerEventRequest", "StopRequest" }));
            // The worker's exit code 7 is reported by the stop (4313: stopped with an exit code).
            Assert.That(logger.Ids, Does.Contain(4313));

            // A stopped service takes no more commands, and its worker cannot start again.
            target.OnPause();
            Assert.That(service.Commands.Count, Is.EqualTo(6));
            // The exception is matched by its type name only.
            Assert.That(Assert.Catch(() => target.OnStart(new string[0])).GetType().Name, Is.EqualTo("CannotStartException"));
        }

        [Test]
        public void StartNotAnsweredFails()
        {
            var logger = new RecordingLogger();
            IService target = new TestService(ServiceContext.Create(ServiceContextType.Application, "TestService", logger), 1);
            // Mode 1 returns 3 before reading the start command, so OnStart gets no answer and
            // throws.
            Assert.That(Assert.Catch(() => target.OnStart(new string[0])).GetType().Name, Is.EqualTo("CannotStartException"));
            Assert.That(logger.Ids, Does.Contain(4309).And.Not.Contain(4302));
        }

        [Test]
        public void ServiceModeStopsTheHostWhenTheWorkerEnds()
        {
            var program = new TestProgram { Mode = 2 };
            var logger = new RecordingLogger();
            // Outside mono-service ServiceBase.Run only prints a hint and returns.
            Assert.That(program.Run("TestService", new string[0], logger), Is.EqualTo(ServiceProgramResult.Success));
            IService target = program.Service;
            Assert.That(target.Context.ServiceContextName, Is.EqualTo("TestService"));
            target.OnStart(new[] { "one" });
            // The worker ends by itself with 5; the host's stop then reaches the service's OnStop.
            Assert.That(logger.WaitFor(4313), Is.True);
            // Only StartRequest is recorded, because the mode 2 worker returned 5 right after
            // answering the start and read no further commands.
            Assert.That(program.Service.Commands, Is.EqualTo(new[] { "StartRequest" }));
        }
    }
}
