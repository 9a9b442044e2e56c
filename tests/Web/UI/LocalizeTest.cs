/*
 * Requests the localized page once and checks each rendered element: texts from the page's local
 * resources and from the global ones, a label with no resource keeping its markup text, a
 * formatted message, and a hidden message that renders empty.
 */
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Localize.aspx of the test site, with App_LocalResources/Localize.aspx.resx and
    // App_GlobalResources/Strings.resx.
    [TestFixture]
    public class LocalizeTest
    {
        [Test]
        public void TextsComeFromLocalAndGlobalResources()
        {
            SiteResponse page = UISite.Get("Localize.aspx");
            Assert.That(page.Element("local"), Is.EqualTo("local title"), "the key is the ID");
            Assert.That(page.Element("global"), Is.EqualTo("global title"));
            Assert.That(page.Element("label"), Is.EqualTo("<label for=\"Box\">keep</label>"), "no resource keeps the text");
            Assert.That(page.Element("message"), Is.EqualTo("3 of 10"));
            Assert.That(page.Element("hidden"), Is.Empty, "a message is hidden unless made visible");
        }
    }
}
