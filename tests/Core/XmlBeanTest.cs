/*
 * Tests loading and saving XML beans against a small schema written to a temporary directory for
 * each test. Load checks a document against the schema and builds Book and Chapter objects from
 * their attribute, element and line mappings, and Save writes them back. SetUp writes the schema
 * file and maps the test namespace to it, and TearDown disposes of the directory. Other tests
 * cover refusal of invalid input, culture-independent dates and a caller-supplied resolver.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using EvvaVik.ZalriNia.Framework.IO;
    using EvvaVik.ZalriNia.Framework.Xml;
    using NUnit.Framework;

    [TestFixture]
    public class XmlBeanTest
    {
        private const string Ns = "urn:test";

        /// <summary>
        /// A book needs an int id attribute, a title and a dateTime published element, then any
        /// number of chapter elements, each with a required int pages attribute; elementFormDefault
        /// qualified puts those child elements in urn:test.
        /// </summary>
        private const string Schema =
            "<xs:schema targetNamespace='urn:test' elementFormDefault='qualified' xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
            "<xs:element name='book'><xs:complexType><xs:sequence>" +
            "<xs:element name='title' type='xs:string'/>" +
            "<xs:element name='published' type='xs:dateTime'/>" +
            "<xs:element name='chapter' minOccurs='0' maxOccurs='unbounded'>" +
            "<xs:complexType><xs:attribute name='pages' type='xs:int' use='required'/></xs:complexType></xs:element>" +
            "</xs:sequence><xs:attribute name='id' type='xs:int' use='required'/></xs:complexType></xs:element>" +
            "</xs:schema>";

        private TemporaryDirectory dir;
        private IXmlSchemaEntry[] entries;

        [SetUp]
        public void SetUp()
        {
            this.dir = new TemporaryDirectory();
            string schemaPath = Path.Combine(this.dir.Path, "book.xsd");
            File.WriteAllText(schemaPath, Schema);
            // The entry tells Load where to find the schema for the namespace urn:test.
            this.entries = new IXmlSchemaEntry[] { new XmlSchemaUriEntry(Ns, new Uri(schemaPath), null) };
        }

        [TearDown]
        public void TearDown()
        {
            this.dir.Dispose();
        }

        [Test]
        public void LoadBuildsTheGraphWithLinesAndSaveWritesItBack()
        {
            string path = Path.Combine(this.dir.Path, "book.xml");
            File.WriteAllText(path,
                "<?xml version='1.0'?>\n" +
                "<book xmlns='urn:test' id='7'>\n" +
                "  <title>T &amp; U</title><published>2020-01-02T03:04:05</published>\n" +
                "  <chapter pages='10'/>\n" +
                "    <chapter pages='20'/>\n" +
                "</book>");

            Book book = XmlBeanManager.Load<Book>(path, this.entries);
            Assert.That(book.Id, Is.EqualTo(7));
            // The entity &amp; in the text arrives decoded as "&".
            Assert.That(book.Title, Is.EqualTo("T & U"));
            Assert.That(book.Published, Is.EqualTo(new DateTime(2020, 1, 2, 3, 4, 5)));
            Assert.That(book.Chapters.Select(c => c.Pages), Is.EqualTo(new[] { 10, 20 }));
            Assert.That(book.Line, Is.EqualTo(2));
            // Positions count from 1 at the element name, after the '<': two spaces plus '<' give
            // 4, and four spaces plus '<' give 6.
            Assert.That(book.Chapters.Select(c => c.Position), Is.EqualTo(new[] { 4, 6 }));

            // A round trip: the saved bytes, loaded again through the stream overload, give the
            // same values.
            Book again = XmlBeanManager.Load<Book>(new MemoryStream(Save(book)), this.entries);
            Assert.That(again.Id, Is.EqualTo(7));
            Assert.That(again.Title, Is.EqualTo(book.Title));
            Assert.That(again.Published, Is.EqualTo(book.Published));
            Assert.That(again.Chapters.Select(c => c.Pages), Is.EqualTo(new[] { 10, 20 }));

            // A document without schema information is read as well.
            XPathNavigator root = new XPathDocument(path).CreateNavigator();
            // The navigator starts at the document root, so it is moved to the book element before
            // Create builds the bean from it.
            root.MoveToChild(XPathNodeType.Element);
            var plain = (Book)XmlBeanInfoManager.Get(typeof(Book)).Create(root, null);
            Assert.That(plain.Title + plain.Id, Is.EqualTo("T & U7"));
        }

        [Test]
        public void SchemaInvalidFileIsRefused()
        {
            string path = Path.Combine(this.dir.Path, "bad.xml");
            // The id 'x' is not an xs:int, so validation against the schema fails.
            File.WriteAllText(path, "<book xmlns='urn:test' id='x'><title>T</title><published>2020-01-02T03:04:05</published></book>");
            // Catch also accepts types derived from XmlSchemaException.
            Assert.Catch<XmlSchemaException>(() => XmlBeanManager.Load<Book>(path, this.entries));
        }

        [Test]
        [SetCulture("th-TH")]
        public void SaveWritesDatesInTheSchemaForm()
        {
            var book = new Book { Id = 1, Title = "T", Published = new DateTime(2020, 1, 2, 3, 4, 5) };
            Assert.That(Encoding.UTF8.GetString(Save(book)), Does.Contain(">2020-01-02T03:04:05<"));
        }

        [Test]
        public void ResolverSetByTheCallerIsUsed()
        {
            var resolver = new RecordingResolver();
            var settings = new XmlBeanReaderSettings { XmlResolver = resolver };
            // schemaLocation names a file that does not exist; only the resolver can supply it,
            // and it answers with the test schema.
            string xml = "<book xmlns='urn:test' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' " +
                "xsi:schemaLocation='urn:test file:///test-absent/book.xsd' id='3'><title>T</title><published>2020-01-02T03:04:05</published></book>";
            // No schema entries are passed, so the loaded id of 3 and the recorded URI show that
            // the resolver from the settings was used.
            Book book = XmlBeanManager.Load<Book>(new MemoryStream(Encoding.UTF8.GetBytes(xml)), settings, null);
            Assert.That(book.Id, Is.EqualTo(3));
            Assert.That(resolver.Requested, Does.Contain(new Uri("file:///test-absent/book.xsd")));
        }

        /// <summary>
        /// Saves the book as the root element "book" in the test namespace, encoded as UTF-8, and
        /// returns the bytes.
        /// </summary>
        private static byte[] Save(Book book)
        {
            using (var stream = new MemoryStream())
            {
                XmlBeanManager.Save("book", Ns, book, stream, Encoding.UTF8);
                return stream.ToArray();
            }
        }

        [XmlBean]
        public class Book
        {
            /// <summary>
            /// No namespace is given for the attribute, which fits the schema: elementFormDefault
            /// qualifies only elements, not attributes.
            /// </summary>
            [XmlMember(XmlMemberType.Attribute, "id")]
            public int Id;

            [XmlMember(XmlMemberType.Element, "title", Ns)]
            public string Title;

            [XmlMember(XmlMemberType.Element, "published", Ns)]
            public DateTime Published;

            /// <summary>
            /// Each chapter element becomes one Chapter in this list, in document order.
            /// </summary>
            [XmlMember(XmlMemberType.Element, "chapter", Ns, IsCollection = true)]
            public List<Chapter> Chapters = new List<Chapter>();

            /// <summary>
            /// Receives the line of the book's start tag, which is 2 in the load test.
            /// </summary>
            [XmlMember(XmlMemberType.LineNumber)]
            public int Line;
        }

        [XmlBean]
        public class Chapter
        {
            [XmlMember(XmlMemberType.Attribute, "pages")]
            public int Pages;

            [XmlMember(XmlMemberType.LinePosition)]
            public int Position;
        }

        /// <summary>
        /// Records every absolute URI it is asked for and answers each request with the test schema
        /// text.
        /// </summary>
        private sealed class RecordingResolver : XmlResolver
        {
            public readonly List<Uri> Requested = new List<Uri>();

            /// <summary>
            /// Credentials are accepted and ignored, since GetEntity reads nothing from the
            /// network.
            /// </summary>
            public override ICredentials Credentials
            {
                set { }
            }

            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                this.Requested.Add(absoluteUri);
                return new MemoryStream(Encoding.UTF8.GetBytes(Schema));
            }
        }
    }
}
