using System.Text.RegularExpressions;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Defaults.aspx of the test site, whose Web.config sets defaults for Panel, NumericBox,
    // DateBox and TimeBox.
    [TestFixture]
    public class DefaultsTest
    {
        [Test]
        public void ConfiguredPropertiesAreDefaultsOfTheControls()
        {
            string html = UISite.Get("Defaults.aspx").Html;
            StringAssert.Contains("<div id=\"Configured\" class=\"cfg-panel\">", html);
            StringAssert.Contains("<div id=\"Own\" class=\"own\">", html, "the markup overrides a default");
            // The three boxes take their defaults too.
            Assert.That(Regex.Match(html, @"\$\('#Number'\);[^}]*stepValue: (\d+),").Groups[1].Value, Is.EqualTo("5"));
            StringAssert.IsMatch("<input [^>]*id=\"Date\"[^>]* class=\"cfg-date\"", html);
            // A browser time box writes min and max from 00:00 to 23:59, and its step in seconds.
            StringAssert.IsMatch("<input [^>]*id=\"Midnight\" class=\"cfg-time\" min=\"00:00\" max=\"23:59\" step=\"900\" />", html);
            StringAssert.IsMatch("<input [^>]*id=\"Beyond\" class=\"cfg-time\" />", html);
        }
    }
}
