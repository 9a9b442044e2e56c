/*
 * Extension methods that let any IWebElement search with one FindElementBy or FindElementsBy call.
 * Each builds a single By locator and runs it from that element, so the search covers only the
 * element's subtree. Single-result forms go through FindElement and throw when nothing matches.
 * Plural forms go through FindElements and return an empty collection instead.
 */
using System.Collections.ObjectModel;
using OpenQA.Selenium;

namespace EvvaVik.ZalriNia.Framework.Test
{
    public static class SeleniumWebElementExtensions
    {
        public static IWebElement FindElementById(this IWebElement webElement, string idToFind)
        {
            // Ids are meant to be unique in the page, but only matches inside this element's
            // subtree are returned.
            return webElement.FindElement(By.Id(idToFind));
        }

        public static IWebElement FindElementByTagName(this IWebElement webElement, string tagNameToFind)
        {
            return webElement.FindElement(By.TagName(tagNameToFind));
        }

        public static ReadOnlyCollection<IWebElement> FindElementsByTagName(this IWebElement webElement, string tagNameToFind)
        {
            return webElement.FindElements(By.TagName(tagNameToFind));
        }

        public static IWebElement FindElementByName(this IWebElement webElement, string nameToFind)
        {
            return webElement.FindElement(By.Name(nameToFind));
        }

        public static ReadOnlyCollection<IWebElement> FindElementsByName(this IWebElement webElement, string nameToFind)
        {
            return webElement.FindElements(By.Name(nameToFind));
        }

        /// <summary>
        /// The selector is matched against descendants of this element, not against the element
        /// itself.
        /// </summary>
        public static IWebElement FindElementByCssSelector(this IWebElement webElement, string cssSelectorToFind)
        {
            return webElement.FindElement(By.CssSelector(cssSelectorToFind));
        }

        public static ReadOnlyCollection<IWebElement> FindElementsByCssSelector(this IWebElement webElement, string cssSelectorToFind)
        {
            return webElement.FindElements(By.CssSelector(cssSelectorToFind));
        }

        public static IWebElement FindElementByClassName(this IWebElement webElement, string classNameToFind)
        {
            return webElement.FindElement(By.ClassName(classNameToFind));
        }

        public static ReadOnlyCollection<IWebElement> FindElementsByClassName(this IWebElement webElement, string classNameToFind)
        {
            return webElement.FindElements(By.ClassName(classNameToFind));
        }

        /// <summary>
        /// A relative expression such as ".//a" starts at this element, while one starting with "/"
        /// or "//" searches the whole document.
        /// </summary>
        public static IWebElement FindElementByXPath(this IWebElement webElement, string xpathToFind)
        {
            return webElement.FindElement(By.XPath(xpathToFind));
        }

        public static ReadOnlyCollection<IWebElement> FindElementsByXPath(this IWebElement webElement, string xpathToFind)
        {
            return webElement.FindElements(By.XPath(xpathToFind));
        }

        public static IWebElement GetParentElement(this IWebElement webElement)
        {
            // The relative XPath ".." selects the parent node; for example, called on an li it
            // returns the enclosing ul or ol.
            return webElement.FindElement(By.XPath(".."));
        }
    }
}
