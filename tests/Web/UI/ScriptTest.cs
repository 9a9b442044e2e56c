/*
 * Fetches the scripts page once and checks that each script and style reference appears once and
 * in a fixed order. Each framework resource URL found there is fetched again through AssertServed,
 * which checks the status, the content type and a marker text in the body.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using EvvaVik.ZalriNia.Framework.Web.UI;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Scripts.aspx of the test site registers scripts and styles, some twice.
    [TestFixture]
    public class ScriptTest
    {
        [Test]
        public void ScriptsAndStylesAreRegisteredOnceInOrder()
        {
            string html = UISite.Get("Scripts.aspx").Html;
            // Attribute values are HTML-encoded in the markup, so each URL is decoded before it is
            // compared or requested.
            string[] scripts = Regex.Matches(html, "<script src=\"([^\"]*)\"").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
            Assert.That(scripts.Length, Is.EqualTo(7), html);
            Assert.That(scripts.Take(2), Is.EqualTo(new[] { "lib/jquery.js", "lib/jquery-ui.js" }));
            AssertServed(scripts[2], "text/javascript", "confirm");
            AssertServed(scripts[3], "text/javascript", "spinedit");
            Assert.That(scripts[4], Is.EqualTo("lib/tinymce/tinymce.min.js?v=4"));
            // The compound file, file by file.
            Assert.That(scripts[5], Is.EqualTo("site.js"));
            AssertServed(scripts[6], "text/javascript", "iframeDialog");
            // The helper's function definition must appear exactly once, although the page
            // registers some scripts twice.
            Assert.That(Regex.Matches(html, "function __EvvaVik_ZalriNia_Framework_Web_UI_ClientScriptUtility_FireEvent").Count, Is.EqualTo(1));
            AssertServed(scripts[0], "application/javascript", "jQuery JavaScript Library v1.12.4");

            // The framework's styles go before the page's own link, a later one after it.
            string head = html.Substring(0, html.IndexOf("</head>"));
            // Three forms are matched in document order: a plain link, a stylesheet link with rel
            // and type written first, and an inline style block. A match fills only one of the
            // three groups, so joining them gives that one value.
            string[] styles = Regex.Matches(head, "<link href=\"([^\"]*)\"|<link rel=\"stylesheet\" type=\"text/css\" href=\"([^\"]*)\"|<style type=\"text/css\">([^<]*)</style>").Cast<Match>()
                .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value).Trim()).ToArray();
            Assert.That(styles.Length, Is.EqualTo(6), head);
            Assert.That(styles[0], Is.EqualTo("lib/jquery-ui.css"));
            AssertServed(styles[1], "text/css", ".ui-confirm");
            // The third style is inline CSS whose background URL points at an image resource; the
            // pattern pulls that URL out so it can be fetched as a GIF.
            string icon = Regex.Match(styles[2], @"^\.ui-confirm \.ui-confirm-icon \{ background: url\((.*)\) 50% 50% no-repeat; \}$").Groups[1].Value;
            AssertServed(icon, "image/gif", "GIF89a");
            AssertServed(styles[3], "text/css", ".ui-spinedit");
            Assert.That(styles.Skip(4), Is.EqualTo(new[] { "site.css", ".late { }" }));
        }

        private static void AssertServed(string url, string contentType, string text)
        {
            // Resource URLs may be rooted, and Send already prefixes the host root, so the leading
            // slash is trimmed to avoid a double slash.
            SiteResponse response = UISite.Get(url.TrimStart('/'));
            Assert.That(response.Status, Is.EqualTo(200), url);
            Assert.That(response.ContentType, Does.StartWith(contentType), url);
            StringAssert.Contains(text, response.Html, url);
        }
    }
}
