/*
 * Tests the IO helpers: an encoding-detecting reader, the file state monitor chosen by
 * configuration and its change callbacks, and stream wrappers that mark, count, split lines, pipe
 * and deliver bytes. It also covers a length-limited stream, source positions kept in built text,
 * and temporary files and folders. The configuration test writes a config file and runs code in a
 * separate domain that loads it, so the process's own configuration is untouched. The monitor test
 * waits on a blocking collection because callbacks arrive on pool threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvvaVik.ZalriNia.Framework.IO;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    [TestFixture]
    public class IOTest
    {
        // The BOM picks the encoding, else the default; DiscardBufferedData keeps the detected encoding.
        [Test]
        public void ReaderDetectsEncodingFromBom()
        {
            // FF FE is the UTF-16 little-endian byte order mark. It is followed by 'a' and 'b' as
            // two bytes each, so the ASCII default must be ignored.
            var utf16 = new MemoryStream(new byte[] { 0xFF, 0xFE, (byte)'a', 0, (byte)'b', 0 });
            using (var reader = new AutoDetectEncodingStreamReader(utf16, Encoding.ASCII))
            {
                Assert.AreEqual('a', reader.Read());
                Assert.AreEqual(Encoding.Unicode.WebName, reader.CurrentEncoding.WebName);
                // Position 2 is just past the mark, so after the buffer is discarded the reader
                // sees no BOM. It still decodes "ab" as UTF-16 because the detected encoding is
                // kept.
                utf16.Position = 2;
                reader.DiscardBufferedData();
                Assert.AreEqual("ab", reader.ReadToEnd());
            }
            var latin = Encoding.GetEncoding("iso-8859-1");
            // 0xE9 with no mark is decoded with the given default, giving é, and that same
            // encoding instance is reported.
            using (var reader = new AutoDetectEncodingStreamReader(new MemoryStream(new byte[] { 0xE9 }), latin))
            {
                Assert.AreEqual("\u00E9", reader.ReadToEnd());
                Assert.AreSame(latin, reader.CurrentEncoding);
            }
        }

        // The io section picks the monitor; without the section the basic one is used.
        [Test]
        public void FileStateMonitorFromSection()
        {
            const string Section = "<configSections><sectionGroup name=\"evvavik.zalrinia\"><section name=\"io\" type=\"EvvaVik.ZalriNia.Framework.IO.Configuration.IOSection, EvvaVik.ZalriNia.Framework\" /></sectionGroup></configSections>"
                + "<evvavik.zalrinia><io><fileStateMonitor type=\"EvvaVik.ZalriNia.Framework.IO.NullFileStateMonitor, EvvaVik.ZalriNia.Framework\" /></io></evvavik.zalrinia>";
            Assert.AreEqual("NullFileStateMonitor", MonitorTypeIn(Section));
            Assert.AreEqual("BasicFileStateMonitor", MonitorTypeIn(""));
        }

        /// <summary>
        /// Writes the given fragment into a temporary configuration file and returns the name of
        /// the monitor type reported by a separate domain that uses that file.
        /// </summary>
        private static string MonitorTypeIn(string configuration)
        {
            using (var file = new TemporaryFile(Path.GetTempPath(), "tcc", "config"))
            {
                File.WriteAllText(file.Path, "<?xml version=\"1.0\"?><configuration>" + configuration + "</configuration>");
                // StoreMonitorType runs inside the new domain and records the type name under
                // "result", which is the string this call is expected to return.
                return TestDomain.Run(AppDomain.CurrentDomain.BaseDirectory, file.Path, StoreMonitorType);
            }
        }

        private static void StoreMonitorType()
        {
            AppDomain.CurrentDomain.SetData("result", IOManager.FileStateMonitor.GetType().Name);
        }

        // The callbacks (run on pool threads, so in no fixed order) report each state.
        [Test]
        public void FileStateMonitorReportsChanges()
        {
            using (var folder = new TemporaryDirectory())
            {
                var path = Path.Combine(folder.Path, "watched.txt");
                var states = new BlockingCollection<MonitoredFileState>();
                // The path check drops notifications for any other file the shared monitor
                // reports.
                MonitoredFileCallback callback = (p, state) => { if (p == path) states.Add(state); };
                IOManager.FileStateMonitor.Register(path, callback);
                try
                {
                    // Registering alone yields a Registered notification before the file exists.
                    WaitFor(states, MonitoredFileState.Registered);
                    File.WriteAllText(path, "1");
                    WaitFor(states, MonitoredFileState.FileCreated);
                    Thread.Sleep(300);
                    File.AppendAllText(path, "2");
                    WaitFor(states, MonitoredFileState.FileChanged);
                    File.Delete(path);
                    WaitFor(states, MonitoredFileState.FileDeleted);
                }
                finally
                {
                    // Unregistering in finally keeps the shared monitor from holding the callback
                    // if an assertion fails; the Unregistered state is awaited afterward.
                    IOManager.FileStateMonitor.Unregister(path, callback);
                }
                WaitFor(states, MonitoredFileState.Unregistered);
            }
        }

        /// <summary>
        /// Takes states until the expected one appears, skipping others because pool-thread
        /// callbacks may arrive out of order or repeat. The test fails if nothing arrives within 10
        /// seconds.
        /// </summary>
        private static void WaitFor(BlockingCollection<MonitoredFileState> states, MonitoredFileState expected)
        {
            MonitoredFileState state;
            do
            {
                Assert.IsTrue(states.TryTake(out state, 10000), "no " + expected);
            } while (state != expected);
        }

        // The stream and reader wrappers.
        [Test]
        public void StreamWrappers()
        {
            var data = Encoding.ASCII.GetBytes("0123456789");
            var buffer = new byte[16];

            // MarkedStream: mark, read, reset, push back (PushBack is Read).
            var marked = new MarkedStream(new MemoryStream(data));
            // The mark allows rewinding across up to 8 bytes of reads.
            marked.Mark(MarkTarget.Read, 8);
            Assert.AreEqual(4, marked.Read(buffer, 0, 4));
            // After "0123" has been read, Reset returns to the mark at offset 0, so the next byte
            // is '0' and the next three are "123".
            marked.Reset(MarkTarget.Read);
            Assert.AreEqual('0', marked.ReadByte());
            Assert.AreEqual(3, marked.Read(buffer, 0, 3));
            // Pushing back 2 bytes moves from offset 4 to offset 2, so '2' is read next.
            marked.PushBack(MarkTarget.PushBack, 2);
            Assert.AreEqual('2', marked.ReadByte());

            // CountedStream counts both ways.
            var counted = new CountedStream(new MemoryStream());
            counted.Write(data, 0, 5);
            counted.Position = 0;
            counted.Read(buffer, 0, 3);
            // Both counters track what passed through the wrapper: 5 bytes written and 3 read
            // after the rewind.
            Assert.AreEqual(5, counted.WrittenBytes);
            Assert.AreEqual(3, counted.ReadBytes);

            // LineReadStream ends a line at CR LF only.
            var lines = new LineReadStream(new MemoryStream(Encoding.ASCII.GetBytes("a\nb\r\nc")), 4);
            bool completed;
            // The lone LF after "a" does not end the line, so the first line is "a\nb\r\n", 5
            // bytes, with completed true; the remaining "c" is read next.
            Assert.AreEqual(5, lines.ReadLine(buffer, 0, buffer.Length, out completed));
            Assert.IsTrue(completed);
            Assert.AreEqual(1, lines.Read(buffer, 0, buffer.Length));
            Assert.AreEqual('c', buffer[0]);

            // DirectPipeStream hands a writer's bytes to the reader; Dispose ends the reader.
            var pipe = new DirectPipeStream();
            // The write runs on another task because it waits for a reader; the read takes the 3
            // bytes and lets the write finish.
            var writer = Task.Run(() => pipe.Write(data, 0, 3));
            Assert.AreEqual(3, pipe.Read(buffer, 0, 16));
            Assert.IsTrue(writer.Wait(5000));
            // A read with a timeout and no writer gives up.
            pipe.ReadTimeout = 100;
            // The read runs in a task bounded by 5 seconds, so a read that never timed out would
            // fail the test instead of hanging it.
            Assert.IsTrue(Task.Run(() => Assert.Throws<TimeoutException>(() => pipe.Read(buffer, 0, 16))).Wait(5000));
            pipe.Dispose();
            // Once the pipe is disposed, a read reports end of stream with 0 instead of blocking.
            Assert.AreEqual(0, pipe.Read(buffer, 0, 16));

            // DeliveryStream: a receiver reads what was written and ends when the writer closes.
            using (var file = new TemporaryFile())
            {
                var delivery = new DeliveryStream(file.Path, true);
                var receiver = delivery.CreateReceiveStream();
                delivery.Write(data, 0, 2);
                Assert.AreEqual(2, receiver.Read(buffer, 0, 16));
                // No unread data remains, so this read waits until the next write supplies one
                // byte.
                var late = Task.Run(() => receiver.Read(buffer, 0, 16));
                delivery.Write(data, 2, 1);
                Assert.IsTrue(late.Wait(5000));
                Assert.AreEqual(1, late.Result);
                delivery.Dispose();
                // Disposing the writing side ends the receiver, whose read then returns 0.
                Assert.AreEqual(0, receiver.Read(buffer, 0, 16));
                receiver.Dispose();
            }

            // LineReader over a FilterTextReader: CR, LF and CR LF lines.
            var lineReader = new LineReader(new StringReader("a\rb\r\nc"));
            Assert.AreEqual("a", lineReader.ReadLine());
            Assert.AreEqual("b", lineReader.ReadLine());
            // LastLineEnd records the terminator of the line just read, here CR LF after "b".
            Assert.AreEqual("\r\n", lineReader.LastLineEnd);
            Assert.AreEqual("c", lineReader.ReadLine());
            // The count is 3 after the last line "c", even though that line had no terminator.
            Assert.AreEqual(3, lineReader.LineNumber);
        }

        // Length stays position + remaining limit while reading.
        [Test]
        public void LimitedLengthStreamKeepsLength()
        {
            var limited = new LimitedLengthStream(new MemoryStream(new byte[10]), 4, 0);
            var buffer = new byte[16];
            Assert.AreEqual(4, limited.Length);
            Assert.AreEqual(3, limited.Read(buffer, 0, 3));
            // Length is still 4 after reading 3 bytes: position 3 plus 1 remaining byte.
            Assert.AreEqual(4, limited.Length);
            // Only 1 byte is left under the limit although 16 were asked for, so the read after it
            // returns 0.
            Assert.AreEqual(1, limited.Read(buffer, 0, 16));
            Assert.AreEqual(0, limited.Read(buffer, 0, 16));
            Assert.AreEqual(4, limited.Length);
            Assert.Throws<ArgumentOutOfRangeException>(() => limited.Write(buffer, 0, 1));
        }

        // Positions after a SetPosition mark and a newline.
        [Test]
        public void TextFileStringKeepsSourcePositions()
        {
            var builder = new TextFileStringBuilder();
            builder.Append("ab");
            builder.SetPosition(new TextFilePosition(5, 10));
            builder.Append("cd\nxy");
            var text = builder.ToTextFileString();
            Assert.AreEqual("abcd\nxy", text.Value);
            Assert.AreEqual(new TextFilePosition(1, 2), text.GetPosition(1));
            // Index 3 is 'd', one column after the 'c' placed at (5, 10).
            Assert.AreEqual(new TextFilePosition(5, 11), text.GetPosition(3));
            Assert.AreEqual(new TextFilePosition(6, 2), text.GetPosition(6));
        }

        // Unique paths from a folder and a prefix, deleted on Dispose.
        [Test]
        public void TemporaryFileAndDirectory()
        {
            string directoryPath, filePath;
            using (var directory = new TemporaryDirectory(Path.GetTempPath(), "tcd"))
            {
                directoryPath = directory.Path;
                StringAssert.StartsWith("tcd", Path.GetFileName(directoryPath));
                Assert.IsTrue(Directory.Exists(directoryPath));
                using (var file = new TemporaryFile(directoryPath, "tcf", "txt"))
                using (var other = new TemporaryFile(directoryPath, "tcf", "txt"))
                {
                    filePath = file.Path;
                    // Two files with the same folder, prefix and extension still get different
                    // paths.
                    Assert.AreNotEqual(filePath, other.Path);
                    Assert.AreEqual(directoryPath, Path.GetDirectoryName(filePath));
                    Assert.AreEqual(".txt", Path.GetExtension(filePath));
                    Assert.IsTrue(File.Exists(filePath));
                }
                Assert.IsFalse(File.Exists(filePath));
                // This file is created outside TemporaryFile and left in the folder, yet disposal
                // still removes the folder.
                File.WriteAllText(Path.Combine(directoryPath, "left.txt"), "x");
            }
            Assert.IsFalse(Directory.Exists(directoryPath));
        }
    }
}
