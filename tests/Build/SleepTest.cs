/*
 * Checks that the Sleep task's setter refuses a negative timeout with a message containing
 * "non-negative", and that a small valid timeout then executes successfully.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Build
{
    using System;
    using EvvaVik.ZalriNia.Framework.Build;
    using NUnit.Framework;

    [TestFixture]
    public class SleepTest
    {
        [Test]
        public void NegativeTimeoutIsRefusedAtAssignment()
        {
            var task = new Sleep();
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => task.Timeout = -1);
            StringAssert.Contains("non-negative", error.Message);
            task.Timeout = 10;
            Assert.That(task.Execute(), Is.True);
        }
    }
}
