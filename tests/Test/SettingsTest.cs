namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using System;
    using System.IO;
    using System.Net;
    using EvvaVik.ZalriNia.Framework.Test;
    using NUnit.Framework;
    using OpenQA.Selenium.Chrome;
    using OpenQA.Selenium.Chromium;

    // Settings read once per domain, each case in a domain of its own: the test folder copied to
    // SettingsTest (a folder whose name ends in "Test"), with the case's configuration file.
    [TestFixture]
    public class SettingsTest
    {
        private const string Head = "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>"
            + "<section name=\"testSettings\" type=\"System.Configuration.NameValueSectionHandler, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" />"
            + "</configSections><appSettings>";

        // Web server settings: appSettings before testSettings, the deploy path beside the folder
        // ending in "Test" (also with "/" separators), UnitTestUtility's testSettings; a remote
        // driver without a browser name is of an unknown browser.
        [Test]
        public void WebServerSettingsComeFromAppSettingsOrTestSettings()
        {
            string result = InDomain(Head
                + "<add key=\"UnitTest.WebApplication.Host\" value=\"localhost\" />"
                + "<add key=\"UnitTest.Selenium.WebDriver\" value=\"OpenQA.Selenium.Remote.RemoteWebDriver, Selenium.WebDriver\" />"
                + "</appSettings><testSettings>"
                + "<add key=\"UnitTest.WebApplication.Host\" value=\"example.org\" />"
                + "<add key=\"UnitTest.WebApplication.Port\" value=\"8081\" />"
                + "<add key=\"UnitTest.WebApplication.VirtualPath\" value=\"/app/\" />"
                + "<add key=\"UnitTest.WebApplication.Name\" value=\"Site\" />"
                + "</testSettings></configuration>", ReadSettings);
            Assert.That(result, Is.EqualTo("http://localhost:8081/app/ " + Path.Combine(TestContext.CurrentContext.TestDirectory, "Site") + " Site Unknown"));
        }

        // A configured Chromium driver other than Chrome and Edge is of the Chromium browser.
        [Test]
        public void ChromiumDriverIsChromium()
        {
            string result = InDomain(Head
                + "<add key=\"UnitTest.Selenium.WebDriver\" value=\"" + typeof(ChromiumProbe).AssemblyQualifiedName + "\" />"
                + "<add key=\"UnitTest.Selenium.WebDriver.Service.Type\" value=\"OpenQA.Selenium.Chrome.ChromeDriverService, Selenium.WebDriver\" />"
                + "<add key=\"UnitTest.Selenium.WebDriver.Options.Type\" value=\"OpenQA.Selenium.Chrome.ChromeOptions, Selenium.WebDriver\" />"
                + "</appSettings></configuration>", ReadBrowserType);
            Assert.That(result, Is.EqualTo("Chromium"));
        }

        internal static string InDomain(string configuration, CrossAppDomainDelegate callBack)
        {
            string folder = Path.Combine(TestContext.CurrentContext.TestDirectory, "SettingsTest");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(TestContext.CurrentContext.TestDirectory, "*.dll*"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            string configurationFile = Path.Combine(folder, "settings.config");
            File.WriteAllText(configurationFile, configuration);
            return TestDomain.Run(folder, configurationFile, callBack);
        }

        private static void ReadSettings()
        {
            AppDomain.CurrentDomain.SetData("result", new Probe().BaseUri + " " + Probe.Deploy + " "
                + UnitTestUtility.Configuration["UnitTest.WebApplication.Name"] + " " + SeleniumWebDriverManager.WebBrowserType);
        }

        private static void ReadBrowserType()
        {
            AppDomain.CurrentDomain.SetData("result", SeleniumWebDriverManager.WebBrowserType.ToString());
        }

        // Shows the settings that a web server reads.
        private sealed class Probe : WebServer
        {
            internal static string Deploy
            {
                get { return DeployPath; }
            }

            public override HttpWebResponse Request(HttpWebRequest request)
            {
                throw new NotSupportedException();
            }

            public override void Restart()
            {
                throw new NotSupportedException();
            }
        }

        // A Chromium driver of its own; only its type is configured. Not exported: sites that read the
        // exported types of the tests assembly have no Selenium.
        private sealed class ChromiumProbe : ChromiumDriver
        {
            public ChromiumProbe(ChromeDriverService service, ChromeOptions options, TimeSpan commandTimeout)
                : base(service, options, commandTimeout)
            {
            }
        }
    }
}
