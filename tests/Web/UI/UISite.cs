/*
 * Deploys the shared test site once, before the UI fixtures run, and serves it to them. Start
 * gathers the site's files, the npm packages and the needed assemblies as entries, creates the
 * in-memory server and builds the database inside the site's domain. Get and PostBack both go
 * through Send, which builds the request, carries a cookie along and wraps the reply in a
 * SiteResponse. BrowserUri adds a loopback listener over the same host on first use, and Stop
 * releases both servers. The server fields are static and shared by all tests, so Start must run
 * before any request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Test;
using EvvaVik.ZalriNia.Framework.Tests.Data;
using EvvaVik.ZalriNia.Framework.Tests.Web.Hosting;
using EvvaVik.ZalriNia.Framework.Web;
using EvvaVik.ZalriNia.Framework.Web.Hosting;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // The test site of the UI tests (Web/UI/Site), deployed once for all of them by the test helpers'
    // WebApplicationEnvironment: its pages, in Bin the framework, this assembly (the site's helper
    // types) and SQLite, in lib/ jQuery, jQuery UI and TinyMCE from the npm registry. Requests go
    // to an InMemoryWebServer; the browser tests reach the same host through a WebApplicationServer.
    [SetUpFixture]
    public class UISite
    {
        /// <summary>
        /// The test assembly's directory; the site sources, the npm folder and the deployed site
        /// all sit under it.
        /// </summary>
        private static readonly string BinPath = AppDomain.CurrentDomain.BaseDirectory;
        private static InMemoryWebServer server;
        /// <summary>
        /// Created only on the first read of BrowserUri, so runs without browser tests open no
        /// port.
        /// </summary>
        private static WebApplicationServer browserServer;

        [OneTimeSetUp]
        public void Start()
        {
            // Every file under the site folder becomes an entry at its path relative to that
            // folder; the +1 skips the separator, so Site/App_Data/Items.st becomes
            // App_Data/Items.st.
            string site = Path.Combine(BinPath, "Web", "UI", "Site");
            List<WebApplicationEntry> entries = Directory.GetFiles(site, "*", SearchOption.AllDirectories)
                .Select(file => FileEntry(file.Substring(site.Length + 1), file)).ToList();
            string modules = InstallStaticFiles();
            entries.Add(FileEntry("lib/jquery.js", Path.Combine(modules, "jquery", "dist", "jquery.js")));
            // Only the built script, the stylesheet and the images of the jQuery UI package are
            // deployed; stripping modules plus /jquery-ui-dist/ turns
            // node_modules/jquery-ui-dist/images/x.png into lib/images/x.png.
            foreach (string file in Directory.GetFiles(Path.Combine(modules, "jquery-ui-dist"), "*", SearchOption.AllDirectories)
                .Where(file => file.EndsWith("jquery-ui.js") || file.EndsWith("jquery-ui.css") || file.Contains("images")))
                entries.Add(FileEntry("lib/" + file.Substring(modules.Length + "/jquery-ui-dist/".Length), file));
            // Every TinyMCE file is kept at its relative path under lib/tinymce/, where the
            // scripts page references tinymce.min.js.
            foreach (string file in Directory.GetFiles(Path.Combine(modules, "tinymce"), "*", SearchOption.AllDirectories))
                entries.Add(FileEntry("lib/tinymce/" + file.Substring(modules.Length + "/tinymce/".Length), file));
            // The framework's assemblies, this test assembly and the SQLite provider are deployed
            // as assemblies, and the provider's config file is copied into Bin beside it.
            entries.Add(new WebApplicationEntry(typeof(DataManager).Assembly, AssemblyRelatedFile.Assembly));
            entries.Add(new WebApplicationEntry(typeof(WebManager).Assembly, AssemblyRelatedFile.Assembly));
            entries.Add(new WebApplicationEntry(typeof(UISite).Assembly, AssemblyRelatedFile.Assembly));
            entries.Add(new WebApplicationEntry(typeof(System.Data.SQLite.SQLiteConnection).Assembly, AssemblyRelatedFile.Assembly));
            entries.Add(FileEntry("Bin/System.Data.SQLite.dll.config", Path.Combine(BinPath, "System.Data.SQLite.dll.config")));
            server = new InMemoryWebServer("/", WebApplicationEnvironment.Create(Path.Combine(BinPath, "UISite"), entries.ToArray()));
            // Create builds its path from the current domain's base directory, so it runs through
            // DoCallBack inside the site's domain, where that directory is the deployed site.
            server.WebApplicationHost.AppDomain.DoCallBack(SiteDatabase.Create);
        }

        [OneTimeTearDown]
        public void Stop()
        {
            // Each server is released only if it was created, and the fields are cleared so that a
            // later setup starts afresh.
            if (browserServer != null)
                browserServer.Dispose();
            browserServer = null;
            if (server != null)
                server.Close();
            server = null;
        }

        // The base address of the site on a loopback port, for the browser.
        internal static Uri BrowserUri
        {
            get
            {
                if (browserServer == null)
                {
                    // Port 0 lets the system choose a free port; the listener serves the same host
                    // as the in-memory server, so browser and direct requests share one
                    // application and database.
                    browserServer = new WebApplicationServer(IPAddress.Loopback, 0);
                    browserServer.WebApplications.Add(server.WebApplicationHost);
                }
                // The URL carries the port actually bound, read from the first endpoint.
                return new Uri("http://127.0.0.1:" + browserServer.EndPoints[0].Port.ToString(CultureInfo.InvariantCulture) + "/");
            }
        }

        // GET of a page; a response keeps its cookies for the next request.
        internal static SiteResponse Get(string pathAndQuery, string cookie = null)
        {
            return Send("GET", pathAndQuery, null, cookie);
        }

        // A postback of the page that the response shows: its hidden fields, then the given
        // fields (name, value, ...), sent to the form's action.
        internal static SiteResponse PostBack(SiteResponse page, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Collects every hidden input, such as the view state, in the attribute order the
            // pattern expects (type, name, id, value); a hidden input written in another order is
            // not picked up.
            foreach (Match hidden in Regex.Matches(page.Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                values[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            // Fields come as name, value pairs, so their count must be even; a field matching a
            // hidden one, such as __EVENTTARGET, replaces its value.
            for (int i = 0; i < fields.Length; i += 2)
                values[fields[i]] = fields[i + 1];
            foreach (KeyValuePair<string, string> value in values)
                body.Append(body.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(value.Key)).Append('=').Append(HttpUtility.UrlEncode(value.Value));
            // The action is decoded and its leading ./ or / trimmed because Send prefixes the host
            // root; ./Data.aspx?mode=paged becomes Data.aspx?mode=paged, so the postback keeps the
            // query string.
            string action = HttpUtility.HtmlDecode(Regex.Match(page.Html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Send("POST", action.TrimStart('.', '/'), body.ToString(), page.Cookie);
        }

        private static SiteResponse Send(string method, string pathAndQuery, string body, string cookie)
        {
            // Every request is addressed to localhost and answered by the in-memory server, not
            // sent over the network.
            WebApplicationHostRequest request = new WebApplicationHostRequest((HttpWebRequest)WebRequest.Create("http://localhost/" + pathAndQuery)) { Method = method };
            // The same browser user agent is sent on every request, so the site renders each page
            // for that browser.
            request.RawHeaders.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Safari/537.36");
            if (cookie != null)
                request.RawHeaders.Add(HttpRequestHeader.Cookie, cookie);
            if (body != null)
            {
                request.RawHeaders.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                Http.SetBody(request, body);
            }
            HttpWebResponse response = server.Request(request);
            // Only the text before the first semicolon is kept, dropping attributes such as path;
            // with no Set-Cookie the incoming cookie carries over, so a chain of requests keeps
            // one session.
            string setCookie = response.Headers[HttpResponseHeader.SetCookie];
            return new SiteResponse((int)response.StatusCode, response.ContentType, response.Headers[HttpResponseHeader.Location], Http.ReadBody(response),
                setCookie != null ? setCookie.Split(';')[0] : cookie);
        }

        private static WebApplicationEntry FileEntry(string relativePath, string file)
        {
            // The entry holds a delegate, so the file is opened only when the environment calls
            // it.
            return new WebApplicationEntry(relativePath, () => File.OpenRead(file));
        }

        // jQuery, jQuery UI and TinyMCE from the npm registry, installed once beside the test
        // assembly; gives the node_modules folder.
        private static string InstallStaticFiles()
        {
            string prefix = Path.Combine(BinPath, "npm");
            string modules = Path.Combine(prefix, "node_modules");
            // An existing TinyMCE package.json is taken as a finished install, so npm runs only
            // when it is absent.
            if (File.Exists(Path.Combine(modules, "tinymce", "package.json")))
                return modules;
            // --no-save keeps npm from writing a package file under the prefix; the pinned
            // versions fix what the tests expect, such as the jQuery banner that ScriptTest
            // checks.
            using (Process npm = Process.Start(new ProcessStartInfo("npm", "install --prefix \"" + prefix + "\" --no-audit --no-fund --no-save --loglevel=error jquery@1.12.4 jquery-ui-dist@1.12.1 tinymce@4.9.11") { UseShellExecute = false }))
            {
                npm.WaitForExit();
                // A failed install stops the whole setup through this assertion.
                Assert.That(npm.ExitCode, Is.EqualTo(0), "npm install");
            }
            return modules;
        }
    }

    // Runs in the site's domain: the Item table of App_Data/Items.st over the site's SQLite
    // connection.
    internal static class SiteDatabase
    {
        internal static void Create()
        {
            // The base directory here is the deployed site, so this reads the site's own statement
            // file.
            Db.CreateTables("sqlite", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Items.st"));
        }
    }

    internal sealed class SiteResponse
    {
        internal SiteResponse(int status, string contentType, string location, string html, string cookie)
        {
            Status = status;
            ContentType = contentType;
            Location = location;
            Html = html;
            Cookie = cookie;
        }

        internal int Status { get; private set; }

        internal string ContentType { get; private set; }

        internal string Location { get; private set; }

        internal string Html { get; private set; }

        internal string Cookie { get; private set; }

        // The inner HTML of the element with the id, up to its first closing tag.
        internal string Element(string id)
        {
            // The id must follow a space inside the opening tag, and \1 makes the closing tag
            // match the opening tag's name; Singleline lets the content span lines, so <span
            // id="out">n=7 ...</span> yields n=7 ...
            Match match = Regex.Match(Html, "<(\\w+)[^>]* id=\"" + Regex.Escape(id) + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
            // On failure the whole page goes into the message.
            Assert.That(match.Success, Is.True, "element " + id + " in " + Html);
            return match.Groups[2].Value;
        }
    }
}
