using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 长度受限流。
    /// </summary>
    public class LimitedLengthStream : FilterStream
    {
        /// <summary>
        /// Bytes still allowed to be read; -1 means unlimited. Every read that returns data lowers
        /// it by the number of bytes read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long readLimitLength;

        /// <summary>
        /// Bytes still allowed to be written; -1 means unlimited. Every accepted write lowers it by
        /// the number of bytes written.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long writeLimitLength;

        /// <summary>
        /// Counts every byte that has passed through this wrapper, whether read or written.
        /// </summary>
        private long position;

        /// <summary>
        /// 使用读取长度限制和写入长度限制初始化 <see cref="LimitedLengthStream"/> 类的新实例。
        /// </summary>
        /// <param name="stream">已有的流。</param>
        /// <param name="readLimitLength">流的读取长度限制，如果为负数则表示不受限。</param>
        /// <param name="writeLimitLength">流的写入长度限制，如果为负数则表示不受限。</param>
        public LimitedLengthStream(Stream stream, long readLimitLength, long writeLimitLength)
            : this(stream, readLimitLength, writeLimitLength, false)
        {

        }

        /// <summary>
        /// 使用读取长度限制和写入长度限制启用或禁用对基础流的访问来初始化 <see cref="LimitedLengthStream"/> 类的新实例。
        /// </summary>
        /// <param name="stream">已有的流。</param>
        /// <param name="readLimitLength">流的读取长度限制，如果为负数则表示不受限。</param>
        /// <param name="writeLimitLength">流的写入长度限制，如果为负数则表示不受限。</param>
        /// <param name="leaveOpen">true 则表示除了调用流的 <see cref="Close"/> 方法时要关闭流外，还要关闭底层的流；false 则表示仅关闭流。</param>
        public LimitedLengthStream(Stream stream, long readLimitLength, long writeLimitLength, bool leaveOpen)
            : base(stream, leaveOpen)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            // Only -1 means unlimited. Any value below -1 is rejected, not treated as unlimited.
            if (readLimitLength < -1)
            {
                throw new ArgumentOutOfRangeException("readLimitLength", readLimitLength, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
            }
            if (writeLimitLength < -1)
            {
                throw new ArgumentOutOfRangeException("writeLimitLength", writeLimitLength, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
            }
            // A wrapped stream that can neither read nor write is treated as closed.
            if (!stream.CanRead && !stream.CanWrite)
            {
                ThrowStreamIsClosed();
            }

            this.readLimitLength = readLimitLength;
            this.writeLimitLength = writeLimitLength;
        }

        /// <summary>
        /// 获取一个值，指示当前流是否支持查找。
        /// </summary>
        /// <value>
        /// 始终为 <c>false</c>。
        /// </value>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 获取或设置流的当前位置。
        /// </summary>
        /// <returns>
        /// 流的当前位置。
        /// </returns>
        /// <exception cref="T:System.IO.IOException">发生了 I/O 错误。</exception>
        /// <exception cref="T:System.NotSupportedException">流不支持查找，例如流是由管道或者控制台输出构造的。</exception>
        /// <exception cref="T:System.ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override long Position
        {
            get
            {
                return base.Position;
            }
            // The limits count bytes from where the wrapped stream stood when it was wrapped, so
            // the position cannot be moved.
            set
            {
                ThrowSeekNotSupported();

                base.Position = value;
            }
        }

        public override long Length
        {
            get
            {
                return Math.Max(position, position + readLimitLength);
            }
        }

        /// <summary>
        /// 获取流的读取长度限制。
        /// </summary>
        /// <value>
        /// 流的读取长度限制。
        /// </value>
        public long ReadLimitLength
        {
            get
            {
                return readLimitLength;
            }
        }

        /// <summary>
        /// 获取流的写入长度限制。
        /// </summary>
        /// <value>
        /// 流的写入长度限制。
        /// </value>
        public long WriteLimitLength
        {
            get
            {
                return writeLimitLength;
            }
        }

        /// <summary>
        /// 设置当前流的长度。
        /// </summary>
        /// <param name="value">当前流所需的长度（以字节为单位）。</param>
        /// <exception cref="T:System.IO.IOException">发生 I/O 错误。</exception>
        /// <exception cref="T:System.NotSupportedException">流不支持使用 <see cref="SetLength"/> 方法设置当前流的长度。</exception>
        /// <exception cref="T:System.ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override void SetLength(long value)
        {
            throw new InvalidOperationException(Resources.InvalidOperation_LimitedLengthStream_CannotSetLength);
        }

        /// <summary>
        /// 从当前流中读取字节块并将该数据写入 <paramref name="buffer"/> 中。
        /// </summary>
        /// <param name="buffer">此方法返回时，包含指定的字节数组，该数组中的 <paramref name="offset"/> 和 (<paramref name="offset"/> + <paramref name="count"/> - 1) 之间的值被从当前源中读取的字节替换。</param>
        /// <param name="offset">以零倍为基底的字节偏移量，从此处开始将读取到的字节存储到 <paramref name="buffer"/> 中。</param>
        /// <param name="count">要从当前流中最多读取的字节数。</param>
        /// <returns>读入缓冲区中的总字节数。如果读取的字节位于流的末尾，则该值可以小于所请求的字节数。</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="buffer"/> 为 <c>null</c>。</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="offset"/> 或 <paramref name="count"/> 为负数。</exception>
        /// <exception cref="T:System.ArgumentException"><paramref name="offset"/> 和 <paramref name="count"/> 之和大于缓冲区的长度。</exception>
        /// <exception cref="T:System.ObjectDisposedException">方法在流关闭后被调用。</exception>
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
            if (buffer.Length - offset < count)
            {
                throw new ArgumentException(Resources.Argument_InvalidOffLen);
            }

            // A missing base stream is treated as a closed stream.
            if (BaseStream == null)
            {
                ThrowStreamIsClosed();
                return 0;
            }

            // An exhausted read limit reports end of stream without touching the base stream.
            if (readLimitLength == 0)
            {
                return 0;
            }

            int readLength;
            // The request is cut down to what the limit still allows. For example, with a limit of
            // 10 and a count of 4096, at most 10 bytes are asked for. The limit then drops by the
            // bytes actually returned, so a short read leaves the rest available. The cast is in
            // range because the minimum never exceeds count.
            if (readLimitLength > 0)
            {
                readLength = BaseStream.Read(buffer, offset, (int)Math.Min(count, readLimitLength));
                readLimitLength -= readLength;
            }
            else
            {
                readLength = BaseStream.Read(buffer, offset, count);    
            }
            position += readLength;
            return readLength;
        }

        /// <summary>
        /// 从当前流中读取字节块并将该数据写入 <paramref name="buffer"/> 中。
        /// </summary>
        /// <returns>一个字节，以整数形式转换。</returns>
        /// <exception cref="T:System.IO.IOException">发生 I/O 错误。</exception>
        /// <exception cref="T:System.ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override int ReadByte()
        {
            if (BaseStream == null)
            {
                ThrowStreamIsClosed();
                return -1;
            }

            if (readLimitLength == 0)
            {
                return -1;
            }

            // The limit drops only when a byte actually arrives. An end-of-stream -1 from the base
            // stream leaves it unchanged.
            int value = BaseStream.ReadByte();
            if (value != -1)
            {
                position++;
                if (readLimitLength > 0)
                {
                    readLimitLength--;
                }
            }
            return value;
        }

        /// <summary>
        /// 将字节块写入当前流。
        /// </summary>
        /// <param name="buffer">包含要写入当前流的数据的字节数组。</param>
        /// <param name="offset">
        /// 从向当前流中复制第一字节处开始的 <paramref name="buffer"/> 参数的从零开始的字节偏移量。
        /// </param>
        /// <param name="count">要从 <paramref name="buffer"/> 中写入当前流的最大字节数。</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="buffer"/> 为 <c>null</c>。</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="offset"/> 或 <paramref name="count"/> 为负数。</exception>
        /// <exception cref="T:System.ArgumentException"><paramref name="offset"/> 和 <paramref name="count"/> 之和大于缓冲区的长度。</exception>
        /// <exception cref="T:System.IO.IOException">发生 I/O 错误。</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 流没有足够的空间来容纳将要写入的字节数，并且 <see cref="T:System.IO.Stream"/> 不能扩展（扩展此流将会长于流的最大长度）。
        /// <para>
        /// -或者-
        /// </para>
        ///  <see cref="T:System.IO.Stream"/> 不支持写操作。例如，如果流是通过从 <see cref="T:System.Net.Sockets.NetworkStream"/> 对象中调用 <see cref="M:System.Net.Sockets.NetworkStream.GetStream"/> 创建的。
        /// </exception>
        /// <exception cref="T:System.ObjectDisposedException">方法在流关闭后被调用。</exception>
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

            // A write larger than the remaining limit is rejected whole, never cut short. This
            // check runs before the closed check, so an oversized write is reported even on a
            // closed stream.
            if (writeLimitLength != -1 && writeLimitLength < count)
            {
                throw new ArgumentOutOfRangeException("count", Resources.ArgumentOutOfRange_LimitedLengthStream_WriteSizeOverLimit);
            }

            if (BaseStream == null)
            {
                ThrowStreamIsClosed();
                return;
            }

            // Any count above zero has already been rejected by the limit check, so this is
            // reached only with count 0. It returns without touching the base stream.
            if (writeLimitLength == 0)
            {
                return;
            }

            BaseStream.Write(buffer, offset, count);
            position += count;
            if (writeLimitLength > 0)
            {
                writeLimitLength -= count;
            }
        }

        /// <summary>
        /// 将一个字节写入流的当前位置。
        /// </summary>
        /// <param name="value">要写入流的字节。</param>
        /// <exception cref="T:System.IO.IOException">发生 I/O 错误。</exception>
        public override void WriteByte(byte value)
        {
            if (BaseStream == null)
            {
                ThrowStreamIsClosed();
                return;
            }

            // Unlike Write with count 0, a single byte written at a zero limit throws.
            if (writeLimitLength == 0)
            {
                throw new InvalidOperationException(Resources.InvalidOperation_LimitedLengthStream_WriteSizeOverLimit);
            }

            BaseStream.WriteByte(value);
            position++;
            if (writeLimitLength > 0)
            {
                writeLimitLength--;
            }
        }

        /// <summary>
        /// 设置当前流中的位置。
        /// </summary>
        /// <param name="offset">相对于 <paramref name="origin"/> 参数的字节偏移量。</param>
        /// <param name="origin"><see cref="T:System.IO.SeekOrigin"/> 类型的对象，它用于获取查找引用点。</param>
        /// <returns>流中的新位置，该位置是通过将原点向偏移添加而获得的。</returns>
        /// <exception cref="T:System.IO.IOException">发生 I/O 错误。</exception>
        /// <exception cref="T:System.NotSupportedException">流不支持查找，例如流是由管道或者控制台输出构造的。</exception>
        /// <exception cref="T:System.ObjectDisposedException">方法在流关闭后被调用。</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            ThrowSeekNotSupported();
            return 0;
        }
    }
}
