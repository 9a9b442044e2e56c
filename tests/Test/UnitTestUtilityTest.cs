namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using EvvaVik.ZalriNia.Framework.Test;
    using NUnit.Framework;
    using NUnit.Framework.Internal;

    [TestFixture]
    public class UnitTestUtilityTest
    {
        // The logger writes to its trace source, whose NUnitTraceListener (app.config)
        // writes to the test's output; without a testSettings section the settings are empty.
        [Test]
        public void LoggerWritesToTheTestOutput()
        {
            UnitTestUtility.Logger.Warning(7, "logged by the test logger");
            StringAssert.Contains("logged by the test logger", TestExecutionContext.CurrentContext.CurrentResult.Output);
            Assert.That(UnitTestUtility.Configuration["UnitTest.WebApplication.Name"], Is.Null);
        }
    }
}
