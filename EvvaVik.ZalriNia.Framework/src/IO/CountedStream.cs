using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 带有读写统计的流
    /// </summary>
    public class CountedStream : FilterStream
    {
        #region Fields
        /// <summary>
        /// 已读取字节数
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long readBytes;
        /// <summary>
        /// 已写入字节数
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long writtenBytes;
        #endregion

        #region Constructors
        /// <summary>
        /// 初始化带有读写统计的流的新实例
        /// </summary>
        /// <param name="stream">所使用的基础流</param>
        public CountedStream(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// 初始化带有读写统计的流的新实例
        /// </summary>
        /// <param name="stream">所使用的基础流</param>
        /// <param name="leaveOpen">释放该流时是否保持该流为开启状态</param>
        public CountedStream(Stream stream, bool leaveOpen) : base(stream, leaveOpen)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// 获取已读取字节数
        /// </summary>
        public long ReadBytes
        {
            // CompareExchange with 0 and 0 never changes the value and returns it atomically, so a
            // 64-bit counter is read whole even in a 32-bit process.
            get { return Interlocked.CompareExchange(ref readBytes, 0, 0); }
        }

        /// <summary>
        /// 获取已写入字节数
        /// </summary>
        public long WrittenBytes
        {
            get { return Interlocked.CompareExchange(ref writtenBytes, 0, 0); }
        }
        #endregion

        #region Base Stream Implemention
        /// <summary>
        /// 将字节块从当前流读取到 <paramref name="buffer"/> 中所提供的缓冲区
        /// </summary>
        /// <param name="buffer">所提供的用于存储所读取数据的缓冲区</param>
        /// <param name="offset">起始读取操作的字节偏移量</param>
        /// <param name="count">读取的字节数</param>
        /// <returns>从流读取到缓冲区的字节总数</returns>
        public override int Read([In, Out] byte[] buffer, int offset, int count)
        {
            // The actual number returned is added, not the requested count. A read at end of
            // stream returns 0 and adds nothing, and a read that throws adds nothing.
            int result = EnsureBaseStream().Read(buffer, offset, count);
            Interlocked.Add(ref readBytes, result);

            return result;
        }

        /// <summary>
        /// 读取该流中的一个字节，并将流中的位置提升一个字节，或者如果已到达流的末尾，则返回 -1
        /// </summary>
        /// <returns>
        /// 将无符号字节强制转换为 <see cref="Int32"/> 并转换为流中的当前位置
        /// 否则为 -1
        /// </returns>
        public override int ReadByte()
        {
            // This calls the base stream's ReadByte directly rather than this class's Read, so one
            // byte is counted once. A return of -1 means end of stream and adds nothing.
            int value = EnsureBaseStream().ReadByte();
            if (value != -1)
            {
                Interlocked.Add(ref readBytes, 1);
            }

            return value;
        }

        /// <summary>
        /// 开始异步读取
        /// </summary>
        /// <param name="buffer">从流读取操作所写入到的缓冲区</param>
        /// <param name="offset">将字节读入缓冲区中的字节偏移量</param>
        /// <param name="count">读取的最大字节数</param>
        /// <param name="callback">读取完成时调用的回调方法</param>
        /// <param name="state">传递异步请求的所有状态信息的用户定义的对象</param>
        /// <returns>引用异步读取的 <see cref="IAsyncResult"/></returns>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return EnsureBaseStream().BeginRead(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// 等待挂起的异步读取完成
        /// </summary>
        /// <param name="asyncResult">对该流的特定异步读取操作进行跟踪的 <see cref="IAsyncResult"/></param>
        /// <returns>读入流中的字节数</returns>
        public override int EndRead(IAsyncResult asyncResult)
        {
            // The count comes from EndRead's return value, so BeginRead needs no wrapper, unlike
            // BeginWrite.
            int result = EnsureBaseStream().EndRead(asyncResult);
            Interlocked.Add(ref readBytes, result);

            return result;
        }

        /// <summary>
        /// 使用从缓冲区读取的数据将字节块写入该流
        /// </summary>
        /// <param name="buffer">包含要写入该流的数据的缓冲区</param>
        /// <param name="offset">从零开始的字节偏移量（复制的字节将从此处开始）</param>
        /// <param name="count">最多写入该流的字节数</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Write returns nothing, so the full requested count is added once the base call
            // succeeds. For example, Write(buf, 2, 10) adds 10.
            EnsureBaseStream().Write(buffer, offset, count);
            Interlocked.Add(ref writtenBytes, count);
        }

        /// <summary>
        /// 将字节写入当前流中的当前位置，然后将该流内的位置提升一个字节
        /// </summary>
        /// <param name="value">要写入流中的字节</param>
        public override void WriteByte(byte value)
        {
            // This goes straight to the base stream, so the byte is counted here once and not
            // again through Write.
            EnsureBaseStream().WriteByte(value);
            Interlocked.Add(ref writtenBytes, 1);
        }

        /// <summary>
        /// 开始异步写入
        ///</summary>
        /// <param name="buffer">含有要以异步方式写入当前流的数据的缓冲区</param>
        /// <param name="offset">开始写入时的字节偏移量</param>
        /// <param name="count">一个整数值，指定要写入的字节数</param>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // EndWrite has no return value, so the requested count travels in the wrapper to be
            // added on completion. Nothing is counted when the write begins.
            AsyncCallback wrappedCallback = null;
            if (callback != null)
                wrappedCallback = ar => callback(new AsyncResult(ar, count));
            return new AsyncResult(
                EnsureBaseStream().BeginWrite(buffer, offset, count, wrappedCallback, state), count);
        }
        /// <summary>
        /// 结束异步写入
        /// </summary>
        /// <param name="asyncResult">一个用于引用异步写入操作的引用</param>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            // An IAsyncResult that is not this class's wrapper is passed to the base stream
            // unchanged and adds nothing to the written count. The callback given to BeginWrite
            // receives a wrapper around the base stream's result.
            if (!(asyncResult is AsyncResult stateResult))
            {
                EnsureBaseStream().EndWrite(asyncResult);
                return;
            }

            // The base stream only accepts the IAsyncResult it issued, so the wrapper is unwrapped
            // first. Bytes are counted only after EndWrite returns without throwing.
            EnsureBaseStream().EndWrite(stateResult.BaseAsyncResult);
            Interlocked.Add(ref writtenBytes, stateResult.Length);
        }

        /// <summary>
        /// 确保基础流不为空
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        private Stream EnsureBaseStream()
        {
            // The property is read once into a local. A concurrent Dispose that clears the field
            // cannot turn the check and the use into a NullReferenceException.
            Stream stream = BaseStream;
            if (stream == null)
                throw new ObjectDisposedException(null, Properties.Resources.ObjectDisposed_StreamClosed);

            return stream;
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// 异步链
        /// </summary>
        private sealed class AsyncResult : IAsyncResult
        {
            #region Fields
            /// <summary>
            /// 基础异步链
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IAsyncResult baseAsyncResult;

            /// <summary>
            /// 长度
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly int length;
            #endregion

            #region Constructors
            /// <summary>
            /// 初始化异步链的新实例
            /// </summary>
            /// <param name="baseAsyncResult">基础异步链</param>
            /// <param name="length">长度</param>
            internal AsyncResult(IAsyncResult baseAsyncResult, int length)
            {
                this.baseAsyncResult = baseAsyncResult;
                // The length is the count requested in BeginWrite, added to the written total by
                // EndWrite.
                this.length = length;
            }
            #endregion

            #region Properties
            /// <summary>
            /// 获取一个值，该值指示该异步操作是否已完成
            /// </summary>
            public bool IsCompleted
            {
                // Every IAsyncResult member is forwarded to the wrapped result, so waiting and
                // polling behave as for the base stream.
                get { return baseAsyncResult.IsCompleted; }
            }

            /// <summary>
            /// 获取用于等待异步操作完成的 WaitHandle
            /// </summary>
            public WaitHandle AsyncWaitHandle
            {
                get { return baseAsyncResult.AsyncWaitHandle; }
            }

            /// <summary>
            /// 获取用户定义的对象，该对象限定或包含关于异步操作的信息
            /// </summary>
            public object AsyncState
            {
                get { return baseAsyncResult.AsyncState; }
            }

            /// <summary>
            /// 获取一个值，该值指示异步操作是否同步完成
            /// </summary>
            public bool CompletedSynchronously
            {
                get { return baseAsyncResult.CompletedSynchronously; }
            }

            /// <summary>
            /// 获取基础异步链
            /// </summary>
            internal IAsyncResult BaseAsyncResult
            {
                get { return baseAsyncResult; }
            }

            /// <summary>
            /// 获取长度
            /// </summary>
            internal int Length
            {
                get { return length; }
            }
            #endregion
        }
        #endregion
    }
}
