/*
 * Requests Controls.aspx through UISite and checks the returned HTML with regular expressions. A
 * GET carrying a query string and a cookie is checked first; a postback of field values from that
 * page comes next; a reload request that redirects comes last. Options and Validator turn a select
 * element and a validator span into short strings for comparison.
 */
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Controls.aspx of the test site (code-behind ControlsPage), read as a browser gets it.
    [TestFixture]
    public class ControlsTest
    {
        [Test]
        public void FormControlsRenderAndValidate()
        {
            // The second argument supplies the cookie that appears as c=cookie in the message.
            SiteResponse page = UISite.Get("Controls.aspx?q=query", "c=cookie");
            Assert.That(page.Status, Is.EqualTo(200), page.Html);
            string html = page.Html;
            // Parameters of every source.
            Assert.That(page.Element("message"), Is.EqualTo("q=query s=session c=cookie p=page t=2147483647 v=held"));
            // Lists over the ObjectDataSource; item text is encoded.
            Assert.That(Options(page.Element("Drop")), Is.EqualTo(new[] { "|(choose &lt;one&gt;)", "1|it1", "2|it2", "3|it3" }));
            // Unlike Drop, List has no leading empty entry.
            Assert.That(Options(page.Element("List")), Is.EqualTo(new[] { "1|it1", "2|it2", "3|it3" }));
            // Three radio inputs are expected, each with a single-digit value.
            Assert.That(Regex.Matches(page.Element("Radios"), "type=\"radio\" name=\"Radios\" value=\"\\d\"").Count, Is.EqualTo(3));
            // The setters give the form its default button and focus.
            StringAssert.Contains("onkeypress=\"javascript:return window.WebForm_FireDefaultButton(event, 'Two')\"", html);
            StringAssert.Contains("window.WebForm_AutoFocus('Name');", html);
            // The editor: its script, its rows and the language of the page's culture.
            StringAssert.Contains("<textarea name=\"Editor\" cols=\"20\" rows=\"5\" id=\"Editor\">&lt;p&gt;hi&lt;/p&gt;</textarea>", html);
            StringAssert.Contains("tinyMCE.init({\"mode\":\"exact\",\"elements\":\"Editor\",\"language\":\"en\",", html);
            StringAssert.Contains("\"cache_suffix\":\"v=4\"});", html);
            // The configured-default wrappers render as their bases.
            StringAssert.IsMatch("<div id=\"Box\" class=\"cfg-panel\">\\s*literal\\s*</div>", html);
            StringAssert.Contains("<img id=\"Picture\" src=\"x.gif\" />", html);
            StringAssert.IsMatch(">\\s*anonymous", html);
            StringAssert.Contains("id=\"SignIn_UserName\"", html);
            StringAssert.IsMatch("<table id=\"Listed\"[^>]*>\\s*<tr>\\s*<td>it1</td>", html);
            StringAssert.Contains("Sys.WebForms.PageRequestManager._initialize('Scripts', document.getElementById('f'));", html);
            // A radio button with a label and no text, and the control that it enables.
            StringAssert.Contains("<input id=\"Choice\" type=\"radio\" name=\"g\" value=\"Choice\" onclick=\"javascript:__EvvaVik_ZalriNia_Framework_Web_UI_WebControls_RadioButton_Changed(null);\" /><label for=\"Choice\"></label>", html);
            StringAssert.Contains("Choice.relationcontrol = \"Name\";", html);
            // The validators' messages are formatted with the name of the field.
            Assert.That(Validator(html, "Required"), Is.EqualTo("hidden:Name is required"));

            // Fields are passed as name, value pairs; Day receives "13/45/2020", which is not a
            // valid date.
            SiteResponse posted = UISite.PostBack(page, "Name", "abc", "Day", "13/45/2020", "Editor", "<p>changed</p>", "One", "one");
            html = posted.Html;
            Assert.That(posted.Status, Is.EqualTo(200), html);
            // "abc" is not empty, so Required stays hidden, while each of the other validators
            // rejects it or the bad Day and is shown.
            Assert.That(new[] { "Required", "Range", "Compare", "Pattern", "Custom", "DayCheck" }.Select(id => Validator(html, id)), Is.EqualTo(new[] {
                "hidden:Name is required", "shown:Name is out of range", "shown:Name differs", "shown:Name is not digits", "shown:Name is refused", "shown:not a date" }));
            // The posted editor text comes back HTML-encoded.
            StringAssert.Contains("id=\"Editor\">&lt;p&gt;changed&lt;/p&gt;</textarea>", html);

            SiteResponse reload = UISite.Get("Controls.aspx?reload=1");
            // reload=1 is answered with a 302 whose Location points to the same URL.
            Assert.That(reload.Status, Is.EqualTo(302));
            Assert.That(reload.Location, Is.EqualTo("/Controls.aspx?reload=1"));
        }

        /// <summary>
        /// Each option becomes "value|text", with selected allowed before or after value and the
        /// text trimmed; for example, &lt;option value="1"&gt;it1&lt;/option&gt; gives "1|it1", and
        /// an empty value gives "|(choose &amp;lt;one&amp;gt;)".
        /// </summary>
        private static string[] Options(string select)
        {
            return Regex.Matches(select, "<option (?:selected=\"selected\" )?value=\"([^\"]*)\"(?: selected=\"selected\")?>\\s*([^<]*?)\\s*</option>").Cast<Match>()
                .Select(m => m.Groups[1].Value + "|" + m.Groups[2].Value).ToArray();
        }

        /// <summary>
        /// The span found by id reads "hidden:" plus its text when its style starts with
        /// visibility:hidden, and "shown:" plus its text otherwise; if no span matches, the test
        /// fails with the id as its message.
        /// </summary>
        private static string Validator(string html, string id)
        {
            Match match = Regex.Match(html, "<span id=\"" + id + "\" style=\"(visibility:hidden;)?color:Red;\">([^<]*)</span>");
            Assert.That(match.Success, Is.True, id);
            return (match.Groups[1].Success ? "hidden:" : "shown:") + match.Groups[2].Value;
        }
    }
}
