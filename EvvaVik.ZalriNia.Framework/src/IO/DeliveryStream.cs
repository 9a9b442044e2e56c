/*
 * Appends to one file and lets any number of readers follow it as it grows. The writer opens the
 * file for appending and lets others read it. Each reader from CreateReceiveStream opens its own
 * read handle on the same path and registers in a locked linked list. After each write, flush or
 * length change the writer signals every registered reader. A reader that reaches the end waits
 * until data grows, the writer is disposed, the reader itself is disposed, or its timeout passes.
 * Only in the first case does it read again; otherwise it reports end of stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Resources = EvvaVik.ZalriNia.Framework.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 提供对多个 <see cref="System.IO.Stream"/> 同时写入和读取的支持。
    /// </summary>
    [DebuggerDisplay(@"\{Path = {path}\}")]
    public class DeliveryStream : FilterStream
    {
        /// <summary>
        /// Readers use this path to open their own handles on the file.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string path;
        /// <summary>
        /// When true, every write goes through Flush, which flushes the base stream and then
        /// signals readers. When false, readers are signalled without a flush.
        /// </summary>
        private readonly bool autoFlush;
        /// <summary>
        /// Byte count kept by this class and updated by each write path and SetLength. Length
        /// returns this value, not the base stream's length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long length;

        /// <summary>
        /// 使用指定的文件路径初始化 <see cref="DeliveryStream"/> 的新实例。
        /// </summary>
        /// <param name="path">要打开的文件。</param>
        public DeliveryStream(string path)
            : this(path, false)
        {
        }
        /// <summary>
        /// Guards receiveStreams, which writers, new readers and disposing readers all touch from
        /// different threads.
        /// </summary>
        private readonly object syncRoot = new object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ManualResetEvent disposedWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Linked list so a reader can remove its own node directly when it is disposed.
        /// </summary>
        private readonly LinkedList<ReceiveStream> receiveStreams = new LinkedList<ReceiveStream>();

        /// <summary>
        /// 使用指定的文件路径初始化 <see cref="DeliveryStream"/> 的新实例。
        /// </summary>
        /// <param name="path">要打开的文件。</param>
        /// <param name="autoFlush">为 true 则写入后自动刷新通知；否则为 false。</param>
        public DeliveryStream(string path, bool autoFlush)
            : base(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
        {
            this.path = path;
            this.autoFlush = autoFlush;
            // FileMode.Append places the position at the end of the existing file, so existing
            // content is counted. For example, a 120-byte file starts with length 120.
            this.length = this.BaseStream.Position;
        }

        /// <summary>
        /// 获取当前流的长度（以字节为单位）。
        /// </summary>
        public override long Length
        {
            // Counts appended bytes from the writer's side; it does not query the file.
            get { return this.length; }
        }

        /// <summary>
        /// 获取 <see cref="DeliveryStream"/> 打开的文件名路径。
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }

        /// <summary>
        /// 获取流是否支持读取。
        /// </summary>
        public override bool CanRead
        {
            // Data is read only through streams from CreateReceiveStream.
            get { return false; }
        }

        /// <summary>
        /// 获取流是否支持查找。
        /// </summary>
        public override bool CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// Passed to readers as the first handle they wait on.
        /// </summary>
        private WaitHandle DisposedWaitHandle
        {
            get { return this.disposedWaitHandle; }
        }

        /// <summary>
        /// 使任何缓冲数据写入基础流。
        /// </summary>
        /// <exception cref="System.IO.IOException">发生 I/O 错误。</exception>
        public override void Flush()
        {
            // The base flush comes first, so readers woken by the next call find the bytes already
            // in the file.
            base.Flush();
            this.NotifyExtended();
        }

        /// <summary>
        /// 将基础流的大小设置为指定值。
        /// </summary>
        /// <exception cref="System.IO.IOException">发生 I/O 错误。</exception>
        /// <param name="value">流的所需长度（以字节为单位）。</param>
        public override void SetLength(long value)
        {
            if (this.BaseStream == null)
            { ThrowStreamIsClosed(); return; }

            // Shrinking below the tracked length is refused, because readers may already be past
            // that point. For example, with length 100, SetLength(50) throws while 100 or 200 goes
            // through. Negative values are left to the base call.
            if ((value >= 0) && (value < this.Length))
            { throw new NotSupportedException(Resources.NotSupported_DeliveryStream_CannotTruncate); }

            // Length is updated and readers are signalled only after the base call returns without
            // throwing.
            base.SetLength(value);
            this.length = value;
            this.NotifyExtended();
        }

        /// <summary>
        /// 不支持此操作。
        /// </summary>
        /// <exception cref="System.NotSupportedException">流不支持查找，例如套接字流就是这样。</exception>
        /// <param name="offset">相对于 origin 参数的字节偏移量。</param>
        /// <param name="origin"><see cref="System.IO.SeekOrigin"/> 类型的值，用于指定将 offset 相对于流中的哪一点进行计算。</param>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 不支持此操作。
        /// </summary>
        /// <exception cref="System.NotSupportedException">流不支持读取。</exception>
        /// <param name="buffer">要将字符复制到其中的缓冲区。</param>
        /// <param name="offset">buffer 中开始写入的位置。</param>
        /// <param name="count">要写入的字符数。</param>
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 不支持此操作。
        /// </summary>
        /// <exception cref="System.NotSupportedException">流不支持读取。</exception>
        public override int ReadByte()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 不支持此操作。
        /// </summary>
        /// <exception cref="System.NotSupportedException">流不支持读取。</exception>
        /// <param name="buffer">从中读取的缓冲区。</param>
        /// <param name="offset">buffer 中开始读取的字节偏移量。</param>
        /// <param name="count">要从当前流读取的总字节数。</param>
        /// <param name="callback">异步读取操作完成时要执行的可选异步回调。</param>
        /// <param name="state">用户提供的对象，该对象将自变量传递给回调委托。</param>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 使用从缓冲区读取的数据将字节序列写入当前流，并将此流中的当前位置提升写入的字节数。
        /// </summary>
        /// <exception cref="System.IO.IOException">发生 I/O 错误。</exception>
        /// <param name="buffer">包含要写入当前流的数据的字节数组。</param>
        /// <param name="offset">buffer 中的从零开始的字节偏移量，从此处开始将字节复制到当前流。</param>
        /// <param name="count">要写入当前流的字节数。</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The base write runs even for a zero count. A count of zero or less then returns
            // without changing length or waking readers.
            base.Write(buffer, offset, count);
            if (count <= 0)
            { return; }

            this.length += count;
            if (this.autoFlush)
            { this.Flush(); }
            else
            { this.NotifyExtended(); }
        }

        /// <summary>
        /// 用从流读取的一个字节写入当前流，并将流中的当前位置提升 1 个字节。
        /// </summary>
        /// <exception cref="System.IO.IOException">发生 I/O 错误。</exception>
        /// <param name="value">要写入流的字节。</param>
        public override void WriteByte(byte value)
        {
            // WriteByte writes to BaseStream directly, so it keeps its own length and notify steps
            // matching Write.
            if (this.BaseStream == null)
            { ThrowStreamIsClosed(); return; }

            this.BaseStream.WriteByte(value);
            ++this.length;

            if (this.autoFlush)
            { this.Flush(); }
            else
            { this.NotifyExtended(); }
        }

        /// <summary>
        /// 开始异步写入操作。
        /// </summary>
        /// <exception cref="System.IO.IOException">试图超出指向的路径的文件系统范围进行写入。</exception>
        /// <param name="buffer">从中开始写入的缓冲区。</param>
        /// <param name="offset">buffer 中开始写入的字节偏移量。</param>
        /// <param name="count">要写入的最大字节数。</param>
        /// <param name="callback">异步写入操作完成时要执行的可选异步回调。</param>
        /// <param name="state">用户提供的对象，该对象将自变量传递给回调委托。</param>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // Length grows only when the completion callback runs, not when BeginWrite is called,
            // so Length lags until the write finishes.
            return base.BeginWrite(buffer, offset, count, ar =>
            {
                // The caller's callback runs before readers are signalled. The signal sits in
                // finally, so readers are still woken if the callback throws.
                this.length += count;
                try
                {
                    if (callback != null)
                    { callback(ar); }
                }
                finally
                {
                    if (this.autoFlush)
                    { this.Flush(); }
                    else
                    { this.NotifyExtended(); }
                }
            }, state);
        }

        /// <summary>
        /// 为读取操作创建并返回一个 <see cref="System.IO.Stream"/>。
        /// </summary>
        /// <returns>为读取操作创建的 <see cref="System.IO.Stream"/> 实例。</returns>
        public Stream CreateReceiveStream()
        {
            // The node is created first so the reader can hold its own node. Its Value is filled
            // in once the reader, which needs that node, exists.
            LinkedListNode<ReceiveStream> receiveStreamNode = new LinkedListNode<ReceiveStream>(null);
            receiveStreamNode.Value = new ReceiveStream(this, receiveStreamNode);
            // The reader's file handle is opened before the lock is taken, so the file open does
            // not block other writers or readers waiting on the list.
            lock (this.syncRoot)
            { this.receiveStreams.AddLast(receiveStreamNode); }
            return receiveStreamNode.Value;
        }

        /// <summary>
        /// 释放由 <see cref="DeliveryStream"/> 占用的非托管和托管资源，还可以另外再释放托管资源。
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe SafeHandle.IsClosed, WaitHandle.SafeWaitHandle.")]
        protected override void Dispose(bool disposing)
        {
            // A closed or missing event handle marks an earlier dispose, so a repeat call skips
            // straight to base.Dispose through the outer finally.
            try
            {
                var waitHandle = this.disposedWaitHandle.SafeWaitHandle;
                if ((waitHandle == null) || waitHandle.IsClosed)
                { return; }
                try
                {
                    // Setting the manual-reset event releases every waiting reader at once.
                    // WaitAny returns index 0 for them, so they end their reads with end of
                    // stream.
                    try
                    { this.disposedWaitHandle.Set(); }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                finally
                { this.disposedWaitHandle.Close(); }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void NotifyExtended()
        {
            // Iterates a copy of the list taken under the lock. A reader being disposed waits on
            // the same lock to remove itself, so it cannot be signalled after it closes its event.
            lock (this.syncRoot)
            {
                foreach (var item in new List<ReceiveStream>(this.receiveStreams))
                { item.NotifyExtended(); }
            }
        }

        /// <summary>
        /// Called from ReceiveStream.Dispose, which stops the writer from signalling that reader
        /// again.
        /// </summary>
        private void RemoveReceiveStream(LinkedListNode<ReceiveStream> receiveStreamNode)
        {
            lock (this.syncRoot)
            { this.receiveStreams.Remove(receiveStreamNode); }
        }

        [DebuggerDisplay(@"\{Path = {deliveryStream.Path}\}")]
        private sealed class ReceiveStream : FilterStream
        {
            /// <summary>
            /// Position of lengthWaitHandle in waitHandles. WaitAny returns 1 when data grew, 0
            /// when the writer was disposed, and WaitHandle.WaitTimeout on timeout.
            /// </summary>
            private const int LengthWaitHandleIndex = 1;
            /// <summary>
            /// disposeState moves once from 0 to this value and never back.
            /// </summary>
            private const int DisposeStateValue = 1;
            private readonly DeliveryStream deliveryStream;
            private readonly LinkedListNode<ReceiveStream> receiveStreamNode;
            private readonly WaitHandle[] waitHandles;
            /// <summary>
            /// Auto-reset: a Set made while no read is waiting stays pending until the next wait. A
            /// signal that lands between an empty read and the wait is therefore not lost. Several
            /// Sets before a wait collapse into one.
            /// </summary>
            private readonly AutoResetEvent lengthWaitHandle = new AutoResetEvent(false);
            private int disposeState;

            /// <summary>
            /// Infinite by default, so a read waits until data arrives or a dispose.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int readTimeout = Timeout.Infinite;

            internal ReceiveStream(DeliveryStream deliveryStream, LinkedListNode<ReceiveStream> receiveStreamNode)
                : base(new FileStream(deliveryStream.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                this.deliveryStream = deliveryStream;
                this.receiveStreamNode = receiveStreamNode;
                // The order fixes the indices: 0 means writer disposed, 1 means data grew.
                this.waitHandles = new WaitHandle[] { deliveryStream.DisposedWaitHandle, this.lengthWaitHandle };
            }

            /// <summary>获取一个值，该值指定是否可以对此流超时。</summary>
            public override bool CanTimeout
            { get { return true; } }

            /// <summary>获取或设置一个值（以毫秒为单位），该值确定流在超时之前尝试进行读取需多长时间。</summary>
            public override int ReadTimeout
            {
                get { return this.readTimeout; }
                set
                {
                    // Accepts positive values and Timeout.Infinite (-1). Zero and every other
                    // negative value throw.
                    if (value <= 0 && value != Timeout.Infinite)
                    { throw new ArgumentOutOfRangeException("value", value, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1); }
                    this.readTimeout = value;
                }
            }

            /// <summary>
            /// 从流中读取字节块并将数据写入给定缓冲区中
            /// </summary>
            /// <exception cref="System.ArgumentNullException">参数为 null。</exception>
            /// <exception cref="System.IO.IOException">发生 I/O 错误。</exception>
            /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="offset"/> 为负、 或<paramref name="count"/> 为负数.</exception>
            /// <exception cref="System.ArgumentException"><paramref name="offset"/> 和<paramref name="count"/> 是一个无效的范围的输入缓冲区。</exception>
            /// <param name="buffer">要将数据写入其中的数组。</param>
            /// <param name="offset">此流生成要读取的第一个字节的从零开始的字节偏移量。</param>
            /// <param name="count">要读取的字节数。</param>
            [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "OK")]
            public override int Read([In, Out] byte[] buffer, int offset, int count)
            {
                // Reads until the base stream returns bytes. A zero count returns at once rather
                // than waiting.
                while (true)
                {
                    int result = base.Read(buffer, offset, count);
                    if ((count == 0) || (result > 0))
                    { return result; }

                    try
                    {
                        // Comparing and storing the same value only reads disposeState atomically.
                        // If this reader was disposed, the final Set in Dispose wakes the wait
                        // with index 1, the check sees the disposed value, and the loop breaks
                        // instead of reading a closed stream.
                        if ((WaitHandle.WaitAny(this.waitHandles, this.readTimeout) == ReceiveStream.LengthWaitHandleIndex)
                            && (Interlocked.CompareExchange(ref this.disposeState, ReceiveStream.DisposeStateValue, ReceiveStream.DisposeStateValue) != ReceiveStream.DisposeStateValue))
                        { continue; }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (AbandonedMutexException)
                    {
                    }
                    catch (ApplicationException)
                    {
                    }
                    break;
                }
                return 0;
            }

            /// <summary>
            /// 从流中读取一个字节，并将流中的位置提升到一个字节，如果已到达文件末尾则返回-1。
            /// </summary>
            /// <exception cref="System.IO.IOException">已关闭的读取错误。</exception>
            public override int ReadByte()
            {
                // Same wait loop as Read, one byte at a time. It returns -1 when the loop gives
                // up.
                if (this.BaseStream == null)
                { ThrowStreamIsClosed(); return default(int); }

                while (true)
                {
                    int result = this.BaseStream.ReadByte();
                    if (result != -1)
                    { return result; }

                    try
                    {
                        if ((WaitHandle.WaitAny(this.waitHandles, this.readTimeout) == ReceiveStream.LengthWaitHandleIndex)
                            && (Interlocked.CompareExchange(ref this.disposeState, ReceiveStream.DisposeStateValue, ReceiveStream.DisposeStateValue) != ReceiveStream.DisposeStateValue))
                        { continue; }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (AbandonedMutexException)
                    {
                    }
                    catch (ApplicationException)
                    {
                    }
                    break;
                }
                return -1;
            }

            /// <summary>
            /// 无效的操作。
            /// </summary>
            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Called by the writer while it holds its lock, once for each write, flush or length
            /// change.
            /// </summary>
            internal void NotifyExtended()
            {
                this.lengthWaitHandle.Set();
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    // Exchange makes the cleanup below run once. A repeat call still reaches the
                    // finally block and closes the event again.
                    if (Interlocked.Exchange(ref this.disposeState, ReceiveStream.DisposeStateValue) == ReceiveStream.DisposeStateValue)
                    { return; }

                    // Removal comes before the final Set. Because it takes the writer's lock, it
                    // cannot overlap a signalling pass, so the writer never sets this event after
                    // it is closed.
                    this.deliveryStream.RemoveReceiveStream(this.receiveStreamNode);
                    try
                    { this.lengthWaitHandle.Set(); } // wake up all pending reads
                    catch (ObjectDisposedException)
                    {
                    }
                }
                finally
                {
                    // Closed in finally so the handle is released even if removal or Set throws.
                    this.lengthWaitHandle.Close();
                    base.Dispose(disposing);
                }
            }
        }
    }
}
