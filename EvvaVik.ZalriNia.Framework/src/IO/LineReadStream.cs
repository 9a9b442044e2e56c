/*
 * Wraps a readable stream in a fixed-size internal buffer so callers can pull CRLF-terminated
 * lines with ReadLine, while Read and ReadByte drain that same buffer first, so mixing the two
 * styles neither skips nor repeats bytes. Bytes flow from BaseStream into dataBuffer through
 * EnsureDataBuffer, and CopyBuffer hands them to the caller while advancing dataOffset and
 * shrinking dataLength. The lastIsCr flag, set by ReadLine, Read and buffered ReadByte, remembers
 * whether the last delivered byte was a carriage return, so a CR and LF split across two calls
 * still end a line. The stream is read-only and unseekable, and after Dispose the buffer is null
 * and readers throw ObjectDisposedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace EvvaVik.ZalriNia.Framework.IO {
    /// <summary>
    /// 按行读取数据流。
    /// </summary>
    public class LineReadStream : FilterStream {
        /// <summary>
        /// Byte values of line feed and carriage return; ReadLine ends a line only on an LF
        /// directly preceded by a CR.
        /// </summary>
        const byte LineFeedChar = 0xA;
        const byte CarriageReturnChar = 0xD;

        public LineReadStream(Stream stream, int bufferSize) 
                : this(stream, bufferSize, false) {
        }

        /// <summary>
        /// Only readability and a positive size are checked; the buffer is allocated once and never
        /// resized, so bufferSize caps how much one base Read pulls in, and leaveOpen is passed
        /// unchanged to FilterStream.
        /// </summary>
        public LineReadStream(Stream stream, int bufferSize, bool leaveOpen) 
                : base(stream, leaveOpen) {
            if (!stream.CanRead)
                throw new ArgumentException(
                    Framework.Properties.Resources.Argument_StreamNotReadable, 
                    "stream");
            if (bufferSize <= 0) {
                string err = string.Format(
                    CultureInfo.CurrentCulture,
                    Framework.Properties.Resources.ArgumentOutOfRange_MustBeOneOrGreater,
                    "bufferSize");
                throw new ArgumentOutOfRangeException(
                    "bufferSize",
                    bufferSize,
                    err);
            }
            this.dataBuffer = new byte[bufferSize];
        }

        /// <summary>
        /// Reports true without asking the base stream, which the constructor has already required
        /// to be readable.
        /// </summary>
        public override bool CanRead { get { return true; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return false; } }

        public override long Position {
            get {
                if (dataBuffer == null)
                    throw new ObjectDisposedException(null);
                // Subtracts the bytes still waiting in dataBuffer from the base position, giving
                // the position of the next byte a caller will receive; e.g. base at 100 with 30
                // buffered bytes yields 70. This needs BaseStream.Position to be supported.
                return BaseStream.Position - this.dataLength;
            }
            set {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Copies bytes until a CRLF has been copied, count bytes have been copied, or the base
        /// stream ends, and returns how many were copied; completed is true only in the first case,
        /// where the result ends with the CR and LF. A bare LF is copied like any other byte, and
        /// an incomplete line continues in the next call.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "OK, Needs.")]
        public int ReadLine(
            byte[] buffer, int offset, int count, out bool completed) {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw new ArgumentOutOfRangeException(
                    "offset",
                    offset,
                    Framework.Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (count < 0)
                throw new ArgumentOutOfRangeException(
                    "count",
                    count,
                    Framework.Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (buffer.Length - offset < count)
                throw new ArgumentException(
                    Framework.Properties.Resources.Argument_InvalidOffLen);
            if (dataBuffer == null)
                throw new ObjectDisposedException(null);

            // A zero count returns without touching the buffer or lastIsCr, so a CR remembered
            // from an earlier call is kept.
            if (count == 0) {
                completed = false;
                return 0;
            }

            int rv = 0;
            while (true) {
                EnsureDataBuffer();
                // EnsureDataBuffer leaves dataLength at zero only when the base stream is
                // exhausted; the last copied byte is buffer[offset - 1] because offset has been
                // advanced past everything copied in this call.
                if (dataLength == 0) {
                    lastIsCr = (rv > 0 && buffer[offset - 1] == CarriageReturnChar);
                    completed = false;
                    return rv;
                }

                // Scan only as many buffered bytes as still fit in the caller's space, so a line
                // end found here can always be copied in full.
                int maxIndex = dataOffset + System.Math.Min(count, dataLength);
                for (int i = dataOffset; i < maxIndex; i++) {
                    if (dataBuffer[i] == LineFeedChar) {
                        // The byte before this LF is looked for earlier in dataBuffer, else as the
                        // last byte already copied in this call, else in lastIsCr from the
                        // previous read. E.g. with count 3 and buffered a, b, CR, LF, the first
                        // call returns 3 incomplete with lastIsCr set, and the next call sees the
                        // LF first and returns 1 completed.
                        if (i > dataOffset 
                                ? dataBuffer[i - 1] != CarriageReturnChar 
                                : rv > 0 
                                    ? buffer[offset - 1] != CarriageReturnChar 
                                    : !lastIsCr)
                            continue;
                        // Include the LF itself; e.g. buffered a, b, CR, LF, c gives 4, leaving c
                        // buffered for the next read.
                        int bytesCompleted = i - dataOffset + 1;
                        CopyBuffer(buffer, offset, bytesCompleted);
                        lastIsCr = false;
                        completed = true;
                        return rv + bytesCompleted;
                    }
                }

                // No line end in reach: if the caller's remaining space fills from the buffer
                // alone, stop there and record a trailing CR for the next call.
                if (count <= dataLength) {
                    CopyBuffer(buffer, offset, count);
                    lastIsCr = buffer[offset + count - 1] == CarriageReturnChar;
                    completed = false;
                    return rv + count;
                }
                else { //  count > dataLength
                    // Otherwise take everything buffered, shift the caller's window past it and
                    // loop to refill from the base stream.
                    int l = dataLength;
                    CopyBuffer(buffer, offset, l);
                    offset += l;
                    count -= l;
                    rv += l;
                }
            }
        }

        /// <summary>
        /// 刷新流对象的缓冲区
        /// </summary>
        public override void Flush() {
        }

        /// <summary>
        /// 不支持定位。
        /// </summary>
        /// <param name="offset">一个相对于 <paramref name="origin" /> 的字节偏移量。</param>
        /// <param name="origin">定义一个开始点。</param>
        /// <returns>不返回。</returns>
        /// <exception cref="NotSupportedException">无论何时调用此方法。</exception>
        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 不支持设置当前流的长度。
        /// </summary>
        /// <param name="value">设置为当前流的长度</param>
        /// <exception cref="NotSupportedException">无论何时调用此方法。</exception>
        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 从当前流中读取字节块并将该数据写入 <paramref name="buffer" />。
        /// </summary>
        /// <param name="buffer">要读取的字节数组。</param>
        /// <param name="offset">在 <paramref name="buffer" /> 中开始写入的字节偏移量。</param>
        /// <param name="count">要从缓冲区读取的最大字节数。</param>
        /// <returns>
        /// 读取的字节数。
        /// </returns>
        /// <exception cref="ObjectDisposedException">在 Dispose(Boolean diposing)之后调用此方法。</exception>
        /// <exception cref="ArgumentNullException">buffer 参数为 null。</exception>
        /// <exception cref="ArgumentOutOfRangeException">offset 参数为负值。</exception>
        /// <exception cref="ArgumentOutOfRangeException">count 参数为负值。</exception>
        /// <exception cref="ArgumentException">
        /// 比缓冲区容量大
        /// </exception>
        /// <exception cref="NotSupportedException">BaseStream 不支持读取。</exception>
        public override int Read(byte[] buffer, int offset, int count) {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw new ArgumentOutOfRangeException(
                    "offset",
                    offset,
                    Framework.Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (count < 0)
                throw new ArgumentOutOfRangeException(
                    "count",
                    count,
                    Framework.Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (buffer.Length - offset < count)
                throw new ArgumentException(
                    Framework.Properties.Resources.Argument_InvalidOffLen);
            if (dataBuffer == null)
                throw new ObjectDisposedException(null);

            int rv;
            // Buffered bytes are served first and alone, so a call can return fewer than count
            // while the base stream has more; only with an empty buffer does it read the base
            // stream straight into the caller's array.
            if (dataLength > 0) {
                rv = System.Math.Min(dataLength, count);
                CopyBuffer(buffer, offset, rv);
            } else {
                rv = BaseStream.Read(buffer, offset, count);
            }

            // Lets a following ReadLine see a CR at the end of what was just handed out; zero
            // bytes clears the flag.
            lastIsCr = rv > 0 && buffer[offset + rv - 1] == CarriageReturnChar;
            return rv;
        }

        /// <summary>
        /// 从数据流中读取一个字节，并把数据流的引用位置向前移一个字节。
        /// </summary>
        /// <returns>
        /// 从数据流中读取的字节，或者是 -1（如果已到达数据流的尾部）。
        /// </returns>
        public override int ReadByte() {
            if (dataBuffer == null)
                throw new ObjectDisposedException(null);
            // Buffered bytes come first so data already pulled in by ReadLine stays in order;
            // resetting dataOffset to 0 when emptied keeps the rule EnsureDataBuffer relies on.
            if (dataLength > 0) {
                int rv = (int)dataBuffer[dataOffset];
                dataLength--;
                if (dataLength > 0)
                    dataOffset++;
                else
                    dataOffset = 0;
                lastIsCr = (rv == CarriageReturnChar);
                return rv;
            }
            // With an empty buffer the byte comes straight from the base stream and lastIsCr keeps
            // its old value.
            return BaseStream.ReadByte();
        }

        /// <summary>
        /// 将字节块写入当前流。
        /// </summary>
        /// <param name="buffer">字节数组，将字节从此数组中写入流。</param>
        /// <param name="offset"><paramref name="buffer"/> 中从零开始的字节偏移量，从此处开始将字节复制到当前流中。</param>
        /// <param name="count">最多写入当前流的字节数。
        /// </param>
        /// <exception cref="NotSupportedException">无论何时调用此方法。</exception>
        public override void Write(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 将一个字节写入当前流。
        /// </summary>
        /// <param name="value">要写入的字节。</param>
        /// <exception cref="NotSupportedException">无论何时调用此方法。</exception>
        public override void WriteByte(byte value) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 释放在流中使用的未托管资源，并可根据需要释放托管资源。
        /// </summary>
        /// <param name="disposing">
        /// True 释放托管的资源和未托管资源。
        /// False 仅释放未托管的资源。
        /// </param>
        protected override void Dispose(bool disposing) {
            // Clearing dataBuffer is what makes every reader throw afterwards; with disposing
            // false only the base call runs, and the finally runs it in both cases.
            try {
                if (!disposing)
                    return;
                this.dataBuffer = null;
                this.dataOffset = 0;
                this.dataLength = 0;
            } finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Refills only an empty buffer and reads at index 0, which matches dataOffset because each
        /// path that empties the buffer also resets dataOffset to 0; a result of 0 marks end of
        /// input.
        /// </summary>
        void EnsureDataBuffer() {
            if (dataLength > 0)
                return;

            dataLength = BaseStream.Read(dataBuffer, 0, dataBuffer.Length);
        }

        /// <summary>
        /// Moves count bytes from the front of the unread region to the caller; every caller passes
        /// count no larger than dataLength.
        /// </summary>
        void CopyBuffer(byte[] buffer, int offset, int count) {
            System.Buffer.BlockCopy(this.dataBuffer, this.dataOffset, buffer, offset, count);
            this.dataLength -= count;
            if (this.dataLength > 0) {
                this.dataOffset += count;
            } else {
                this.dataOffset = 0;
            }
        }

        /// <summary>
        /// Null after Dispose and used as the disposed check; dataOffset and dataLength bound the
        /// unread region, and lastIsCr records whether the last byte handed out was a CR.
        /// </summary>
        byte[] dataBuffer;
        int dataOffset;
        int dataLength;
        bool lastIsCr;
    }
}
