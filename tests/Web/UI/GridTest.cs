using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Test;
using NUnit.Framework;
using OpenQA.Selenium;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Grid.aspx of the test site: grid fields, a dialog, repeaters and spin boxes; its scripts
    // run in headless Chromium through the test helpers' SeleniumWebDriverManager.
    [TestFixture]
    public class GridTest
    {
        [Test]
        public void FieldsRenderTheirCells()
        {
            SiteResponse page = UISite.Get("Grid.aspx");
            string html = page.Html;
            Assert.That(page.Status, Is.EqualTo(200), html);
            // BoundField keeps spaces and breaks; RowStyleField styles the flagged row.
            StringAssert.Contains("<tr class=\"flagged\">\r\n\t\t\t<td>one&nbsp;&nbsp;&lt;b&gt;</td>", html);
            StringAssert.Contains("<tr>\r\n\t\t\t<td>two<br />lines</td>", html);
            // HyperLinkField opens the dialog with a GET or a POST of its parameters.
            StringAssert.Contains("<a onclick=\"jQuery(&#39;#Details&#39;).iframeDialog({ url: &#39;Page.aspx?n=4&#39;, method: null, data: null, width: 400, height: 250 }); return false;\" href=\"Page.aspx?n=4\">1</a>", html);
            StringAssert.Contains("<a onclick=\"jQuery(&#39;#Details&#39;).iframeDialog({ url: &#39;Page.aspx&#39;, method: &#39;POST&#39;, data: {&quot;n&quot;:&quot;9&quot;}, width: 400, height: 250 }); return false;\" href=\"Page.aspx\">2</a>", html);
            StringAssert.Contains("<div id=\"Details\" title=\"Details\" style=\"display:none;height:250px;width:400px;\">", html);
            // SelectField ticks by the data; RadioButtonField shows the row that matches.
            StringAssert.Contains("<input id=\"Grid_ctl02_ctl02_0\" type=\"checkbox\" name=\"Grid$ctl02$ctl02\" checked=\"checked\" class=\"SFF-SelectField-Flag\" />", html);
            StringAssert.Contains("<input id=\"Grid_ctl03_ctl02_1\" type=\"checkbox\" name=\"Grid$ctl03$ctl02\" class=\"SFF-SelectField-Flag\" />", html);
            StringAssert.IsMatch("<input id=\"Grid_ctl02_ctl03_0\" type=\"radio\" [^>]* checked=\"checked\" /><label for=\"Grid_ctl02_ctl03_0\">pick</label>", html);
            StringAssert.IsMatch("<input id=\"Grid_ctl03_ctl03_1\" type=\"radio\" [^>]*\\);\" /><label", html);
            StringAssert.Contains("<td>t1</td><td><img src=\"i1.gif\" /></td>", html);
            // An empty repeater hides its header and footer; a forward-only source keeps its first row.
            Assert.That(page.Element("empty"), Is.Empty);
            Assert.That(page.Element("rows"), Is.EqualTo("[1,2,]"));
        }

        [Test]
        public void ScriptsWorkInTheBrowser()
        {
            SeleniumWebDriverManager.Execute(UISite.BrowserUri, driver =>
            {
                driver.Navigate().GoToUrl(new Uri(UISite.BrowserUri, "Grid.aspx"));

                // Spin boxes: the configured step of 5 up to the maximum of 12, the arrow keys,
                // and a time box that steps by a quarter of an hour.
                IWebElement number = driver.FindElement(By.Id("Number"));
                Assert.That(Spin(driver, "Number", "up"), Is.EqualTo("6"));
                Assert.That(Spin(driver, "Number", "up"), Is.EqualTo("11"));
                Assert.That(Spin(driver, "Number", "up"), Is.EqualTo("11"));
                number.SendKeys(Keys.ArrowDown);
                Assert.That(number.GetAttribute("value"), Is.EqualTo("6"));
                Assert.That(Spin(driver, "Time", "up"), Is.EqualTo("11:00"));
                Assert.That(Spin(driver, "Time", "down"), Is.EqualTo("10:45"));

                // The header box of the select field ticks and clears every row.
                IWebElement all = driver.FindElement(By.Id("Grid_ctl01_ctl00_-1"));
                all.Click();
                Assert.That(Ticked(driver), Is.EqualTo("True,True"));
                all.Click();
                Assert.That(Ticked(driver), Is.EqualTo("False,False"));

                // The links open the page in the dialog's frame, by GET and by POST.
                driver.FindElement(By.CssSelector("a[href='Page.aspx?n=4']")).Click();
                Assert.That(FrameText(driver, "n="), Does.StartWith("n=4 "));
                Assert.That(driver.FindElement(By.CssSelector(".ui-dialog-title")).Text, Is.EqualTo("Details"));
                driver.FindElement(By.CssSelector(".ui-dialog-titlebar-close")).Click();
                driver.FindElement(By.CssSelector("a[href='Page.aspx']")).Click();
                Assert.That(FrameText(driver, "n=9"), Does.StartWith("n=9 "));
            });
        }

        private static string Spin(SeleniumWebDriver driver, string id, string direction)
        {
            driver.FindElement(By.XPath("//input[@id='" + id + "']/following-sibling::span/span[contains(@class, 'ui-spinedit-" + direction + "')]")).Click();
            return driver.FindElement(By.Id(id)).GetAttribute("value");
        }

        private static string Ticked(SeleniumWebDriver driver)
        {
            return driver.FindElement(By.Id("Grid_ctl02_ctl02_0")).Selected + "," + driver.FindElement(By.Id("Grid_ctl03_ctl02_1")).Selected;
        }

        // The text of #out in the dialog's frame, once it starts with the prefix (or after 10 s).
        private static string FrameText(SeleniumWebDriver driver, string prefix)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                driver.SwitchTo().Frame(driver.FindElement(By.CssSelector("#Details iframe")));
                try
                {
                    string text = driver.FindElements(By.Id("out")).Select(e => e.Text).FirstOrDefault() ?? "";
                    if (text.StartsWith(prefix) || watch.ElapsedMilliseconds > 10000)
                        return text;
                }
                finally
                {
                    driver.SwitchTo().DefaultContent();
                }
                Thread.Sleep(100);
            }
        }
    }
}
