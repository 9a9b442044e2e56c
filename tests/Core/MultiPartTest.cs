/*
 * Builds a multipart form with a string field and a stream field, then checks that the precomputed
 * Length equals the bytes WriteTo produces, including UTF-8 text and escaped quotes.
 */
using System.IO;
using System.Text;
using EvvaVik.ZalriNia.Framework.Net;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    [TestFixture]
    public class MultiPartTest
    {
        // String and stream fields; Length equals the bytes WriteTo writes.
        [Test]
        public void LengthMatchesWrittenBytes()
        {
            var data = new MemoryStream(Encoding.ASCII.GetBytes("xxfile body"));
            // The stream field starts at the current position, so "xx" is left out and only "file
            // body" is written.
            data.Position = 2;
            var file = new MultiPartFormDataStreamField("up\"load", "a.txt", data);
            file.Headers.Add("X-Note", "n\u00E4");
            var form = new MultiPartFormDataCollection("bnd")
            {
                new MultiPartFormDataStringField("name", "v\u00E4rde"),
                file,
            };

            var output = new MemoryStream();
            form.WriteTo(output);
            // Each ä takes two bytes in UTF-8, so Length has to count bytes, not characters.
            Assert.AreEqual(form.Length, output.Length);

            var text = Encoding.UTF8.GetString(output.ToArray());
            StringAssert.StartsWith("--bnd\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Disposition: form-data; name=\"name\"\r\n\r\nv\u00E4rde\r\n--bnd\r\n", text);
            // The quote in the field name is escaped as \" inside the quoted name.
            StringAssert.Contains("name=\"up\\\"load\"; filename=\"a.txt\"\r\nX-Note: n\u00E4\r\n\r\nfile body\r\n", text);
            StringAssert.EndsWith("\r\n--bnd--\r\n", text);
        }
    }
}
