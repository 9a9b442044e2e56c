/*
 * Tests ConfigurationLoader and its value machinery against the test project's configuration. It
 * covers merged appSettings and siteSettings, and section lookup with and without throwing. It
 * covers ${namespace:key} expansion through resolver delegates chained with +, and date formatting
 * in a given culture. It also covers the framework's typed configuration elements. ElementsSection
 * is a local section type that reads a hand-written XML fragment through DeserializeElement, so
 * element collections are tested without a configuration file. Paths built from it still resolve
 * against the test directory.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.Text;
    using NUnit.Framework;

    [TestFixture]
    public class ConfigurationTest
    {
        [Test]
        public void LoaderMergesSettingsFindsSectionsAndResolvesValuesAndPaths()
        {
            // siteSettings lies under appSettings; a key in both takes the appSettings value.
            Assert.That(ConfigurationLoader.AppSettings["test.site"], Is.EqualTo("site"));
            Assert.That(ConfigurationLoader.AppSettings["test.shared"], Is.EqualTo("fromApp"));

            var site = ConfigurationLoader.GetSection<NameValueCollection>(ConfigurationLoader.SiteSettingsSectionName);
            // The site section read on its own still keeps its value for the shared key.
            Assert.That(site["test.shared"], Is.EqualTo("fromSite"));

            // $$ stands for a single dollar sign, so the trailing $$1 yields $1 and is not read as
            // a variable.
            Assert.That(ConfigurationLoader.ResolveValue("${appSettings:test.site}-$$1"), Is.EqualTo("site-$1"));
            // The VariableString overload expands the same way as the string one.
            Assert.That(ConfigurationLoader.ResolveValue(new VariableString("${appSettings:test.dir}")), Is.EqualTo("logs"));

            var section = new ElementsSection();
            string expected = Path.Combine(TestContext.CurrentContext.TestDirectory, "logs", "a.txt");
            // The relative result is anchored at the test directory, giving
            // TestDirectory/logs/a.txt.
            Assert.That(ConfigurationLoader.ResolvePath(section, "${appSettings:test.dir}/a.txt"), Is.EqualTo(expected));
        }

        [Test]
        public void MissingOrMistypedSectionAndUnknownVariable()
        {
            // With throwing turned off, a missing section gives null; the default form throws for
            // the same name.
            Assert.That(ConfigurationLoader.GetSection<NameValueCollection>("evvavik.zalrinia/testMissing", false), Is.Null);
            Assert.Throws<ConfigurationErrorsException>(() => ConfigurationLoader.GetSection<NameValueCollection>("evvavik.zalrinia/testMissing"));
            // Asking for an existing section under the wrong type throws even with throwing turned
            // off.
            Assert.Throws<ConfigurationErrorsException>(() => ConfigurationLoader.GetSection<ElementsSection>(ConfigurationLoader.SiteSettingsSectionName, false));

            // An unknown key or namespace leaves the value empty; the throwing form names the variable.
            Assert.That(ConfigurationLoader.ResolveValue("a${appSettings:test.none}"), Is.Empty);
            // The resolvers are joined as one multicast delegate; none of them knows the namespace
            // unknown, so Expand throws.
            VariableResolveDelegate resolver = AppSettingsVariableResolver.Default + EnvironmentVariableResolver.Default;
            // The exception's Variable holds the name without the ${ } wrapper.
            var ex = Assert.Throws<VariableException>(() => new VariableString("${unknown:x}").Expand(resolver));
            Assert.That(ex.Variable, Is.EqualTo("unknown:x"));
        }

        [Test]
        public void VariableStringsExpandThroughEachResolver()
        {
            VariableResolveDelegate resolver = AppSettingsVariableResolver.Default + DateTimeVariableResolver.Default
                + EnvironmentVariableResolver.Default + SpecialFolderVariableResolver.Default;
            // This resolver answers only the bare name who and returns null for everything else.
            resolver += (variable, culture, uiCulture) => variable == "who" ? "me" : null;
            Environment.SetEnvironmentVariable("TEST_VAR", "env");

            // $who is the short form without braces, spaces after ${ are allowed, and $$who stays
            // the literal text $who.
            string text = "$who ${ appSettings:test.site} ${environment:TEST_VAR} ${dateTime:utc:yyyy} $$who ${specialFolder:MyDocuments}";
            // The year comes from UtcNow to match the utc form of the dateTime variable.
            string expected = "me site env " + DateTime.UtcNow.Year.ToString(CultureInfo.InvariantCulture) + " $who "
                + Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Assert.That(new VariableString(text).Expand(resolver), Is.EqualTo(expected));
            // Escape makes the text expand back to exactly itself.
            Assert.That(new VariableString(VariableString.Escape("$a${b}")).Expand(resolver), Is.EqualTo("$a${b}"));
            // The type converter wraps the text as a VariableString without expanding it.
            Assert.That(System.ComponentModel.TypeDescriptor.GetConverter(typeof(VariableString)).ConvertFrom("$x"), Has.Property("Value").EqualTo("$x"));
        }

        [Test]
        public void ResolveValuePassesTheCultureOn()
        {
            var german = new CultureInfo("de-DE");
            // The culture passed in decides the month name, so de-DE gives the German name.
            string month = ConfigurationLoader.ResolveValue("${dateTime:local:MMMM}", german, german);
            Assert.That(month, Is.EqualTo(DateTime.Now.ToString("MMMM", german)));
        }

        [Test]
        public void TypedElementsReadFromConfiguration()
        {
            // Each child element fills the collection property of the same name.
            ElementsSection section = ElementsSection.Read(
                "<test>" +
                "<names><add name='a' extra='1' other='x' /><add name='b' /></names>" +
                "<values><add value='v' /><add value='v' /><add value='w' /></values>" +
                "<types><add type='System.ArgumentException' /></types>" +
                "<paths basePath='data'><add path='x.txt' /></paths>" +
                "<urls baseUrl='http://host/'><add url='p' /></urls>" +
                "</test>");

            Assert.That(section.Names.Select(e => e.Name), Is.EqualTo(new[] { "a", "b" }));
            // Attributes other than name are kept as additional parameters on the element.
            Assert.That(section.Names["a"].AdditionalParameters["extra"], Is.EqualTo("1"));
            Assert.That(section.Names["a"].AdditionalParameters.AllKeys, Is.EquivalentTo(new[] { "extra", "other" }));
            // An element with no extra attributes has an empty parameter collection.
            Assert.That(section.Names["b"].AdditionalParameters.Count, Is.Zero);
            // Values are keyed by value, so the repeated v is stored once.
            Assert.That(section.Values.Select(e => e.Value), Is.EqualTo(new[] { "v", "w" }));
            // The type attribute's text is turned into the Type it names.
            Assert.That(section.Types.Single().Type, Is.EqualTo(typeof(ArgumentException)));
            // The path attribute is kept as written; basePath is applied only when resolving.
            Assert.That(section.Paths["x.txt"].Path, Is.EqualTo("x.txt"));
            // Relative to the configuration file's folder, then basePath.
            Assert.That(section.Paths.ResolveAbsolutePath("a.txt"), Is.EqualTo(Path.Combine(TestContext.CurrentContext.TestDirectory, "data", "a.txt")));
            // The url attribute is kept as written; baseUrl is not prefixed here.
            Assert.That(section.Urls["p"].Url, Is.EqualTo("p"));

            // The collections' keyed setters replace the entry under a key.
            section.Paths["x.txt"] = new PathElement("x.txt");
            // A key not yet present adds an entry: one path plus two urls gives 3.
            section.Urls["q"] = new UrlElement("q");
            Assert.That(section.Paths.Count + section.Urls.Count, Is.EqualTo(3));
            // Storing an element under a key other than its own url throws.
            Assert.Throws<ArgumentException>(() => section.Urls["r"] = new UrlElement("q"));

            // An element made in code gets its type property before the type is set.
            Assert.That(new TypeElement<Exception>(typeof(ArgumentException)).Type, Is.EqualTo(typeof(ArgumentException)));
        }

        /// <summary>
        /// Holds one collection of each typed element kind, so that a single XML fragment exercises
        /// them all.
        /// </summary>
        public class ElementsSection : ConfigurationSection
        {
            [ConfigurationProperty("names")]
            public NameElementCollection Names
            {
                get { return (NameElementCollection)this["names"]; }
            }

            [ConfigurationProperty("values")]
            public ValueElementCollection Values
            {
                get { return (ValueElementCollection)this["values"]; }
            }

            [ConfigurationProperty("types")]
            public TypeElementCollection<TypeElement<Exception>, Exception> Types
            {
                get { return (TypeElementCollection<TypeElement<Exception>, Exception>)this["types"]; }
            }

            [ConfigurationProperty("paths")]
            public PathElementCollection Paths
            {
                get { return (PathElementCollection)this["paths"]; }
            }

            [ConfigurationProperty("urls")]
            public UrlElementCollection Urls
            {
                get { return (UrlElementCollection)this["urls"]; }
            }

            internal static ElementsSection Read(string xml)
            {
                var section = new ElementsSection();
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // MoveToContent skips to the root element, where DeserializeElement expects
                    // the reader to stand.
                    reader.MoveToContent();
                    // false asks for the whole element, not just its collection key.
                    section.DeserializeElement(reader, false);
                }

                return section;
            }
        }
    }
}
