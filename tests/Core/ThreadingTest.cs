/*
 * Tests the threading helpers. Work items spread over a WorkerThreadPool and the general pool
 * report back through an EventQueue, and a named reader-writer lock times out a writer.
 * EventQueue's success, timeout and disposal results are also checked. Lock attempts run in tasks
 * so that they come from threads other than the one holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvvaVik.ZalriNia.Framework.Threading;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    [TestFixture]
    public class ThreadingTest
    {
        // WorkerThreadPool (and the general pool) as IThreadPool, passing messages to a handler through an EventQueue.
        [Test]
        public void ThreadPoolsRunQueuedItems()
        {
            using (var results = new EventQueue<long>(8))
            using (var pool = new WorkerThreadPool("test", 1, 0, 1, 2, 1000, 50))
            {
                MessageNotificationEventHandler<Message> handler = (sender, e) => results.Add(e.Message.SequenceNo);
                IThreadPool[] pools = { pool, GeneralThreadPool.Default };
                for (var i = 0; i < 6; i++)
                    Assert.IsTrue(pools[i % 2].QueueUserWorkItem(state => handler(pool, new MessageNotificationEventArgs<Message>((Message)state)), new Message(i)));

                var received = new List<long>();
                long number;
                // Items finish on different threads, so the numbers are gathered and compared as a
                // set.
                while (received.Count < 6)
                {
                    Assert.AreEqual(EventQueueResult.Success, results.Get(5000, out number));
                    received.Add(number);
                }
                CollectionAssert.AreEquivalent(new long[] { 0, 1, 2, 3, 4, 5 }, received);
                Assert.LessOrEqual(pool.ThreadCount, 2);
                pool.Dispose();
                // A disposed pool refuses new work by returning false.
                Assert.IsFalse(pool.QueueUserWorkItem(state => { }, null));
            }
        }

        // Error path: readers share the lock, a writer times out naming the lock, then gets it.
        [Test]
        public void ReaderWriterLockTimesOut()
        {
            var rwLock = ThreadingUtility.CreateReaderWriterLock("test.lock", 100, 100);
            using (rwLock.AcquireReaderLock())
            {
                Assert.IsTrue(rwLock.IsReaderLockHeld);
                // A second reader on another thread gets the lock while this thread holds it.
                Task.Run(() => rwLock.AcquireReaderLock().Dispose()).Wait();
                // Task.Wait wraps the writer's LockTimeoutException in an AggregateException, so
                // the inner exception is checked, and its message must name the lock.
                var ex = Assert.Throws<AggregateException>(() => Task.Run(() => rwLock.AcquireWriterLock()).Wait()).InnerException;
                Assert.IsInstanceOf<LockTimeoutException>(ex);
                StringAssert.Contains("test.lock", ex.Message);
            }
            // With the reader lock released, a writer now gets it.
            Task.Run(() => rwLock.AcquireWriterLock().Dispose()).Wait();
        }

        // Error paths: EventQueue hands items over, Get times out, Dispose releases a waiting Get.
        [Test]
        public void EventQueueTimeoutAndDispose()
        {
            var queue = new EventQueue<string>();
            string item;
            queue.Add("a");
            // A zero timeout still succeeds when an item is already waiting.
            Assert.AreEqual(EventQueueResult.Success, queue.Get(0, out item));
            Assert.AreEqual("a", item);
            Assert.AreEqual(EventQueueResult.Timeout, queue.Get(TimeSpan.FromMilliseconds(50), out item));

            // -1 waits without limit, so the Get is still running after 100 ms until Dispose
            // releases it with Disposed.
            var waiting = Task.Run(() => { string ignored; return queue.Get(-1, out ignored); });
            Assert.IsFalse(waiting.Wait(100));
            queue.Dispose();
            Assert.IsTrue(waiting.Wait(5000));
            Assert.AreEqual(EventQueueResult.Disposed, waiting.Result);
            Assert.Throws<ObjectDisposedException>(() => queue.Add("b"));
        }
    }
}
