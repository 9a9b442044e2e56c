/*
 * An abstract Stream that forwards every call to a wrapped stream held in one private field.
 * Disposing clears that field, and the null field is the only closed state. Once closed, Length,
 * Position, Flush, Seek, SetLength, Read, Write and the Begin/End methods throw
 * ObjectDisposedException. The Can* flags report false, and the timeout getters return -1. Derived
 * classes reach the wrapped stream through BaseStream. ReadByte and WriteByte route through the
 * virtual Read and Write, so a derived override of those two also sees single-byte calls unless it
 * overrides these as well.
 */
using EvvaVik.ZalriNia.Framework.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 基础流过滤器
    /// </summary>
    public abstract class FilterStream : Stream
    {
        #region Fields
        /// <summary>
        /// 是否保持该流为开启状态
        /// </summary>
        private readonly bool leaveOpen;
        /// <summary>
        /// 基础流
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Stream stream;
        #endregion

        #region Constructors
        /// <summary>
        /// 初始化流过滤器的新实例
        /// </summary>
        /// <param name="stream">所使用的基础流</param>
        protected FilterStream(Stream stream)
            : this(stream, false)
        {
        }

        /// <summary>
        /// 初始化流过滤器的新实例
        /// </summary>
        /// <param name="stream">所使用的基础流</param>
        /// <param name="leaveOpen">释放该流时是否保持该流为开启状态</param>
        protected FilterStream(Stream stream, bool leaveOpen)
        {
            // Rejecting null here means the field can be null only after Dispose, which is what
            // IsClosed and every closed check below rely on.
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }
        #endregion

        #region Properties
        /// <summary>
        /// 获取一个值，该值指示当前流是否支持读取
        /// </summary>
        public override bool CanRead
        {
            // After disposal stream?.CanRead yields null, and null == true is false, so a closed
            // filter reports it cannot read instead of throwing; the other Can* flags follow the
            // same rule.
            get { return stream?.CanRead == true; }
        }

        /// <summary>
        /// 获取一个值，该值指示当前流是否支持搜索
        /// </summary>
        public override bool CanSeek
        {
            get { return stream?.CanSeek == true; }
        }

        /// <summary>
        /// 获取一个值，该值指示当前流是否支持写入
        /// </summary>
        public override bool CanWrite
        {
            get { return stream?.CanWrite == true; }
        }

        /// <summary>
        /// 获取一个值，该值指示是否有关联流及是否支持超时
        /// </summary>
        public override bool CanTimeout
        {
            get { return stream?.CanTimeout == true; }
        }

        /// <summary>
        /// 获取或设置一个值（以毫秒为单位），该值确定流在超时之前尝试读取的时间
        /// </summary>
        public override int ReadTimeout
        {
            // When closed, the getter returns -1 and the setter on the next line drops the value
            // without error; while open, both pass straight to the wrapped stream, including any
            // exception it raises for unsupported timeouts.
            get { return stream?.ReadTimeout ?? -1; }
            set { if (stream != null) stream.ReadTimeout = value; }
        }

        /// <summary>
        /// 获取或设置一个值（以毫秒为单位），该值确定流在超时之前尝试写入的时间
        /// </summary>
        public override int WriteTimeout
        {
            get { return stream?.WriteTimeout ?? -1; }
            set { if (stream != null) stream.WriteTimeout = value; }
        }

        /// <summary>
        /// 获取流长度（以字节为单位）
        /// </summary>
        public override long Length
        {
            get
            {
                // Length, Position, Flush, Seek, SetLength and the read and write methods all
                // repeat this check inline, so each throws the same ObjectDisposedException
                // message once the filter is closed.
                if (stream == null)
                    throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

                return stream.Length;
            }
        }

        /// <summary>
        /// 获取或设置流中的当前位置
        /// </summary>
        public override long Position
        {
            get
            {
                if (stream == null)
                    throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

                return stream.Position;
            }
            set
            {
                if (stream == null)
                    throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

                stream.Position = value;
            }
        }

        /// <summary>
        /// 获取基础流
        /// </summary>
        protected Stream BaseStream
        {
            // Returns null after Dispose, so a derived class must check for null before each use
            // or it will get a NullReferenceException instead of ObjectDisposedException.
            get { return stream; }
        }

        /// <summary>
        /// 获取一个值，该值指示该流为关闭或开启状态，及如何释放基础流
        /// </summary>
        protected bool LeaveOpen
        {
            // Reflects the constructor argument; Dispose reads the field directly, so this getter
            // only informs derived classes.
            get { return leaveOpen; }
        }

        /// <summary>
        /// 获取一个值，该值指示基础流是否关闭
        /// </summary>
        protected bool IsClosed
        {
            // True only after Dispose has cleared the field, since the constructor refuses null.
            get { return stream == null; }
        }
        #endregion

        #region Base Stream Implemention
        /// <summary>
        /// 清理该流的所有缓冲区，使得所有缓冲数据都可被写入到基础设备中
        /// </summary>
        public override void Flush()
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            stream.Flush();
        }

        /// <summary>
        /// 设置流的当前位置
        /// </summary>
        /// <param name="offset">相对于由 origin 指定的当前参考点的字节偏移量</param>
        /// <param name="origin">类型为 <see cref="SeekOrigin"/> 的值，用于指示新位置计算所参考的位置</param>
        /// <returns>
        /// 当前流中的新位置
        /// </returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            return stream.Seek(offset, origin);
        }

        /// <summary>
        /// 设置当前流的长度
        /// </summary>
        /// <param name="value"> 当前流的所需长度</param>
        public override void SetLength(long value)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            stream.SetLength(value);
        }

        /// <summary>
        /// 将字节块从当前流读取到 <paramref name="buffer"/> 中所提供的缓冲区
        /// </summary>
        /// <param name="buffer">所提供的用于存储所读取数据的缓冲区</param>
        /// <param name="offset">起始读取操作的字节偏移量</param>
        /// <param name="count">读取的字节数</param>
        /// <returns>从流读取到缓冲区的字节总数</returns>
        public override int Read([In, Out] byte[] buffer, int offset, int count)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            return stream.Read(buffer, offset, count);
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
            // A fresh one-byte buffer is read through the virtual Read, so a derived class that
            // overrides only Read still intercepts single-byte reads.
            byte[] buffer = new byte[1];
            int result = Read(buffer, 0, 1);
            // Read returning 0 marks end of stream and maps to -1; otherwise the byte converts to
            // int unsigned, so a stored 0xFF comes back as 255, never as -1.
            return result <= 0
                ? -1
                : buffer[0];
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
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            return stream.BeginRead(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// 等待挂起的异步读取完成
        /// </summary>
        /// <param name="asyncResult">对该流的特定异步读取操作进行跟踪的 <see cref="IAsyncResult"/></param>
        /// <returns>读入流中的字节数</returns>
        public override int EndRead(IAsyncResult asyncResult)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            return stream.EndRead(asyncResult);
        }

        /// <summary>
        /// 使用从缓冲区读取的数据将字节块写入该流
        /// </summary>
        /// <param name="buffer">包含要写入该流的数据的缓冲区</param>
        /// <param name="offset"><paramref name="buffer"/> 中的从零开始的字节偏移量，从此处开始将字节复制到该流</param>
        /// <param name="count">最多写入该流的字节数</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// 将字节写入当前流中的当前位置，然后将该流内的位置提升一个字节
        /// </summary>
        /// <param name="value">要写入流中的字节</param>
        public override void WriteByte(byte value)
        {
            // Wrapping the byte in a new one-element array sends it through the virtual Write, so
            // an override of Write also sees single-byte writes and the closed check happens
            // there.
            Write(new[] { value }, 0, 1);
        }

        /// <summary>
        /// 开始异步写入
        ///</summary>
        /// <param name="buffer">含有要以异步方式写入当前流的数据的缓冲区</param>
        /// <param name="offset">开始写入时的字节偏移量</param>
        /// <param name="count">一个整数值，指定要写入的字节数</param>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            // The callback, state and returned IAsyncResult all belong to the wrapped stream, so
            // the caller must hand that same object to EndWrite, which passes it on unchanged.
            return stream.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// 结束异步写入
        /// </summary>
        /// <param name="asyncResult">一个用于引用异步写入操作的引用</param>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            if (stream == null)
                throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);

            stream.EndWrite(asyncResult);
        }
        #endregion

        #region Exceptions
        /// <summary>
        /// 抛出流已关闭异常
        /// </summary>
        protected static void ThrowStreamIsClosed()
        {
            // Throws the same exception type and resource message as the inline closed checks, so
            // derived classes can report a closed stream consistently.
            throw new ObjectDisposedException(null, Resources.ObjectDisposed_StreamClosed);
        }

        /// <summary>
        /// 抛出流不支持读取异常
        /// </summary>
        protected static void ThrowReadNotSupported()
        {
            // Raises NotSupportedException with the unreadable-stream message.
            throw new NotSupportedException(Resources.NotSupported_UnreadableStream);
        }

        /// <summary>
        /// 抛出流不支持写入异常
        /// </summary>
        protected static void ThrowWriteNotSupported()
        {
            // Raises NotSupportedException with the unwritable-stream message.
            throw new NotSupportedException(Resources.NotSupported_UnwritableStream);
        }

        /// <summary>
        /// 抛出流不支持查找异常
        /// </summary>
        protected static void ThrowSeekNotSupported()
        {
            // Raises NotSupportedException with the unseekable-stream message.
            throw new NotSupportedException(Resources.NotSupported_UnseekableStream);
        }
        #endregion

        #region Implemention
        /// <summary>
        /// 释放由 <see cref="Stream"/> 占用的非托管资源，还可以另外再释放托管资源
        /// </summary>
        /// <param name="disposing">释放托管资源和非托管资源，则为 true；只释放非托管资源，则为 false</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The base class is disposed first, and the wrapped stream is handled in finally,
                // so an exception from base.Dispose still closes the wrapped stream and clears the
                // field.
                base.Dispose(disposing);
            }
            finally
            {
                // With disposing false, as on a finalizer path, the wrapped stream is not touched.
                // Once the field is null, a second Dispose call skips this block, so repeated
                // disposal does nothing.
                if (disposing && stream != null)
                {
                    try
                    {
                        // With leaveOpen true, the wrapped stream stays usable by its owner, but
                        // this filter still detaches from it below.
                        if (!leaveOpen)
                        {
                            stream.Close();
                        }
                    }
                    finally
                    {
                        // Clearing the field in finally marks the filter closed even when Close
                        // throws, so later calls get ObjectDisposedException rather than reaching
                        // a half-closed stream.
                        stream = null;
                    }
                }
            }
        }
        #endregion
    }
}
