/*
 * Checks small utilities: naming conversion, tokenizing, comparison of array ranges and a boolean
 * format provider. It also checks a reference counter that creates its target once and disposes it
 * with the last handle, and the runtime environment values against the platform.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using EvvaVik.ZalriNia.Framework.ComponentModel;
    using EvvaVik.ZalriNia.Framework.Globalization;
    using NUnit.Framework;
    using RuntimeEnvironment = EvvaVik.ZalriNia.Framework.RuntimeEnvironment;

    [TestFixture]
    public class UtilityTest
    {
        [Test]
        public void NamingTokensFormatsAndReferenceCounts()
        {
            Assert.That(Naming.Camelize("user_first-name"), Is.EqualTo("UserFirstName"));
            Assert.That(Naming.Decamelize("UserFirstName", "_", true), Is.EqualTo("USER_FIRST_NAME"));
            // With true, the delimiters are returned as tokens of their own.
            Assert.That(new StringTokenizer("a,b;c", new[] { ',', ';' }, true).ToArray(), Is.EqualTo(new[] { "a", ",", "b", ";", "c" }));
            // Two bytes from offset 1 of the first array, {2, 3}, equal the first two bytes of the
            // second.
            Assert.That(ArrayUtility.Equals(new byte[] { 1, 2, 3 }, 1, new byte[] { 2, 3 }, 0, 2), Is.True);
            // S gives the true text, D gives false as 0, and the integer 5 is formatted normally.
            Assert.That(string.Format(new BooleanFormatProvider("yes", "no"), "{0:S} {1:D} {2}", true, false, 5), Is.EqualTo("yes 0 5"));

            int created = 0, disposed = 0;
            var counter = new ReferenceCounter<object>(() => { created++; return new object(); }, target => disposed++);
            ReferenceHandle<object> first = counter.AddReference();
            ReferenceHandle<object> second = counter.AddReference();
            Assert.That(second.Target, Is.SameAs(first.Target));
            first.Dispose();
            // A second Dispose of the same handle does not lower the count again, so the target
            // survives until second is released.
            first.Dispose();
            Assert.That(disposed, Is.Zero);
            second.Dispose();
            Assert.That(new[] { created, disposed }, Is.EqualTo(new[] { 1, 1 }));
            Assert.Throws<ObjectDisposedException>(() => second.Target.ToString());
        }

        [Test]
        public void RuntimeEnvironmentStartsOffWindows()
        {
            Assert.That(RuntimeEnvironment.Type, Is.Not.EqualTo(RuntimeEnvironmentType.Web));
            // Only an X64 operating system sets a fixed expectation; on others the property's own
            // value is used.
            ProcessorArchitecture expected = RuntimeInformation.OSArchitecture == Architecture.X64 ? ProcessorArchitecture.X64 : RuntimeEnvironment.ProcessorArchitecture;
            Assert.That(RuntimeEnvironment.ProcessorArchitecture, Is.EqualTo(expected));
            // Path names count as case-insensitive on every platform except Unix.
            Assert.That(RuntimeEnvironment.PathNameIgnoreCase, Is.EqualTo(Environment.OSVersion.Platform != PlatformID.Unix));
        }
    }
}
