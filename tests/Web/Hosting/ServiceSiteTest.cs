/*
 * Tests the web-service site hosted in memory. Start merges the site's own Web.config with the
 * test additions from an embedded resource, then deploys the result with the tests assembly,
 * SQLite, Test.jsvc and three small text files into a ServiceSite folder under the base directory.
 * Each test sends requests through the shared InMemoryWebServer with Send and checks the status
 * and body with Answer. Together the tests cover parameter binding, JSON errors, logging to
 * web.log, compound static files, web variables and reloading of changed service files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using EvvaVik.ZalriNia.Framework.Test;
using EvvaVik.ZalriNia.Framework.Web.Hosting;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Hosting
{
    // The web-service site with the test additions (Resources/Web/Hosting: Web.config, Test.jsvc),
    // hosted in memory by the test helpers' InMemoryWebServer.
    [TestFixture]
    public class ServiceSiteTest
    {
        /// <summary>
        /// Embedded resource names are the default namespace followed by the dotted folder path, so
        /// the file name is appended to this prefix.
        /// </summary>
        private const string ResourcePrefix = "EvvaVik.ZalriNia.Framework.Tests.Resources.Web.Hosting.";
        /// <summary>
        /// The site root. It is substituted for |SiteRoot| in the test additions, and it is where
        /// web.log and Reload.jsvc are looked for.
        /// </summary>
        private string root;
        private InMemoryWebServer server;

        [OneTimeSetUp]
        public void Start()
        {
            // Both the site root and the System.Data.SQLite.dll.config that is copied into the
            // site's Bin are found under this directory.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            root = Path.Combine(bin, "ServiceSite");
            Assembly tests = typeof(ServiceSiteTest).Assembly;
            XElement webConfig = XElement.Parse(ServiceSite.WebConfig);
            using (StreamReader reader = new StreamReader(tests.GetManifestResourceStream(ResourcePrefix + "Web.config")))
                Merge(webConfig, XElement.Parse(reader.ReadToEnd().Replace("|SiteRoot|", root)));
            // The tests assembly supplies the services and the sign-in module. SQLite and its
            // .dll.config go into Bin. a.js, fr.js and a.css feed the compound static file test,
            // where the COLOR placeholder of a.css is expected to come out as red.
            server = new InMemoryWebServer("/", ServiceSite.Create(root, webConfig.ToString(),
                new WebApplicationEntry(tests),
                new WebApplicationEntry(typeof(System.Data.SQLite.SQLiteConnection).Assembly),
                new WebApplicationEntry("Bin/System.Data.SQLite.dll.config", () => File.OpenRead(Path.Combine(bin, "System.Data.SQLite.dll.config"))),
                new WebApplicationEntry("Test.jsvc", tests, ResourcePrefix + "Test.jsvc"),
                ServiceSite.Text("a.js", "var a;\n"),
                ServiceSite.Text("fr.js", "var fr;\n"),
                ServiceSite.Text("a.css", "p { color: COLOR; }\n")));
        }

        [OneTimeTearDown]
        public void Stop()
        {
            // Closes the in-memory server that Start created, once all tests have run.
            server.Close();
        }

        /// <summary>
        /// Here n=1 binds to the int field, the repeated tags become ["a","b"], no file part gives
        /// null, and db reports the configured connection string "Data Source=:memory:".
        /// </summary>
        [Test]
        public void ServiceParametersComeFromFilesFormAndQueryString()
        {
            // Defined by the jsonServices configuration (the test assembly's Test.jsvc resource).
            Assert.That(Answer(Send("GET", "api/Echo?n=1&tags=a&tags=b")), Is.EqualTo("200 {\"n\":1,\"tags\":[\"a\",\"b\"],\"file\":null,\"db\":\"Data Source=:memory:\"}"));

            // Defined by the requested file. A body without a content type is read as a form,
            // and the form comes before the query string.
            Assert.That(Answer(Send("POST", "Test.jsvc/Echo?n=1", "n=2")), Is.EqualTo("200 {\"n\":2,\"tags\":[],\"file\":null,\"db\":\"Data Source=:memory:\"}"));
            // A single part named file with the content "hello", using boundary x. With n absent,
            // the int field keeps its default of 0.
            string multipart = "--x\r\nContent-Disposition: form-data; name=\"file\"; filename=\"f.txt\"\r\nContent-Type: text/plain\r\n\r\nhello\r\n--x--\r\n";
            Assert.That(Answer(Send("POST", "Test.jsvc/Echo", multipart, "Content-Type", "multipart/form-data; boundary=x")), Is.EqualTo("200 {\"n\":0,\"tags\":[],\"file\":\"hello\",\"db\":\"Data Source=:memory:\"}"));
        }

        [Test]
        public void RolesValidationAndUnknownMethodsGiveJsonErrors()
        {
            // Without X-User no principal is set, so the admin role check answers 403. With user
            // ann in roles user and admin, the service returns her name.
            Assert.That(Answer(Send("GET", "Test.jsvc/Admin")), Is.EqualTo("403 {\"status\":403,\"message\":\"Access to the service is forbidden.\"}"));
            Assert.That(Answer(Send("GET", "Test.jsvc/Admin", null, "X-User", "ann", "X-Roles", "user,admin")), Is.EqualTo("200 \"ann\""));
            string badRequest = "400 {\"status\":400,\"message\":\"The request is not valid.\"}";
            // n=10 is outside the 0 to 9 range, n=x is not an int, and Variables lacks its
            // required template. All three give the same 400 body.
            Assert.That(Answer(Send("GET", "Test.jsvc/Echo?n=10")), Is.EqualTo(badRequest));
            Assert.That(Answer(Send("GET", "Test.jsvc/Echo?n=x")), Is.EqualTo(badRequest));
            Assert.That(Answer(Send("GET", "Test.jsvc/Variables")), Is.EqualTo(badRequest));
            Assert.That(Answer(Send("GET", "Test.jsvc/None")), Is.EqualTo("404 {\"status\":404,\"message\":\"The service was not found.\"}"));
            // SignInServiceMethod marks the request as needing authorization. The HTTP status
            // stays 403, while the JSON carries 401 and the authorization message.
            Assert.That(Answer(Send("GET", "Test.jsvc/SignIn")), Is.EqualTo("403 {\"status\":401,\"message\":\"Authorization is required to use the service.\"}"));
            // A preflight OPTIONS gets 204 with an empty body, so Answer yields "204 ".
            Assert.That(Answer(Send("OPTIONS", "Test.jsvc/Echo")), Is.EqualTo("204 "));
        }

        [Test]
        public void UnhandledErrorsAreLoggedByLevel()
        {
            string log = Path.Combine(root, "web.log");
            // The log may already hold lines from earlier tests or runs. Remembering its length
            // lets the read below start at this test's lines.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            // Gives a 500, a 400 and a 403, in that order. Each response is closed at once because
            // only the log matters here.
            Send("GET", "Service.jsvc/ExceptionServiceMethod").Close();
            Send("GET", "Test.jsvc/Echo?n=10").Close();
            Send("GET", "Test.jsvc/Admin").Close();
            string text;
            // FileShare.ReadWrite lets the file be opened even while the site keeps it open for
            // writing.
            using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                // Setting the position on the FileStream before the reader reads anything makes
                // the reader start at the remembered offset.
                stream.Position = start;
                text = reader.ReadToEnd();
            }

            // A 500 is a warning, a 400 information; a 403 is not logged.
            Assert.That(Regex.Matches(text, @"^web (\w+: 511\d) : .*? --> (.*)$", RegexOptions.Multiline).Cast<Match>().Select(match => match.Groups[1].Value + " " + match.Groups[2].Value), Is.EqualTo(new[]
            {
                "Warning: 5111 error message. --> application exception message.",
                "Information: 5112 Bad Request --> The value must be 9 or less.",
            }));
        }

        [Test]
        public void CompoundStaticFileIsJoinedFilteredAndNotModifiedForItsETag()
        {
            // Takes the ETag of the first response for the conditional request that follows.
            string eTag;
            using (HttpWebResponse response = Send("GET", "all.js"))
            {
                Assert.That(response.ContentType, Is.EqualTo("text/javascript"));
                Assert.That(response.Headers[HttpResponseHeader.CacheControl], Is.EqualTo("private, max-age=60"));
                // The joined body "var a;\nvar c;\n" is two lines of 7 bytes each, so 14 bytes.
                Assert.That(response.Headers[HttpResponseHeader.ContentLength], Is.EqualTo("14"));
                Assert.That(Answer(response), Is.EqualTo("200 var a;\nvar c;\n"));
                eTag = response.Headers[HttpResponseHeader.ETag];
                Assert.That(eTag, Is.Not.Empty);
            }
            // Sending back the same ETag in If-None-Match gives 304 with an empty body.
            Assert.That(Answer(Send("GET", "all.js", null, "If-None-Match", eTag)), Is.EqualTo("304 "));
            using (HttpWebResponse response = Send("GET", "all.css"))
            {
                Assert.That(response.ContentType, Is.EqualTo("text/css; charset=utf-8"));
                // The css filter replaces COLOR from a.css with red.
                Assert.That(Answer(response), Is.EqualTo("200 p { color: red; }\n"));
            }
            // A compound static file accepts GET only, so PUT gets 405. An unknown name gets 404.
            Assert.That(Send("PUT", "all.js", "x").StatusCode, Is.EqualTo(HttpStatusCode.MethodNotAllowed));
            Assert.That(Send("GET", "none.js").StatusCode, Is.EqualTo(HttpStatusCode.NotFound));
        }

        [Test]
        public void WebVariablesReadTheCurrentRequest()
        {
            // The template is escaped because it holds characters such as $ { } : | that are not
            // plain query-string text.
            string template = Uri.EscapeDataString("${web.context:Request.HttpMethod}|${web.process:Path}|${web.process:PathWithExtension}");
            // For a GET of Test.jsvc/Variables, the three variables expand to GET, /Test and
            // /Test.jsvc.
            Assert.That(Answer(Send("GET", "Test.jsvc/Variables?template=" + template)), Is.EqualTo("200 \"GET|/Test|/Test.jsvc\""));
        }

        [Test]
        public void ServiceFileIsLoadedAgainWhenItChanges()
        {
            string file = Path.Combine(root, "Reload.jsvc");
            // Written straight into the site root on disk rather than through the environment, so
            // the site sees a file that changes while it runs.
            File.WriteAllText(file, Definition("First"));
            Assert.That(Send("GET", "Reload.jsvc/First").StatusCode, Is.EqualTo(HttpStatusCode.OK));
            // The reload happens after the change is detected, not at once, so the loop polls
            // every 200 ms for up to 30 seconds.
            File.WriteAllText(file, Definition("Second"));
            Stopwatch watch = Stopwatch.StartNew();
            while (Send("GET", "Reload.jsvc/Second").StatusCode != HttpStatusCode.OK && watch.ElapsedMilliseconds < 30000)
                Thread.Sleep(200);
            Assert.That(Send("GET", "Reload.jsvc/Second").StatusCode, Is.EqualTo(HttpStatusCode.OK));
            // After the reload only the new definition applies, so the old method name gives 404.
            Assert.That(Send("GET", "Reload.jsvc/First").StatusCode, Is.EqualTo(HttpStatusCode.NotFound));
        }

        private static string Definition(string methodName)
        {
            // One method named methodName, backed by the framework's SimpleServiceMethod.
            return "<service><method name=\"" + methodName + "\" type=\"EvvaVik.ZalriNia.Framework.Web.Services.Implement.SimpleServiceMethod, EvvaVik.ZalriNia.Framework.Web.Services.Implement\" /></service>";
        }

        // Adds the elements of the addition; an element with children and of the same name and
        // attributes as one already there is merged into it.
        private static void Merge(XElement target, XElement addition)
        {
            // Only elements that have children are matched to existing ones, and leaf elements are
            // always added. Attributes are compared as strings in order, so the same attributes in
            // a different order do not match. For example, an appSettings without attributes
            // merges into the existing appSettings, and its add elements are appended there.
            foreach (XElement child in addition.Elements())
            {
                XElement same = !child.HasElements ? null : target.Elements(child.Name).FirstOrDefault(
                    element => element.Attributes().Select(a => a.ToString()).SequenceEqual(child.Attributes().Select(a => a.ToString())));
                if (same != null)
                    Merge(same, child);
                else
                    target.Add(child);
            }
        }

        private HttpWebResponse Send(string method, string path, string body = null, params string[] headers)
        {
            // headers alternates names and values, for example "X-User", "ann", "X-Roles",
            // "user,admin".
            WebApplicationHostRequest request = new WebApplicationHostRequest((HttpWebRequest)WebRequest.Create("http://localhost/" + path)) { Method = method };
            for (int i = 0; i < headers.Length; i += 2)
                request.RawHeaders.Add(headers[i], headers[i + 1]);
            if (body != null)
                Http.SetBody(request, body);
            return server.Request(request);
        }

        // The status code and the body.
        private static string Answer(HttpWebResponse response)
        {
            // For example, "200 " followed by the body, or "304 " when the body is empty. The
            // response is closed by ReadBody.
            return (int)response.StatusCode + " " + Http.ReadBody(response);
        }
    }
}
