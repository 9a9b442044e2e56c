/*
 * Runs the site's web services, handlers and connection handling against a real listening server.
 * OneTimeSetUp writes the site files, starts one server for the whole fixture, and subscribes to
 * RejectRequest and EndRequest. Those events record messages and status codes into two lists, and
 * every access to the lists takes the list's own lock. Tests send requests either through
 * HttpWebRequest with the Send helper or as raw bytes over TcpClient and ServiceSite. Because the
 * fixture shares the lists, a test clears a list before it checks it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Test;
using EvvaVik.ZalriNia.Framework.Web.Hosting;
using EvvaVik.ZalriNia.Framework.Web.Services.Implement;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Hosting
{
    // The web-service site, unchanged, served over sockets by the test helpers' ZalriNiaWebServer: a
    // WebApplicationServer with a WebApplicationHost at the deploy path of the test settings.
    [TestFixture]
    public class ZalriNiaWebServerTest
    {
        /// <summary>
        /// Created once in Start and closed in Stop, so every test in the fixture shares this
        /// server.
        /// </summary>
        private ZalriNiaWebServer server;
        /// <summary>
        /// Messages from RejectRequest, for requests the server drops without an answer.
        /// </summary>
        private readonly List<string> rejected = new List<string>();
        /// <summary>
        /// The status code of each request that raised EndRequest.
        /// </summary>
        private readonly List<HttpStatusCode> ended = new List<HttpStatusCode>();

        [OneTimeSetUp]
        public void Start()
        {
            // The site files are written to the configured deploy path before the server is
            // created.
            ServiceSite.Create(Path.GetFullPath(ConfigurationManager.AppSettings["UnitTest.WebApplication.DeployPath"]), ServiceSite.WebConfig);
            server = new ZalriNiaWebServer();
            server.WebApplicationServer.RejectRequest += (sender, e) => { lock (rejected) rejected.Add(e.Message); };
            server.WebApplicationServer.EndRequest += (sender, e) => { lock (ended) ended.Add(e.StatusCode); };
        }

        [OneTimeTearDown]
        public void Stop()
        {
            server.Close();
        }

        [Test]
        public void SiteServicesAndHandlerAnswer()
        {
            using (HttpWebResponse response = Send("Service.jsvc/SimpleServiceMethod", null))
            {
                Assert.That(response.StatusCode, Is.EqualTo(HttpStatusCode.OK));
                Assert.That(response.ContentType, Is.EqualTo("application/json; charset=utf-8"));
                Assert.That(Http.ReadBody(response), Is.EqualTo(SimpleServiceMethod.GetBody()));
            }
            // The expected body comes from the handler's own formatter, given the full path with
            // query, the path, the app-relative path, an empty string and the query.
            Assert.That(Http.ReadBody(Send("Info.axd?x=1", null)), Is.EqualTo(InfoHttpHandler.FormatBody("/Info.axd?x=1", "/Info.axd", "~/Info.axd", "", "x=1")));
        }

        [Test]
        public void ServiceErrorIsJsonAndKeepsOnlyTheConfiguredHeaders()
        {
            using (HttpWebResponse response = Send("Service.jsvc/ExceptionServiceMethod", null))
            {
                Assert.That(response.StatusCode, Is.EqualTo(HttpStatusCode.InternalServerError));
                Assert.That(response.ContentType, Is.EqualTo("application/json; charset=utf-8"));
                // Only headers named in the site's configuration survive on the error response,
                // while X-DoNot-Keep-Header-Test is removed.
                Assert.That(response.Headers["X-Keep-Header-Test"], Is.EqualTo("OK"));
                Assert.That(response.Headers.GetValues("X-Keep-Header-Multi-Test"), Is.EqualTo(new[] { "OK1", "OK2" }));
                Assert.That(response.Headers["X-DoNot-Keep-Header-Test"], Is.Null);
                StringAssert.Contains("no-cache", response.Headers[HttpResponseHeader.CacheControl]);
                // The body carries a generic message rather than the text of the exception.
                Assert.That(Http.ReadBody(response), Is.EqualTo("{\"status\":500,\"message\":\"An internal error occurred in the service.\"}"));
            }

            // A POST body without a content type is read as a form: abort=true aborts the thread.
            using (HttpWebResponse response = Send("Service.jsvc/ExceptionServiceMethod", "abort=true"))
            {
                // An aborted thread is reported as 408 with its own JSON body.
                Assert.That(response.StatusCode, Is.EqualTo(HttpStatusCode.RequestTimeout));
                Assert.That(Http.ReadBody(response), Is.EqualTo("{\"status\":408,\"message\":\"The request timed out.\"}"));
            }
        }

        [Test]
        public void ConnectionIsKeptAliveOnlyWhenAskedFor()
        {
            // Other tests add to the shared list, so it is emptied before this exchange.
            lock (ended) ended.Clear();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, server.BaseUri.Port);
                NetworkStream stream = client.GetStream();
                // Both exchanges use the same stream, so the second request only works if the
                // connection stayed open.
                string first = ServiceSite.Exchange(stream, "GET /Service.jsvc/SimpleServiceMethod HTTP/1.1\r\nHost: a\r\nConnection: keep-alive\r\n\r\n");
                StringAssert.StartsWith("HTTP/1.1 200 ", first);
                StringAssert.DoesNotContain("Connection: Close", first);
                StringAssert.EndsWith("\r\n\r\n" + SimpleServiceMethod.GetBody(), first);

                // An HTTP/1.1 request without a Connection header gets "Connection: Close" here.
                string second = ServiceSite.Exchange(stream, "GET /Info.axd HTTP/1.1\r\nHost: a\r\n\r\n");
                StringAssert.StartsWith("HTTP/1.1 200 ", second);
                StringAssert.Contains("\r\nConnection: Close\r\n", second);
                // A read of zero bytes means the server closed the connection after the second
                // response.
                Assert.That(stream.Read(new byte[1], 0, 1), Is.EqualTo(0));
            }
            // Exactly two requests, both answered 200, raised EndRequest on this connection.
            lock (ended) Assert.That(ended, Is.EqualTo(new[] { HttpStatusCode.OK, HttpStatusCode.OK }));
        }

        [Test]
        public void BadRequestsGetThe400PageOrAreRefused()
        {
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, server.BaseUri.Port);
            // The three requests are a POST with no length, a chunked body, and a header line
            // without a colon.
            foreach (string request in new[]
            {
                "POST /Info.axd HTTP/1.1\r\nHost: a\r\n\r\n",
                "POST /Info.axd HTTP/1.1\r\nHost: a\r\nTransfer-Encoding: chunked\r\n\r\n0\r\n\r\n",
                "GET /Info.axd HTTP/1.1\r\nno colon\r\n\r\n",
            })
            {
                string response = ServiceSite.Send(endPoint, request);
                StringAssert.StartsWith("HTTP/1.1 400 Bad Request\r\n", response);
                StringAssert.Contains("\r\nContent-Type: text/html; charset=utf-8\r\n", response);
                StringAssert.Contains("<h1>400 Bad&nbsp;Request</h1>", response);
                // The 400 page names the request's target path.
                StringAssert.Contains("<code>/Info.axd</code>", response);
            }

            // A request line without a target and version is dropped with the connection.
            lock (rejected) rejected.Clear();
            // An empty result means the connection closed without any bytes being sent back.
            Assert.That(ServiceSite.Send(endPoint, "HELLO\r\n\r\n"), Is.Empty);
            lock (rejected) Assert.That(rejected, Is.EqualTo(new[] { "The request line is not valid: \"HELLO\"." }));
        }

        [Test]
        public void UnloadedApplicationLeavesTheServer()
        {
            // A second host on the same physical path, at the root, so its unload does not touch
            // the fixture's server.
            WebApplicationHost host = WebApplicationHost.CreateWebApplicationHost("/", server.WebApplicationHost.PhysicalPath, null);
            using (WebApplicationServer other = new WebApplicationServer(IPAddress.Loopback, 0))
            {
                other.WebApplications.Add(host);
                // Unloading the host's AppDomain should make the server drop the application from
                // its list.
                host.UnloadAppDomain();
                Stopwatch watch = Stopwatch.StartNew();
                // The removal is not immediate, so the loop polls every 100 ms for up to 30
                // seconds.
                while (other.WebApplications.Count > 0 && watch.ElapsedMilliseconds < 30000)
                    Thread.Sleep(100);
                Assert.That(other.WebApplications, Is.Empty);
            }
        }

        /// <summary>
        /// Sends a GET when form is null, or a POST with form as its ASCII body.
        /// </summary>
        private HttpWebResponse Send(string path, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(server.BaseUri, path));
            try
            {
                if (form != null)
                {
                    request.Method = "POST";
                    byte[] body = Encoding.ASCII.GetBytes(form);
                    // The body is written before the request is handed to the server.
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                return server.Request(request);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error statuses come back as a WebException that carries the response, so tests
                // receive it like a success and can assert its code and body.
                return (HttpWebResponse)ex.Response;
            }
        }
    }
}
