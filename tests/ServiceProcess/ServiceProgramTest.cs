/*
 * Runs TestProgram through a generated console executable whose entry point only forwards its
 * arguments to the static Main here. CreateProgram saves that executable into a temporary
 * directory and creates one application domain that shares the test's base directory and
 * configuration file. Each Run executes the executable in that domain; Main, running inside it,
 * captures console output in a StringWriter and hands it back through the domain's data slot
 * "output". The entry assembly the program sees is therefore the generated executable, whose name
 * appears in the usage text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.ServiceProcess;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.ServiceProcess
{
    /// <summary>
    /// The usage text and the installer take the program's path from the entry assembly, which
    /// the test host lacks: the program runs as a small generated executable in its own domain.
    /// </summary>
    [TestFixture]
    public class ServiceProgramTest
    {
        TemporaryDirectory directory;
        string executable;
        AppDomain domain;

        /// <summary>
        /// Runs inside the second domain, where AppDomain.CurrentDomain is that domain. The output
        /// slot set here is therefore the one Run reads with GetData after ExecuteAssembly returns.
        /// The enum result becomes the executable's int exit value.
        /// </summary>
        public static int Main(string[] args)
        {
            var writer = new StringWriter();
            Console.SetOut(writer);
            var result = new TestProgram().Run("TestService", args, new RecordingLogger());
            AppDomain.CurrentDomain.SetData("output", writer.ToString());
            return (int)result;
        }

        [OneTimeSetUp]
        public void CreateProgram()
        {
            directory = new TemporaryDirectory();
            var name = new AssemblyName("TestServiceProgram");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, directory.Path);
            // Public, abstract and sealed together is the metadata form of a static class.
            var type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(int), new[] { typeof(string[]) });
            var il = main.GetILGenerator();
            // The emitted body is Ldarg_0, a call to ServiceProgramTest.Main, then Ret, so the int
            // that Main returns is the executable's result.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(ServiceProgramTest).GetMethod("Main"));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            // SetEntryPoint comes before Save so that the saved executable carries Main as its
            // console entry point.
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");
            executable = Path.Combine(directory.Path, name.Name + ".exe");
            var setup = AppDomain.CurrentDomain.SetupInformation;
            // ApplicationBase is the test directory, not the temporary one, so the new domain can
            // load this test assembly and the framework it calls.
            domain = AppDomain.CreateDomain("TestServiceProgram", null, new AppDomainSetup { ApplicationBase = setup.ApplicationBase, ConfigurationFile = setup.ConfigurationFile });
        }

        [OneTimeTearDown]
        public void DeleteProgram()
        {
            AppDomain.Unload(domain);
            directory.Dispose();
        }

        ServiceProgramResult Run(out string output, params string[] args)
        {
            // ExecuteAssembly returns the entry point's int, which casts back to
            // ServiceProgramResult.
            var result = (ServiceProgramResult)domain.ExecuteAssembly(executable, args);
            output = (string)domain.GetData("output");
            return result;
        }

        [Test]
        public void HelpCallsPrintUsage()
        {
            // A help switch, in any case, before the command.
            string output;
            Assert.That(Run(out output, "HELP", "install"), Is.EqualTo(ServiceProgramResult.Success));
            Assert.That(output, Is.EqualTo("[usage]"));
        }

        [Test]
        public void CommandsPrintTheParserUsage()
        {
            string output;
            // A help switch after the command prints that command's parser usage, which names the
            // executable and the command; the output is passed as the message so a failure shows
            // what was printed.
            Assert.That(Run(out output, "debug", "--help"), Is.EqualTo(ServiceProgramResult.Success), output);
            StringAssert.Contains("TestServiceProgram.exe debug", output);
            StringAssert.Contains("--arguments", output);
            Assert.That(Run(out output, "Install", "-?"), Is.EqualTo(ServiceProgramResult.Success), output);
            StringAssert.Contains("--display-name", output);
            Assert.That(Run(out output, "uninstall", "/h"), Is.EqualTo(ServiceProgramResult.Success), output);
            StringAssert.Contains("--log", output);
            // Here the parser usage stands in place of PrintUsage, so PrintUsage's marker text
            // does not appear.
            StringAssert.DoesNotContain("[usage]", output);
        }

        [Test]
        public void BadArgumentsAreUnknownArguments()
        {
            string output;
            Assert.That(Run(out output, "debug", "--bogus"), Is.EqualTo(ServiceProgramResult.UnknownArguments));
            Assert.That(output, Is.Not.Empty);
            Assert.That(Run(out output, "debug", "-a"), Is.EqualTo(ServiceProgramResult.UnknownArguments), output);
            Assert.That(Run(out output, "install", "--start=Sometimes"), Is.EqualTo(ServiceProgramResult.UnknownArguments), output);
            Assert.That(Run(out output, "install", "-z"), Is.EqualTo(ServiceProgramResult.UnknownArguments), output);
        }

        [Test]
        public void InstallAndUninstallReachTheInstaller()
        {
            var log = Path.Combine(directory.Path, "install.log");
            string output;
            // Options take their value either after = or as the next argument, in both short and
            // long forms.
            Assert.That(Run(out output, "install", "-n=TestService", "--display-name=Test service", "--description=A test",
                "-s", "Automatic", "-a", "LocalService", "-l=" + log), Is.EqualTo(ServiceProgramResult.Success), output);
            Assert.That(Run(out output, "install"), Is.EqualTo(ServiceProgramResult.Success), output);
            Assert.That(Run(out output, "uninstall", "-n", "TestService", "--log=" + log), Is.EqualTo(ServiceProgramResult.Success), output);
        }

        [Test]
        public void ShowMessageBoxChecksItsArguments()
        {
            // Each call casts one argument to a value the method refuses and keeps the others
            // valid, so each ArgumentException belongs to that one parameter.
            Assert.Throws<ArgumentException>(() => Service.ShowMessageBox("text", "caption", (MessageBoxButtons)99, 0));
            Assert.Throws<ArgumentException>(() => Service.ShowMessageBox("text", "caption", MessageBoxButtons.OK, (MessageBoxIcon)1, 0));
            Assert.Throws<ArgumentException>(() => Service.ShowMessageBox("text", "caption", MessageBoxButtons.OK, MessageBoxIcon.None, (MessageBoxDefaultButton)1, 0));
            Assert.Throws<ArgumentException>(() => Service.ShowMessageBox("text", "caption", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)3, 0));
        }
    }
}
