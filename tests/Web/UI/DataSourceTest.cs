using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Data.aspx of the test site: a grid over a CommonDbDataSource, with the statements of
    // App_Data/Items.st over SQLite (items 1 to 25).
    [TestFixture]
    public class DataSourceTest
    {
        [Test]
        public void GridPagesAndOrdersThroughSqlTemplates()
        {
            // The pager parameters select the second page in the statement itself.
            SiteResponse page = UISite.Get("Data.aspx?mode=paged");
            Assert.That(Ids(page), Is.EqualTo(Enumerable.Range(1, 10)));
            StringAssert.Contains("Page$3", page.Html, "the grid counts three pages");
            Assert.That(Ids(UISite.PostBack(page, "__EVENTTARGET", "G", "__EVENTARGUMENT", "Page$2")), Is.EqualTo(Enumerable.Range(11, 10)));
            Assert.That(Ids(UISite.PostBack(page, "__EVENTTARGET", "G", "__EVENTARGUMENT", "Page$3")), Is.EqualTo(Enumerable.Range(21, 5)));

            // The composite statement puts the select into the ordered one.
            Assert.That(Ids(UISite.Get("Data.aspx?mode=ordered")), Is.EqualTo(Enumerable.Range(16, 10).Reverse()));

            Assert.That(UISite.Get("Data.aspx?mode=beyond").Element("out"), Is.EqualTo("rows=25 start=0 total=25"));
        }

        [Test]
        public void ControlParameterTakesTheControlValueOrKeepsItsOwn()
        {
            SiteResponse page = UISite.Get("Data.aspx");
            Assert.That(Ids(page), Is.EqualTo(Enumerable.Range(20, 6)), "the value is trimmed");
            // With nothing selected yet, no unknown value is appended to the bound items.
            Assert.That(Regex.Matches(page.Element("Pick"), "value=\"(\\d*)\"").Cast<Match>().Select(m => m.Groups[1].Value), Is.EqualTo(new[] { "20", "21", "22", "23", "24", "25" }));
            Assert.That(Ids(UISite.PostBack(page, "Min", "5")), Is.EqualTo(Enumerable.Range(5, 10)));
            Assert.That(Ids(UISite.PostBack(page, "Min", "5", "freeze", "1")), Is.EqualTo(Enumerable.Range(20, 6)));
        }

        private static int[] Ids(SiteResponse page)
        {
            Assert.That(page.Status, Is.EqualTo(200), page.Html);
            return Regex.Matches(page.Html, @"<td>(\d+)</td><td>n\d+</td>").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        }
    }
}
