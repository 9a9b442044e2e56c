/*
 * Passes bytes from a writing thread to a reading thread through one shared slot, with no internal
 * copy. Write or WriteByte puts the caller's array segment or a single byte in the slot, signals
 * writeEvent, then blocks on emptyEvent until readers drain the slot or WriteTimeout elapses. Read
 * and ReadByte take data from the slot under syncRoot. When the slot empties, they reset
 * writeEvent and set emptyEvent to release the writer; when nothing is pending, they release the
 * lock and wait on writeEvent. Only one write may be pending at a time, and Dispose clears the
 * slot and wakes both sides, after which reads report end of stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// Reads data that has been written directly to it.
    /// </summary>
    public class DirectPipeStream : Stream
    {
        /// <summary>
        /// Manual-reset event that stays signalled while the slot holds data, so a read that
        /// returns only part of a block lets the next read run at once; it is reset only when a
        /// reader empties the slot.
        /// </summary>
        private readonly ManualResetEvent writeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Manual-reset event set by a reader when the slot becomes empty, which releases the
        /// writer blocked in Write or WriteByte.
        /// </summary>
        private readonly ManualResetEvent emptyEvent = new ManualResetEvent(false);
        /// <summary>
        /// Guards the slot fields and alreadyDisposed. No wait on either event happens while it is
        /// held, so the other side can always take it.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Milliseconds passed to WaitOne: Timeout.Infinite (-1) waits without limit, and 0 checks
        /// once and returns at once.
        /// </summary>
        private int readTimeout = Timeout.Infinite;
        private int writeTimeout = Timeout.Infinite;

        /// <summary>
        /// Slot for a block write: the caller's own array, held by reference, with currentOffset
        /// and currentCount marking its unread part. Null means no block is pending.
        /// </summary>
        private byte[] currentBuffer;
        private int currentOffset;
        private int currentCount;
        /// <summary>
        /// Set once by Dispose under syncRoot; from then on the events are closed and the slot
        /// stays empty.
        /// </summary>
        private bool alreadyDisposed;

        /// <summary>
        /// Slot for WriteByte: a value from 0 to 255, or -1 when empty, which no byte can equal.
        /// </summary>
        private int currentValue = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectPipeStream"/>.
        /// </summary>
        public DirectPipeStream()
        {
        }

        /// <summary>
        /// 当在派生类中被重写时，获取一个值，该值指示当前流是否支持读取。
        /// </summary>
        /// <returns>如果当前流支持读取，则为 <c>true</c>；如果当前流已关闭或者已用只写方式访问，则为 <c>false</c>。</returns>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 当在派生类中被重写时，获取一个值，该值指示当前流是否支持写入。
        /// </summary>
        /// <returns>如果当前流支持写入，则为 <c>true</c>；如果当前流已关闭或者已用只读方式访问，则为 <c>false</c>。</returns>
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 当在派生类中被重写时，获取一个值，该值指示当前流是否支持查找。
        /// </summary>
        /// <returns>始终为 <c>false</c>。</returns>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 获取一个值，该值确定当前流是否可以超时。
        /// </summary>
        /// <returns>始终为 <c>true</c>。</returns>
        public override bool CanTimeout
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 指定在超时之前流尝试读取的时间（以毫秒为单位）。
        /// </summary>
        /// <returns>
        /// 一个整数，指定超时之前的尝试时间。默认为 <see cref="Timeout.Infinite"/>（即 -1）。
        /// </returns>
        public override int ReadTimeout
        {
            // Read at every wait, so a change also applies to the next pass of a Read or ReadByte
            // loop that is already running.
            get
            {
                return readTimeout;
            }
            set
            {
                readTimeout = value;
            }
        }

        /// <summary>
        /// 指定在超时之前流尝试写入的时间（以毫秒为单位）。
        /// </summary>
        /// <returns>
        /// 一个整数，指定超时之前的尝试时间。默认为 <see cref="Timeout.Infinite"/>（即 -1）。
        /// </returns>
        public override int WriteTimeout
        {
            get
            {
                return writeTimeout;
            }
            set
            {
                writeTimeout = value;
            }
        }

        /// <summary>
        /// 当在派生类中被重写时，获取用字节表示的流长度。
        /// </summary>
        /// <returns>用字节表示的流长度。</returns>
        /// <exception cref="NotSupportedException">流不支持该操作。</exception>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override long Length
        {
            // No position or length is kept, since data only passes through the slot.
            get
            {
                throw new NotSupportedException(Resources.NotSupported_UnseekableStream);
            }
        }

        /// <summary>
        /// 当在派生类中被重写时，获取或设置当前流中的位置。
        /// </summary>
        /// <returns>当前流中的位置。</returns>
        /// <exception cref="NotSupportedException">流不支持该操作。</exception>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override long Position
        {
            get
            {
                throw new NotSupportedException(Resources.NotSupported_UnseekableStream);
            }
            set
            {
                throw new NotSupportedException(Resources.NotSupported_UnseekableStream);
            }
        }

        /// <summary>
        /// 当在派生类中被重写时，清除该流的所有缓冲区，并使得所有缓冲数据被写入到基础设备。
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// 当在派生类中被重写时，从当前流中读取一系列字节并将数据写入 <paramref name="buffer"/>。
        /// </summary>
        /// <param name="buffer">包含从当前流读入的数据的字节数组。</param>
        /// <param name="offset"><paramref name="buffer"/> 中的存储开始读入数据的从零开始的字节偏移量。</param>
        /// <param name="count">要从当前流中读取的最大字节数。</param>
        /// <returns>读入缓冲区中的总字节数。如果没有更多数据可用，则可以小于所请求的字节数；如果已到达流的末尾，则为零 (0)。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> 为 <c>null</c>。</exception>
        /// <exception cref="ArgumentException">提供的缓冲区 <paramref name="offset"/> 大小减偏移量小于 <paramref name="count"/>。</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> 或 <paramref name="count"/> 为负数。</exception>
        /// <exception cref="NotSupportedException">流不支持该操作。</exception>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override int Read([In, Out]byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", Resources.ArgumentNull_Buffer);
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            // Subtracting instead of adding offset and count keeps this check from overflowing
            // int.
            if (buffer.Length - offset < count)
            {
                throw new ArgumentException(Resources.Argument_InvalidOffLen);
            }

            // A zero-length request returns without waiting or consuming anything. It also keeps
            // the single-byte branch from writing buffer[offset] when offset equals buffer.Length.
            if (count == 0)
            {
                return 0;
            }

            int readCount;
            // Each pass checks the slot under the lock; if it finds nothing, it waits outside the
            // lock for writeEvent and tries again.
            do
            {
                bool lockTaken = false;
                try
                {
                    // The ref overload sets lockTaken only once the lock is held, so the finally
                    // block exits only a lock that was entered.
                    Monitor.Enter(syncRoot, ref lockTaken);
                    if (currentBuffer != null)
                    {
                        // Returns at most what the pending write holds. For example, a 10-byte
                        // Write read with count 4 yields 4, 4, then 2, and only the third call
                        // empties the slot and releases the writer.
                        readCount = Math.Min(count, currentCount);
                        Buffer.BlockCopy(currentBuffer, currentOffset, buffer, offset, readCount);
                        // Slot fully drained: drop the array and reset writeEvent, so later
                        // readers block instead of passing on a stale signal.
                        if (currentCount == readCount)
                        {
                            currentBuffer = null;
                            // Events are touched only while the stream is open, since Dispose
                            // closes them.
                            if (!alreadyDisposed)
                            {
                                writeEvent.Reset();
                                emptyEvent.Set();
                            }
                        }
                        else
                        {
                            // writeEvent stays set, so the next read takes the remainder without
                            // waiting.
                            currentOffset += readCount;
                            currentCount -= readCount;
                        }
                        return readCount;
                    }
                    else if (currentValue != -1)
                    {
                        // A pending WriteByte is delivered as a one-byte read; count is at least 1
                        // here, so buffer[offset] lies inside the range checked above.
                        buffer[offset] = (byte)currentValue;
                        currentValue = -1;
                        if (!alreadyDisposed)
                        {
                            writeEvent.Reset();
                            emptyEvent.Set();
                        }
                        return 1;
                    }
                    else if (alreadyDisposed)
                    {
                        // Disposed with nothing pending: 0 signals end of stream.
                        return 0;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
                // Reached only with the slot empty and the stream open, after the lock is released
                // so a writer can fill the slot. If Dispose has closed the event, the resulting
                // ObjectDisposedException is swallowed, and the next pass sees alreadyDisposed and
                // returns 0.
                try
                {
                    // A timeout throws TimeoutException instead of returning 0, which callers
                    // would take as end of stream.
                    if (!writeEvent.WaitOne(readTimeout))
                    {
                        throw new TimeoutException();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            } while (true);
        }

        /// <summary>
        /// 从基础流中读取一个字节，并将流中的位置提升一个字节，或者如果已到达流的末尾，则返回 -1。
        /// </summary>
        /// <returns>基础流中的无符号字节（作为 <see cref="int"/> 强制转换形式），或者如果已到达流的末尾，则为 -1。</returns>
        public override int ReadByte()
        {
            int value;

            do
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);
                    if (currentBuffer != null)
                    {
                        // A byte from the block slot comes back as 0 to 255, so it never matches
                        // the -1 end-of-stream result.
                        value = currentBuffer[currentOffset];
                        // The last unread byte empties the slot and releases the writer, just as
                        // in Read.
                        if (currentCount == 1)
                        {
                            currentBuffer = null;
                            if (!alreadyDisposed)
                            {
                                writeEvent.Reset();
                                emptyEvent.Set();
                            }
                        }
                        else
                        {
                            currentOffset++;
                            currentCount--;
                        }
                        return value;
                    }
                    else if (currentValue != -1)
                    {
                        value = currentValue;
                        currentValue = -1;
                        if (!alreadyDisposed)
                        {
                            writeEvent.Reset();
                            emptyEvent.Set();
                        }
                        return value;
                    }
                    else if (alreadyDisposed)
                    {
                        // Disposed with nothing pending: -1 marks end of stream.
                        return -1;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
                try
                {
                    // Same wait as in Read: a timeout throws TimeoutException, and a closed event
                    // makes the next pass return -1.
                    if (!writeEvent.WaitOne(readTimeout))
                    {
                        throw new TimeoutException();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            } while (true);
        }

        /// <summary>
        /// 当在派生类中被重写时，将字节序列写入当前流，并使流中的当前位置按写入的字节数提升。
        /// </summary>
        /// <param name="buffer">包含要写入当前流的数据的字节数组。</param>
        /// <param name="offset">从向当前流中复制第一字节处开始的 <paramref name="buffer"/> 参数的从零开始的字节偏移量。</param>
        /// <param name="count">要从 <paramref name="buffer"/> 中写入当前流的最大字节数。</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> 为 <c>null</c>。</exception>
        /// <exception cref="ArgumentException">提供的缓冲区 <paramref name="count"/> 小于 <paramref name="offset"/> 或大小减偏移量。</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> 或 <paramref name="count"/> 为负数。</exception>
        /// <exception cref="NotSupportedException">流不支持该操作。</exception>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", Resources.ArgumentNull_Buffer);
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if (buffer.Length - offset < count)
            {
                throw new ArgumentException(Resources.Argument_InvalidOffLen);
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // Checked under the lock, so no write can land after Dispose has cleared the slot
                // and closed the events.
                if (alreadyDisposed)
                {
                    throw new ObjectDisposedException(null);
                }

                // Only one pending write is allowed. A second Write or WriteByte, for example from
                // another thread, throws while the slot is filled instead of waiting for it.
                if (currentBuffer != null || currentValue != -1)
                {
                    throw new InvalidOperationException(Resources.InvalidOperation_PipeStream_MultipleCall);
                }

                // A zero-length write returns without signalling, so no reader wakes and Write
                // does not block.
                if (count == 0)
                {
                    return;
                }

                // The array is held, not copied, so its contents must stay unchanged until readers
                // have taken them.
                currentBuffer = buffer;
                currentOffset = offset;
                currentCount = count;

                // Reset before readers are signalled, so the emptyEvent left set by the previous
                // drain cannot end this write's wait at once.
                emptyEvent.Reset();
                writeEvent.Set();

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }

            try
            {
                // Blocks outside the lock until a reader drains the slot, Dispose sets the event,
                // or writeTimeout elapses; Write returns normally in each of these cases.
                emptyEvent.WaitOne(writeTimeout);
            }
            catch (ObjectDisposedException)
            {
                // If Dispose closed the event before the wait began, WaitOne throws, and the
                // exception is raised again as ObjectDisposedException with no object name.
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// 将一个字节写入当前流。
        /// </summary>
        /// <param name="value">要写入流的字节。</param>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override void WriteByte(byte value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                if (alreadyDisposed)
                {
                    throw new ObjectDisposedException(null);
                }

                // Same single-slot rule as Write.
                if (currentBuffer != null || currentValue != -1)
                {
                    throw new InvalidOperationException(Resources.InvalidOperation_PipeStream_MultipleCall);
                }

                currentValue = value;
                // Same order as Write: clear emptyEvent first, then wake readers.
                emptyEvent.Reset();
                writeEvent.Set();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }

            try
            {
                // Waits as Write does, until the byte is read, the stream is disposed, or
                // writeTimeout elapses.
                emptyEvent.WaitOne(writeTimeout);
            }
            catch (ObjectDisposedException)
            {
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// 设置当前流中的位置。
        /// </summary>
        /// <param name="offset">相对于 <paramref name="origin"/> 参数的字节偏移量。</param>
        /// <param name="origin">一个 <see cref="SeekOrigin"/> 类型的值，用于获取查找引用点。</param>
        /// <returns>流中的新位置，该位置是通过将原点向偏移添加而获得的。</returns>
        /// <exception cref="NotSupportedException">无法查找流的端点。</exception>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException(Resources.NotSupported_UnseekableStream);
        }

        /// <summary>
        /// 将流的长度设置为指定值。
        /// </summary>
        /// <param name="value">流的长度。</param>
        /// <exception cref="NotSupportedException">无法查找流的端点。</exception>
        /// <exception cref="ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override void SetLength(long value)
        {
            throw new NotSupportedException(Resources.NotSupported_UnseekableStream);
        }

        /// <summary>
        /// The pipe teardown in finally runs even if base.Dispose throws, but only when disposing
        /// is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                if (disposing)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(syncRoot, ref lockTaken);
                        // A repeated Dispose finds alreadyDisposed set and does nothing, so the
                        // closed events are not touched again.
                        if (!alreadyDisposed)
                        {
                            alreadyDisposed = true;
                            // Undelivered data is dropped, so woken readers find an empty slot and
                            // return end of stream.
                            currentBuffer = null;
                            currentOffset = 0;
                            currentCount = 0;
                            currentValue = -1;
                            try
                            {
                                // Wakes a reader blocked on writeEvent and a writer blocked on
                                // emptyEvent. The reader then waits for syncRoot, sees
                                // alreadyDisposed, and returns end of stream.
                                writeEvent.Set();
                                emptyEvent.Set();
                            }
                            finally
                            {
                                // Closing in finally releases the handles even if Set throws.
                                // Later waits on the closed events throw ObjectDisposedException,
                                // which the read and write methods catch.
                                writeEvent.Close();
                                emptyEvent.Close();
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(syncRoot);
                        }
                    }
                }
            }
        }
    }
}
