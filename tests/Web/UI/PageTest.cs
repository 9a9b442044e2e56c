using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Page.aspx of the test site: a framework Page on a framework MasterPage.
    [TestFixture]
    public class PageTest
    {
        [Test]
        public void MembersAreSetFromRequestAndConfiguration()
        {
            SiteResponse page = UISite.Get("Page.aspx?n=7&tag=a&tag=b&code=xy&m=3");
            Assert.That(page.Status, Is.EqualTo(200), page.Html);
            Assert.That(page.Element("out"), Does.StartWith("n=7 tags=a,b code=xy kept=kept7 items=25 db=Open previous="));
            Assert.That(page.Element("out"), Does.EndWith(" logger=True local=Hello you"));
            Assert.That(page.Element("master"), Is.EqualTo("m=3 mkept=3"));
            // The connection of the last request was disposed at its end.
            Assert.That(UISite.Get("Page.aspx?n=1").Element("out"), Does.Contain(" previous=disposed "));

            Assert.That(UISite.Get("Page.aspx").Status, Is.EqualTo(400), "a required parameter is missing");
            Assert.That(UISite.Get("Page.aspx?n=x").Status, Is.EqualTo(400), "a parameter does not convert");
            Assert.That(UISite.Get("Page.aspx?n=1&code=long").Status, Is.EqualTo(400), "a parameter is not valid");
            Assert.That(UISite.Get("Page.aspx?n=1&m=x").Status, Is.EqualTo(400), "a master page parameter does not convert");
            Assert.That(UISite.Get("Page.aspx?n=1&deny=1").Status, Is.EqualTo(403));
        }

        // The page derives from VerbosePage; with Trace="true" it renders the trace, and
        // its view state (with the members of page and master page) goes through a postback.
        [Test]
        public void TracedPageKeepsViewStateMembersOnPostBack()
        {
            SiteResponse page = UISite.Get("Page.aspx?n=5&m=2");
            StringAssert.Contains("Trace Information", page.Html);
            SiteResponse posted = UISite.PostBack(page);
            Assert.That(posted.Status, Is.EqualTo(200), posted.Html);
            // Parameters are read on the first request only.
            Assert.That(posted.Element("out"), Does.StartWith("n=0 tags=- code= kept=kept5 "));
            Assert.That(posted.Element("master"), Is.EqualTo("m=0 mkept=2"));
            StringAssert.Contains("Trace Information", posted.Html);
        }
    }
}
