/*
 * Tests the test helpers' web servers and Selenium support against one small site, built from the
 * tests' embedded Web.config, an in-memory page and the framework assemblies. Site deploys that
 * environment under the test directory. The one-time setup deploys it at the configured deploy
 * path and starts a single ZalriNiaWebServer, which the tests share and the teardown closes. Get
 * sends a request through any WebServer and reads the body as text, and FreePort finds a loopback
 * port that nothing listens on. The remote Selenium test runs its driver code with its own
 * generated configuration and gets back the text that code builds.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Web;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Test;
    using EvvaVik.ZalriNia.Framework.Tests.Web.Hosting;
    using EvvaVik.ZalriNia.Framework.Web.Hosting;
    using NUnit.Framework;
    using OpenQA.Selenium;

    // The test site (Resources/Test/Web.config): page.html, and echo.axd, which answers with the
    // file its assembly was loaded from (before any shadow copy).
    public class EchoHandler : IHttpHandler
    {
        /// <summary>
        /// False makes ASP.NET create a new handler for each request instead of reusing an
        /// instance.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Uri.LocalPath turns the file: URI of CodeBase into a plain file path, which the
            // tests compare with paths built by Path.Combine.
            context.Response.Write(new Uri(GetType().Assembly.CodeBase).LocalPath);
        }
    }

    [TestFixture]
    public class WebServerTest
    {
        /// <summary>
        /// Served byte for byte as page.html and compared with whole response bodies. The Selenium
        /// tests rely on the title "test", the paragraph id "out" with its text "ready", and the
        /// button id "go" whose click sets that text to "clicked".
        /// </summary>
        private const string Page = "<html><head><title>test</title></head><body><p id=\"out\">ready</p>"
            + "<button id=\"go\" onclick=\"document.getElementById('out').textContent='clicked'\">Go</button></body></html>";

        /// <summary>
        /// Shared by every test of the fixture, and one of them restarts it, so each test reads
        /// server.BaseUri at the time it uses it.
        /// </summary>
        private ZalriNiaWebServer server;

        // The site of ZalriNiaWebServer is at the deploy path of app.config, with all it needs in Bin.
        [OneTimeSetUp]
        public void StartServer()
        {
            // The deployment must exist before the server is constructed. With
            // AssemblyRelatedFile.Assembly the tests assembly goes into Bin, which the echo.axd
            // check of ZalriNiaWebServerServesTheDeployPath expects. The returned environment is
            // not kept.
            Site(ConfigurationManager.AppSettings["UnitTest.WebApplication.DeployPath"], AssemblyRelatedFile.Assembly);
            server = new ZalriNiaWebServer();
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            // Runs once after all tests, ending the server that StartServer created.
            server.Close();
        }

        // The environment copies files, resources and assemblies into the site; the tests
        // assembly is not copied but resolved in the site's domain.
        [Test]
        public void InMemoryWebServerServesTheEnvironment()
        {
            // With AssemblyRelatedFile.None the tests assembly is not put into Bin, so the check
            // below expects exactly two files there, one for each of the other assembly entries.
            WebApplicationEnvironment environment = Site("InMemorySite", AssemblyRelatedFile.None);
            var inMemory = new InMemoryWebServer("/", environment);
            try
            {
                Assert.That(Get(inMemory, "http://localhost/page.html"), Is.EqualTo(Page));
                // The handler's assembly is resolved in the site's domain from the tests' own
                // location, so its CodeBase path equals the one seen in this domain.
                Assert.That(Get(inMemory, "http://localhost/echo.axd"), Is.EqualTo(new Uri(typeof(EchoHandler).Assembly.CodeBase).LocalPath));
                Assert.That(Directory.GetFiles(Path.Combine(environment.RootPath, "Bin")), Has.Length.EqualTo(2));
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the in-memory server
                // open.
                inMemory.Close();
            }
        }

        // ZalriNiaWebServer answers on its free port, also after a restart.
        [Test]
        public void ZalriNiaWebServerServesTheDeployPath()
        {
            // The port must be a real one, not 0, and must be the same as the first endpoint the
            // underlying server listens on.
            Assert.That(server.BaseUri.Port, Is.Not.EqualTo(0).And.EqualTo(server.WebApplicationServer.EndPoints[0].Port));
            // GetFullPath makes a relative deploy-path setting absolute. The echoed path must be
            // the tests dll inside the deployed Bin, which shows the site loaded it from there.
            Assert.That(Get(server, server.BaseUri + "echo.axd"), Is.EqualTo(Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["UnitTest.WebApplication.DeployPath"]), "Bin", "EvvaVik.ZalriNia.Framework.Tests.dll")));
            // After the restart, BaseUri is read again before the next request goes out.
            server.Restart();
            Assert.That(Get(server, server.BaseUri + "page.html"), Is.EqualTo(Page));
        }

        // GeneralWebServer waits for a running server; with none, the last refused attempt throws.
        [Test]
        public void GeneralWebServerWaitsForARunningServer()
        {
            // At is static and is read through Port, so it must be set before the constructor
            // runs.
            RunningWebServer.At = server.BaseUri.Port;
            Assert.That(Get(new RunningWebServer(), server.BaseUri + "page.html"), Is.EqualTo(Page));

            // A port from FreePort has no listener, so every connection attempt is refused and the
            // constructor ends with a WebException whose status is ConnectFailure.
            RunningWebServer.At = FreePort();
            var refused = Assert.Throws<WebException>(() => new RunningWebServer());
            Assert.That(refused.Status, Is.EqualTo(WebExceptionStatus.ConnectFailure));
        }

        // Headless Chromium (app.config) clicks on the page; a failed action leaves a
        // screenshot and the page source, and traces the driver.
        [Test]
        public void SeleniumDrivesHeadlessChromium()
        {
            Assert.That(SeleniumWebDriverManager.WebBrowserType, Is.EqualTo(WebBrowserType.Chrome));
            // The driver's BaseUri is the one passed here, so "page.html" resolves against the
            // shared server.
            SeleniumWebDriverManager.Execute(server.BaseUri, driver =>
            {
                driver.Navigate().GoToUrl(new Uri(driver.BaseUri, "page.html"));
                IWebElement body = driver.FindElement(By.TagName("body"));
                // The click runs the button's onclick, which changes the paragraph text that the
                // next assertion reads.
                body.FindElementById("go").Click();
                Assert.That(body.FindElementByTagName("p").Text, Is.EqualTo("clicked"));
                Assert.That(driver.Title, Is.EqualTo("test"));
            });

            // Collects the trace output written while the failing Execute below runs. It is
            // removed in finally so that later trace output does not reach it.
            var trace = new Kept("selenium");
            Trace.Listeners.Add(trace);
            try
            {
                // The NoSuchElementException thrown inside the callback comes out of Execute,
                // after the screenshot, page source and trace that the later assertions read.
                Assert.Throws<NoSuchElementException>(() => SeleniumWebDriverManager.Execute(server.BaseUri, driver =>
                {
                    driver.Navigate().GoToUrl(new Uri(driver.BaseUri, "page.html"));
                    driver.FindElement(By.Id("none"));
                }));
            }
            finally
            {
                Trace.Listeners.Remove(trace);
            }
            // The screenshot and page source are named after the test's full name, in a selenium
            // folder under the test directory.
            string saved = Path.Combine(TestContext.CurrentContext.TestDirectory, "selenium", TestContext.CurrentContext.Test.FullName);
            Assert.That(new FileInfo(saved + ".png").Length, Is.GreaterThan(0));
            StringAssert.Contains("id=\"go\"", File.ReadAllText(saved + ".html"));
            StringAssert.Contains("Driver = {OpenQA.Selenium.Chrome.ChromeDriver", Kept.Take("selenium"));
            // The service property, the capability and the preference of app.config reach the driver.
            Assert.That(File.ReadAllText("chromedriver.log"), Does.Contain("\"test:marker\": true").And.Contain("intl.accept_languages"));
        }

        // A RemoteWebDriver made from the settings (in a domain of its own) drives headless Chromium
        // through chromedriver, which stands in for a Selenium server on a free port of this machine.
        [Test]
        public void SeleniumDrivesARemoteBrowser()
        {
            int port = FreePort();
            // Standard output is redirected so the loop below can wait for chromedriver to report
            // that it is listening. UseShellExecute must be false for that redirection.
            using (Process chromedriver = Process.Start(new ProcessStartInfo("/usr/bin/chromedriver", "--port=" + port) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    // chromedriver says when it listens.
                    string line;
                    // The loop stops at the first line containing "started successfully", or when
                    // the output ends. In both cases the test goes on.
                    while ((line = chromedriver.StandardOutput.ReadLine()) != null && !line.Contains("started successfully"))
                    {
                    }
                    string arguments = string.Empty;
                    // Every app setting under the Options.Arguments prefix is copied into the
                    // generated configuration, so the remote Chromium gets the same browser
                    // arguments as the local one.
                    foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                        if (key.StartsWith("UnitTest.Selenium.WebDriver.Options.Arguments.", StringComparison.Ordinal))
                            arguments += "<add key=\"" + key + "\" value=\"" + ConfigurationManager.AppSettings[key] + "\" />";
                    // The generated configuration names RemoteWebDriver, the address of the
                    // chromedriver started above, browserName chrome, the Chromium binary, the
                    // copied arguments, and under test.page the page that ReadRemotePage opens.
                    string result = SettingsTest.InDomain("<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                        + "<add key=\"UnitTest.Selenium.WebDriver\" value=\"OpenQA.Selenium.Remote.RemoteWebDriver, Selenium.WebDriver\" />"
                        + "<add key=\"UnitTest.Selenium.WebDriver.RemoteAddress\" value=\"http://127.0.0.1:" + port + "/\" />"
                        + "<add key=\"UnitTest.Selenium.WebDriver.Capabilities.browserName\" value=\"chrome\" />"
                        + "<add key=\"UnitTest.Selenium.WebDriver.Options.Properties.BinaryLocation\" value=\"/usr/bin/chromium\" />"
                        + arguments + "<add key=\"test.page\" value=\"" + server.BaseUri + "page.html\" />"
                        + "</appSettings></configuration>", ReadRemotePage);
                    // The expected text is what ReadRemotePage builds: the browser type, the page
                    // title and the text of the "out" paragraph.
                    Assert.That(result, Is.EqualTo("Chrome test ready"));
                }
                finally
                {
                    // Kill in finally ends chromedriver whether the test passes or fails. The
                    // using block then disposes the Process object.
                    chromedriver.Kill();
                }
            }
        }

        /// <summary>
        /// Runs as the callback in the separate domain, so ConfigurationManager there reads the
        /// generated configuration. The callback passes its text back only through the domain data.
        /// </summary>
        private static void ReadRemotePage()
        {
            string result = SeleniumWebDriverManager.WebBrowserType.ToString();
            SeleniumWebDriverManager.Execute(new Uri(ConfigurationManager.AppSettings["test.page"]), driver =>
            {
                driver.Navigate().GoToUrl(driver.BaseUri);
                // For the shared page this appends " test ready", giving "Chrome test ready".
                result += " " + driver.Title + " " + driver.FindElement(By.Id("out")).Text;
            });
            // "result" is the key that TestDomain.Run reads back from a domain's data.
            AppDomain.CurrentDomain.SetData("result", result);
        }

        private static WebApplicationEnvironment Site(string name, AssemblyRelatedFile tests)
        {
            // If name is already an absolute path, as the deploy path setting may be, Path.Combine
            // returns it unchanged. Otherwise the site goes under the test directory. Web.config
            // comes from an embedded resource and page.html from Page as UTF-8.
            return WebApplicationEnvironment.Create(Path.Combine(TestContext.CurrentContext.TestDirectory, name),
                new WebApplicationEntry("Web.config", typeof(WebServerTest).Assembly, "EvvaVik.ZalriNia.Framework.Tests.Resources.Test.Web.config"),
                new WebApplicationEntry("page.html", () => new MemoryStream(Encoding.UTF8.GetBytes(Page))),
                new WebApplicationEntry(typeof(WebApplicationHost).Assembly),
                new WebApplicationEntry(typeof(ConfigurationLoader).Assembly),
                new WebApplicationEntry(typeof(WebServerTest).Assembly, tests));
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. Stopping the listener releases the port,
            // so the number is free when returned but is not held.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Get(WebServer webServer, string uri)
        {
            // ReadBody closes the response after reading it to the end.
            return Http.ReadBody(webServer.Request((HttpWebRequest)WebRequest.Create(uri)));
        }

        // A server started elsewhere, on the port the test gives.
        private sealed class RunningWebServer : GeneralWebServer
        {
            /// <summary>
            /// Static, so the value applies to every instance, and each instance sees whatever
            /// value is current when Port is read.
            /// </summary>
            internal static int At;

            protected override int Port
            {
                get { return At; }
            }
        }
    }
}
