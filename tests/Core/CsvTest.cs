/*
 * Tests CSV reading and writing. A bean class declares columns by index and header label, plus
 * special members for the line number, the column count and an empty-line flag. The tests map
 * headers to beans through custom evaluators and report bad values through an event or an
 * exception that carries the line. They split raw fields with quotes and embedded newlines, and
 * detect control characters. They also write beans with and without a header, quoting fields where
 * needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EvvaVik.ZalriNia.Framework.Csv;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    [CsvBean]
    public class CsvItem
    {
        /// <summary>
        /// Holds the record's number counted from 1, the header included, so the first data row
        /// after a header gets 2.
        /// </summary>
        [CsvColumn(CsvMemberType.LineNumber)] public int Line;
        /// <summary>
        /// Holds how many fields the record had; "1,30, Ann " gives 3.
        /// </summary>
        [CsvColumn(CsvMemberType.ColumnCount)] public int Count;
        [CsvColumn(CsvMemberType.IsEmptyLine)] public bool Empty;
        /// <summary>
        /// Index 0 is used when there is no header, and the label name is used when there is one.
        /// </summary>
        [CsvColumn(0, "name")] public string Name;
        [CsvColumn(1, "age")] public int Age;
    }

    [TestFixture]
    public class CsvTest
    {
        // Header mapped through a label evaluator, trim, header evaluator, error event and special members.
        [Test]
        public void ReadAllMapsHeaderToBeans()
        {
            var errors = new List<CsvErrorEventArgs>();
            // Trimming both ends turns " Ann " into Ann.
            var settings = new CsvBeanReaderSettings { TrimStart = true, TrimEnd = true };
            // A header cell matches a member when it reads # followed by the member's label, so
            // #age matches age.
            settings.ColumnLabelEvaluator = (value, type, label, attribute) => value == "#" + label;
            // The header is accepted only when infos holds three entries; this header has three
            // cells.
            settings.HeaderEvaluator = (type, infos) => infos.Count == 3;
            settings.ErrorEventHandler += (sender, e) => errors.Add(e);

            // The row 2,abc,Bob is still returned, and its bad age goes to the handler instead of
            // stopping the read.
            var items = CsvOperator.ReadAll<CsvItem>(new StringReader("x,#age,#name\n1,30, Ann \n2,abc,Bob\n"), settings);

            Assert.AreEqual(2, items.Count);
            Assert.AreEqual("Ann", items[0].Name);
            Assert.AreEqual(30, items[0].Age);
            Assert.AreEqual(2, items[0].Line);
            Assert.AreEqual(3, items[0].Count);
            Assert.AreEqual("Bob", items[1].Name);
            Assert.AreEqual(1, errors.Count);
            Assert.AreEqual("Age", errors[0].MemberInfo.Name);
            Assert.AreEqual("abc", errors[0].Value);
            Assert.AreEqual(3, errors[0].Exception.LineNumber);
        }

        // Error path: without an error handler a bad value throws with its line number.
        [Test]
        public void MalformedRecordThrowsWithLineNumber()
        {
            var ex = Assert.Throws<CsvFormatException>(() => CsvOperator.ReadAll<CsvItem>(new StringReader("name,age\nAnn,30\nBob,abc\n")));
            Assert.AreEqual(3, ex.LineNumber);
            StringAssert.Contains("3", ex.Message);
        }

        // Without a header the special members are filled too (Read<T>, Create).
        [Test]
        public void SpecialMembersFilledWithoutHeader()
        {
            var item = CsvOperator.Read<CsvItem>(new StringReader("Ann,30,z\n"));
            Assert.AreEqual("Ann", item.Name);
            Assert.AreEqual(1, item.Line);
            Assert.AreEqual(3, item.Count);

            // A record whose fields are all empty sets the empty-line flag.
            var empty = CsvOperator.Read<CsvItem>(new StringReader(",,\n"));
            Assert.IsTrue(empty.Empty);

            // Create takes a line number and the column values, so Line is 7, Count is 2 and "4"
            // becomes Age 4.
            var created = (CsvItem)CsvBeanInfoManager.Get(typeof(CsvItem)).Create(7, new[] { "Bob", "4" });
            Assert.AreEqual(7, created.Line);
            Assert.AreEqual(2, created.Count);
            Assert.AreEqual(4, created.Age);
        }

        // Only unmapped slots are listed.
        [Test]
        public void HeaderIndicesListOnlyUnmappedSlots()
        {
            using (var reader = new CsvBeanReader<CsvItem>(new StringReader("x,name,age\n")))
            {
                int[] indices;
                bool exists;
                Assert.IsTrue(reader.ReadHeaderLine(out indices, out exists));
                Assert.IsTrue(exists);
                // x at index 0 matches no label and appears as -1, while name and age are matched
                // and left out.
                CollectionAssert.AreEqual(new[] { -1 }, indices);
            }
        }

        // Quotes, "" escapes, newline inside quotes, empty field, a quote inside a field.
        [Test]
        public void ReaderSplitsColumns()
        {
            using (var reader = new CsvReader(new StringReader("a,\"b \"\"q\"\"\",\"c\nd\",,5\" disk\nx,y\n")))
            {
                Assert.IsTrue(reader.ReadLine());
                // The empty field between commas reads as null, and a quote in the middle of an
                // unquoted field is kept.
                CollectionAssert.AreEqual(new[] { "a", "b \"q\"", "c\nd", null, "5\" disk" }, reader.ReadColumns());
                Assert.AreEqual(1, reader.LineNumber); // records, not physical lines
                Assert.IsTrue(reader.ReadLine());
                Assert.AreEqual("x", reader.ReadColumn());
                Assert.AreEqual("y", reader.ReadColumn());
                // Past the last field of the record, ReadColumn returns null.
                Assert.IsNull(reader.ReadColumn());
                Assert.IsFalse(reader.ReadLine());
            }
        }

        // Error path: a control character is reported with line and position.
        [Test]
        public void ControlCharacterThrows()
        {
            // Special-character detection is opt-in through the settings.
            using (var reader = new CsvReader(new StringReader("ok\nab\u0001c\n"), new CsvReaderSettings { DetectSpecialChars = true }))
            {
                Assert.IsTrue(reader.ReadLine());
                var ex = Assert.Throws<CsvFormatException>(() => reader.ReadLine());
                Assert.AreEqual(2, ex.LineNumber);
                Assert.AreEqual(3, ex.LinePosition);
            }
        }

        // Beans to CSV with and without a header, quoting where needed.
        [Test]
        public void WriteAllWritesHeaderAndQuotes()
        {
            var items = new[] { new CsvItem { Name = "Ann", Age = 30 }, new CsvItem { Name = "B,\"b\"", Age = 4 } };
            // NewLine is set to \n so the expected text is the same on every platform.
            var writer = new StringWriter { NewLine = "\n" };
            // The count is the number of beans written, without the header line.
            Assert.AreEqual(2, CsvOperator.WriteAll(writer, items));
            // The field holding a comma and quotes is wrapped in quotes, with each inner quote
            // doubled.
            Assert.AreEqual("name,age\nAnn,30\n\"B,\"\"b\"\"\",4\n", writer.ToString());

            // The header comes from the first bean; a null before it is an empty line.
            writer = new StringWriter { NewLine = "\n" };
            // The null becomes an empty line but is not counted, so one of the two items counts.
            Assert.AreEqual(1, CsvOperator.WriteAll(writer, (IEnumerable)new[] { null, items[0] }));
            Assert.AreEqual("name,age\n\nAnn,30\n", writer.ToString());

            writer = new StringWriter { NewLine = "\n" };
            // false leaves out the header line.
            CsvOperator.WriteAll<CsvItem>(writer, items, null, false);
            CsvOperator.Write(writer, items[0]);
            // Write adds no line ending after its record, so the text ends in Ann,30.
            Assert.AreEqual("Ann,30\n\"B,\"\"b\"\"\",4\nAnn,30", writer.ToString());
        }
    }
}
