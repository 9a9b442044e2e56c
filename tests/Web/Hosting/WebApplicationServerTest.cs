/*
 * Checks how WebApplicationServer routes raw HTTP requests to its registered applications. The
 * server listens on IPv4 and IPv6 loopback, and ServiceSite.Send talks to it over sockets. A
 * request goes to the application with the longest matching virtual path. When no application
 * matches, the server writes its own 404 page, and when the chosen application throws, it writes a
 * 500 page. After disposal, the listening port refuses connections. NamedApplication is a stub
 * that answers with its own virtual path.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvvaVik.ZalriNia.Framework.Web.Hosting;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Hosting
{
    [TestFixture]
    public class WebApplicationServerTest
    {
        [Test]
        public void LongestPrefixChoosesTheApplicationElseThe404Page()
        {
            IPEndPoint[] endPoints;
            // Port 0 lets the system pick a free port on each address, so the test reads the real
            // ports back from EndPoints.
            using (WebApplicationServer server = new WebApplicationServer(new[] { new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(IPAddress.IPv6Loopback, 0) }))
            {
                // The endpoints are copied before the using block ends, so the connect attempt
                // after disposal can still use them.
                endPoints = new[] { server.EndPoints[0], server.EndPoints[1] };
                Assert.That(endPoints[0].Port, Is.Not.EqualTo(0));
                server.WebApplications.Add(new NamedApplication("/app"));
                server.WebApplications.Add(new NamedApplication("/app/sub"));

                // "/app/sub/x" falls under both "/app" and "/app/sub", and the body "/app/sub"
                // shows that the longer prefix wins.
                StringAssert.EndsWith("\r\n\r\n/app/sub", ServiceSite.Send(endPoints[0], "GET /app/sub/x HTTP/1.1\r\nHost: a\r\n\r\n"));
                // "/app/x" falls only under "/app".
                StringAssert.EndsWith("\r\n\r\n/app", ServiceSite.Send(endPoints[0], "GET /app/x HTTP/1.1\r\nHost: a\r\n\r\n"));

                // Without a Host header the page names the server's own (bracketed IPv6) address.
                string notFound = ServiceSite.Send(endPoints[1], "GET /other?a=<b> HTTP/1.0\r\n\r\n");
                StringAssert.StartsWith("HTTP/1.1 404 Not Found\r\n", notFound);
                // The 404 page keeps the query string and HTML-encodes its angle brackets.
                StringAssert.Contains("<code>/other?a=&lt;b&gt;</code>", notFound);
                // The second endpoint is the IPv6 loopback, so the address appears as [::1] with
                // its port.
                StringAssert.Contains("<address>[::1] Port " + endPoints[1].Port + "</address>", notFound);

                // An application that fails leaves the request to the 500 page.
                server.WebApplications.Add(new NamedApplication("/fail"));
                string failed = ServiceSite.Send(endPoints[0], "GET /fail HTTP/1.1\r\nHost: a\r\n\r\n");
                StringAssert.StartsWith("HTTP/1.1 500 Internal Server Error\r\n", failed);
                // The exception message is shown with its spaces written as non-breaking spaces.
                StringAssert.Contains("<p>Failed&nbsp;at&nbsp;/fail.</p>", failed);
            }
            // Once the server is disposed, nothing listens on the port, so connecting throws.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(endPoints[0]));
        }

        // Answers every request with its virtual path; "/fail" throws instead.
        private sealed class NamedApplication : IWebApplication
        {
            private readonly string virtualPath;

            internal NamedApplication(string virtualPath)
            {
                this.virtualPath = virtualPath;
            }

            /// <summary>
            /// The accessors discard handlers, so the stub never raises Stop.
            /// </summary>
            public event WebApplicationStopEventHandler Stop { add { } remove { } }

            public string ApplicationId
            {
                get { return virtualPath; }
            }

            public string VirtualPath
            {
                get { return virtualPath; }
            }

            public string PhysicalPath
            {
                get { return null; }
            }

            public IntPtr ProcessToken
            {
                get { return IntPtr.Zero; }
            }

            public string ProcessUser
            {
                get { return null; }
            }

            public void ProcessRequest(IWebWorkerConnection connection)
            {
                if (virtualPath == "/fail")
                    throw new InvalidOperationException("Failed at /fail.");
                byte[] body = Encoding.ASCII.GetBytes(virtualPath);
                // The Content-Length header is built from the same byte count that is then written
                // as the body.
                connection.WriteResponseHeaders(HttpStatusCode.OK, null, "Content-Length: " + body.Length + "\r\n", body.Length);
                connection.WriteResponseBody(body, 0, body.Length);
                // The response is ended only after the whole body has been written.
                connection.EndOfResponse();
            }
        }
    }
}
