namespace EvvaVik.ZalriNia.Framework.IO {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// Provides functionality for <see cref="MarkedStream"/>.
    /// </summary>
    [DebuggerDisplay(@"\{ReadBufferLength = {readBufferLength} WriteBufferLength = {writeBufferLength}\}")]
    public class MarkedStream : FilterStream {

        #region Fields

        /// <summary>
        /// When set, Close does nothing; see Close.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool ignoreClose;

        /// <summary>
        /// Read mark state: readBuffer caches bytes read from the base stream since the mark, up to
        /// its length. readBufferLength bytes of it are filled and readBufferPosition is the next
        /// one to hand out, so 0 &lt;= readBufferPosition &lt;= readBufferLength &lt;=
        /// readBuffer.Length. A null buffer means there is no read mark.
        /// </summary>
        private byte[] readBuffer;
        private int readBufferLength;
        private int readBufferPosition;

        /// <summary>
        /// Write mark state: writes since the mark are held in writeBuffer, and only the first
        /// writeBufferLength bytes of it are pending. Nothing held here has reached the base stream
        /// yet. A null buffer means there is no write mark.
        /// </summary>
        private byte[] writeBuffer;
        private int writeBufferLength;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MarkedStream"/> class without
        /// the enabled mark function.
        /// </summary>
        /// <param name="stream">
        /// A target <see cref="Stream"/> to apply the mark function.
        /// </param>
        public MarkedStream(Stream stream)
            : this(stream, false, false) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MarkedStream"/> class without
        /// the enabled mark function, and specifies whether to associate the stream.
        /// </summary>
        /// <param name="stream">
        /// A target <see cref="Stream"/> to apply the mark function.
        /// </param>
        /// <param name="leaveOpen">
        /// <see langword="true"/> to leave the stream object open after disposing
        /// the this stream object; otherwise to be not associate <paramref name="stream"/>.
        /// </param>
        public MarkedStream(Stream stream, bool leaveOpen)
            : this(stream, leaveOpen, false) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MarkedStream"/> class without
        /// the enabled mark function, and specifies whether to associate and ignore
        /// the stream.
        /// </summary>
        /// <param name="stream">
        /// A target <see cref="Stream"/> to apply the mark function.
        /// </param>
        /// <param name="leaveOpen">
        /// <see langword="true"/> to leave the stream object open after disposing
        /// the this stream object; otherwise to be not associate <paramref name="stream"/>.
        /// </param>
        /// <param name="ignoreClose">
        /// <see langword="true"/> to ignore the close calling;
        /// otherwise to be not ignore.
        /// </param>
        public MarkedStream(Stream stream, bool leaveOpen, bool ignoreClose)
            : base(stream, leaveOpen) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            // A stream that can neither read nor write is treated as closed.
            if (!stream.CanRead && !stream.CanWrite) {
                ThrowStreamIsClosed();
            }
            this.ignoreClose = ignoreClose;
        }

        #endregion

        #region Properties

        #region Stream

        /// <inheritdoc/>
        public override bool CanSeek {
            // Replayed reads and held-back writes make the base stream's position differ from what
            // the caller has read or written, so seeking is not offered.
            get { return false; }
        }

        /// <inheritdoc/>
        public override long Position {
            get {
                ThrowSeekNotSupported();
                return 0;
            }
            set {
                ThrowSeekNotSupported();
                BaseStream.Position = value;
            }
        }

        #endregion

        #region MarkedStream

        /// <summary>
        /// Gets the limit length of read marked.
        /// </summary>
        /// <value>
        /// The limit length of read marked.
        /// </value>
        public int ReadMarkLimitLength {
            get { return readBuffer == null ? 0 : readBuffer.Length; }
        }

        /// <summary>
        /// Gets the limit length of write marked.
        /// </summary>
        /// <value>
        /// The limit length of write marked.
        /// </value>
        public int WriteMarkLimitLength {
            get { return writeBuffer == null ? 0 : writeBuffer.Length; }
        }

        /// <summary>
        /// Gets the length of read data can be push backed.
        /// </summary>
        /// <value>
        /// The length of read data can be push backed;
        /// -1, if this stream is not marking reading.
        /// </value>
        public int ReadPushBackLength {
            // This is the number of bytes handed out since the mark or the last Reset, which is
            // the most PushBack can rewind.
            get { return readBuffer == null ? -1 : readBufferPosition; }
        }

        /// <summary>
        /// Gets the length of write data can be push backed.
        /// </summary>
        /// <value>
        /// The length of write data can be push backed;
        /// -1, if this stream is not marking writing.
        /// </value>
        public int WritePushBackLength {
            // These are pending bytes that have not been written to the base stream yet.
            get { return writeBuffer == null ? -1 : writeBufferLength; }
        }

        /// <summary>
        /// Gets a value indicating whether to ignore close.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if ignore close; otherwise, <see langword="false"/>.
        /// </value>
        protected bool IgnoreClose {
            get { return ignoreClose; }
        }

        #endregion

        #endregion

        #region Methods

        #region Stream

        /// <inheritdoc/>
        public override int Read([In, Out] byte[] buffer, int offset, int count) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer", Resources.ArgumentNull_Buffer);
            }
            if (offset < 0) {
                throw new ArgumentOutOfRangeException("offset", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if ((buffer.Length - offset) < count) {
                throw new ArgumentException(Resources.Argument_InvalidOffLen);
            }

            if (BaseStream == null) {
                ThrowStreamIsClosed();
                return 0;
            }

            if (readBuffer == null) {
                return BaseStream.Read(buffer, offset, count);
            }

            int blockLength;
            // Cached bytes are replayed first. Only the cached part is returned even when count is
            // larger; a short read is allowed by the Stream contract.
            if (readBufferPosition < readBufferLength) {
                blockLength = Math.Min(readBufferLength - readBufferPosition, count);
                Buffer.BlockCopy(readBuffer, readBufferPosition, buffer, offset, blockLength);
                readBufferPosition += blockLength;
                return blockLength;
            }

            // Reading past the limit ends the mark. The cache is dropped, and a later Reset or
            // PushBack for reading throws InvalidOperationException.
            if (readBufferLength == readBuffer.Length) {
                readBuffer = null;
                return BaseStream.Read(buffer, offset, count);
            }

            // Here readBufferPosition equals readBufferLength, so the copy below hands out exactly
            // the bytes just appended to the cache. The request is cut to the free room: with a
            // limit of 8 and 5 bytes cached, asking for 10 reads at most 3. At end of stream 0
            // bytes are read and nothing changes.
            blockLength = BaseStream.Read(readBuffer, readBufferLength, Math.Min(readBuffer.Length - readBufferLength, count));
            readBufferLength += blockLength;
            Buffer.BlockCopy(readBuffer, readBufferPosition, buffer, offset, blockLength);

            readBufferPosition += blockLength;
            return blockLength;
        }

        /// <inheritdoc/>
        public override int ReadByte() {
            if (BaseStream == null) {
                ThrowStreamIsClosed();
                return 0;
            }

            if (readBuffer == null) {
                return BaseStream.ReadByte();
            }

            if (readBufferPosition < readBufferLength) {
                return readBuffer[readBufferPosition++];
            }

            if (readBufferLength == readBuffer.Length) {
                readBuffer = null;
                return BaseStream.ReadByte();
            }

            int b = BaseStream.ReadByte();
            // End of stream is not cached, and the mark is kept.
            if (b == -1) {
                return -1;
            }
            readBuffer[readBufferLength++] = (byte) b;

            readBufferPosition++;
            return b;
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer", Resources.ArgumentNull_Buffer);
            }
            if (offset < 0) {
                throw new ArgumentOutOfRangeException("offset", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }
            if ((buffer.Length - offset) < count) {
                throw new ArgumentException(Resources.Argument_InvalidOffLen);
            }

            if (BaseStream == null) {
                ThrowStreamIsClosed();
                return;
            }

            if (writeBuffer == null) {
                BaseStream.Write(buffer, offset, count);
                return;
            }

            // While the pending data fits, nothing reaches the base stream.
            if (count <= writeBuffer.Length - writeBufferLength) {
                Buffer.BlockCopy(buffer, offset, writeBuffer, writeBufferLength, count);
                writeBufferLength += count;
                return;
            }

            // Overflow ends the mark. Pending bytes go out first so the base stream receives
            // everything in the order written, then the new data follows directly. PushBack for
            // writing cannot undo any of it afterwards.
            BaseStream.Write(writeBuffer, 0, writeBufferLength);
            writeBuffer = null;
            BaseStream.Write(buffer, offset, count);
        }

        /// <inheritdoc/>
        public override void WriteByte(byte value) {
            if (BaseStream == null) {
                ThrowStreamIsClosed();
                return;
            }

            if (writeBuffer == null) {
                BaseStream.WriteByte(value);
                return;
            }

            // The same limit rule as Write applies: overflow flushes the pending bytes and ends
            // the mark.
            if (writeBuffer.Length > writeBufferLength) {
                writeBuffer[writeBufferLength++] = value;
                return;
            }

            BaseStream.Write(writeBuffer, 0, writeBufferLength);
            writeBuffer = null;
            BaseStream.WriteByte(value);
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin) {
            ThrowSeekNotSupported();
            return 0;
        }

        /// <inheritdoc/>
        public override void SetLength(long value) {
            ThrowSeekNotSupported();
        }

        /// <inheritdoc/>
        public override void Close() {
            // With ignoreClose set, Close touches neither the base stream nor the pending written
            // bytes.
            if (!ignoreClose) {
                base.Close();
            }
        }

        #endregion

        #region MarkedStream

        /// <summary>
        /// Marks a stream position of specified target.
        /// </summary>
        /// <param name="markTarget">
        /// One of the <see cref="MarkTarget"/> values, to mark a stream position of.
        /// </param>
        /// <param name="limitLength">
        /// The length of a pushback data caches.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="limitLength"/> is negative.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="markTarget"/> is not a member of <see cref="MarkTarget"/>.
        /// </exception>
        /// <seealso cref="MarkedStream.Reset"/>
        /// <seealso cref="MarkedStream.PushBack"/>
        public void Mark(MarkTarget markTarget, int limitLength) {
            if (!Enum.IsDefined(typeof(MarkTarget), markTarget)) {
                throw new ArgumentException(
                    Utility.Format(Resources.Argument_InvalidEnum,
                        "markTarget", markTarget, typeof(MarkTarget).FullName),
                    "markTarget");
            }
            if (limitLength < 0) {
                throw new ArgumentOutOfRangeException("limitLength", Resources.ArgumentOutOfRange_NeedNonNegNum);
            }

            if (BaseStream == null) {
                ThrowStreamIsClosed();
            }

            switch (markTarget) {
                case MarkTarget.Read:
                    MarkForRead(limitLength);
                    break;
                case MarkTarget.Write:
                    MarkForWrite(limitLength);
                    break;
            }
        }

        /// <summary>
        /// Rollbacks to the stream position which marked already.
        /// </summary>
        /// <param name="markTarget">
        /// One of the <see cref="MarkTarget"/> values, to reset the stream posistion of.
        /// </param>
        /// <exception cref="ArgumentException">
        /// <paramref name="markTarget"/> is not a member of <see cref="MarkTarget"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The stream has not been started to mark yet.
        /// </exception>
        /// <seealso cref="MarkedStream.Mark"/>
        public void Reset(MarkTarget markTarget) {
            if (!Enum.IsDefined(typeof(MarkTarget), markTarget)) {
                throw new ArgumentException(
                    Utility.Format(Resources.Argument_InvalidEnum,
                        "markTarget", markTarget, typeof(MarkTarget).FullName),
                    "markTarget");
            }

            if (BaseStream == null) {
                ThrowStreamIsClosed();
            }

            switch (markTarget) {
                case MarkTarget.Read:
                    if (readBuffer == null) {
                        throw new InvalidOperationException(Resources.InvalidOperation_InvalidMark);
                    }
                    // This rewinds to the mark so the cached bytes are read again.
                    readBufferPosition = 0;
                    break;
                case MarkTarget.Write:
                    if (writeBuffer == null) {
                        throw new InvalidOperationException(Resources.InvalidOperation_InvalidMark);
                    }
                    // This discards every pending byte; none of it reaches the base stream.
                    writeBufferLength = 0;
                    break;
            }
        }

        /// <summary>
        /// Pushs back a data into the stream.
        /// </summary>
        /// <param name="markTarget">
        /// One of the <see cref="MarkTarget"/> values, to push back a data of specified.
        /// </param>
        /// <param name="length">
        /// The length to push back into the stream;
        /// or -1 to push back all.
        /// </param>
        /// <exception cref="ArgumentException">
        /// <paramref name="markTarget"/> is not a member of <see cref="MarkTarget"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="length"/> is negative, but -1;
        /// or the length is upper than the length of pushbackable data.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The stream has not been started to mark yet.
        /// </exception>
        /// <seealso cref="MarkedStream.Mark"/>
        public void PushBack(MarkTarget markTarget, int length) {
            if (!Enum.IsDefined(typeof(MarkTarget), markTarget)) {
                throw new ArgumentException(
                    Utility.Format(Resources.Argument_InvalidEnum,
                        "markTarget", markTarget, typeof(MarkTarget).FullName),
                    "markTarget");
            }
            if (length < -1) {
                throw new ArgumentOutOfRangeException("length", length,
                    Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
            }

            if (BaseStream == null) {
                ThrowStreamIsClosed();
                return;
            }

            switch (markTarget) {
                case MarkTarget.Read:
                    if (readBuffer == null) {
                        throw new InvalidOperationException(Resources.InvalidOperation_InvalidMark);
                    }
                    // A length of -1 rewinds to the mark, as Reset does.
                    if (length == -1) {
                        readBufferPosition = 0;
                        break;
                    }
                    if (readBufferPosition < length) {
                        throw new ArgumentOutOfRangeException(
                            "length", length,
                            Utility.Format(Resources.ArgumentOutOfRange_InvalidPushBackLength,
                                readBufferPosition));
                    }
                    // This rewinds by length: after reading 10 bytes past the mark, a PushBack of
                    // 4 sets the position to 6, so the next reads return the last 4 bytes again.
                    readBufferPosition -= length;
                    break;
                case MarkTarget.Write:
                    if (writeBuffer == null) {
                        throw new InvalidOperationException(Resources.InvalidOperation_InvalidMark);
                    }
                    if (length == -1) {
                        writeBufferLength = 0;
                        break;
                    }
                    if (writeBufferLength < length) {
                        throw new ArgumentOutOfRangeException(
                            "length", length,
                            Utility.Format(Resources.ArgumentOutOfRange_InvalidPushBackLength,
                                writeBufferLength));
                    }
                    // This drops the last length pending bytes: with 10 pending, a PushBack of 4
                    // keeps the first 6.
                    writeBufferLength -= length;
                    break;
            }
        }

        #endregion

        /// <inheritdoc/>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    readBuffer = null;
                    if (writeBuffer != null) {
                        // Pending bytes are written before the base stream is disposed. An
                        // IOException here is swallowed so disposal still goes on, and those bytes
                        // are then lost.
                        if (writeBufferLength != 0) {
                            try {
                                BaseStream.Write(writeBuffer, 0, writeBufferLength);
                            }
                            catch (IOException) {
                            }
                        }
                        writeBuffer = null;
                    }
                }
            }
            finally {
                // This runs even if flushing fails with another exception.
                base.Dispose(disposing);
            }
        }

        #endregion

        /// <summary>
        /// Re-marking keeps cached bytes that were not read yet, so a new mark does not lose data
        /// already taken from the base stream.
        /// </summary>
        private void MarkForRead(int limitLength) {
            int currentBufferLength = 0;
            if (readBuffer != null) {
                currentBufferLength = readBufferLength - readBufferPosition;
            }
            // The buffer is enlarged to hold those bytes: with 3 unread bytes, Mark(Read, 2) still
            // gets a buffer of 3.
            if (currentBufferLength > 0) {
                if (currentBufferLength > limitLength) {
                    limitLength = currentBufferLength;
                }
            }
            else {
                // With nothing unread and a limit of 0, the read mark is removed.
                if (limitLength == 0) {
                    readBuffer = null;
                    return;
                }
                currentBufferLength = 0;
                readBufferLength = 0;
                readBufferPosition = 0;
            }

            // A buffer of the right size is reused by moving the unread bytes to its front.
            if (readBuffer != null && readBuffer.Length == limitLength) {
                if (readBufferPosition > 0) {
                    Buffer.BlockCopy(readBuffer, readBufferPosition, readBuffer, 0, currentBufferLength);
                    readBufferLength = currentBufferLength;
                    readBufferPosition = 0;
                }
                return;
            }

            // Unread bytes go to the front of the new buffer, so the next read continues with
            // them.
            byte[] newBuffer = new byte[limitLength];
            if (currentBufferLength > 0) {
                Buffer.BlockCopy(readBuffer, readBufferPosition, newBuffer, 0, currentBufferLength);
                readBufferLength = currentBufferLength;
            }
            else {
                readBufferLength = 0;
            }
            readBufferPosition = 0;
            readBuffer = newBuffer;
        }

        private void MarkForWrite(int limitLength) {
            // A new write mark commits everything held since the old one. Pending bytes must reach
            // the base stream before any later write to keep the order.
            if (writeBuffer != null && writeBufferLength != 0) {
                BaseStream.Write(writeBuffer, 0, writeBufferLength);
                writeBufferLength = 0;
            }
            // A limit of 0 removes the write mark, so writes go straight through.
            if (limitLength == 0) {
                writeBuffer = null;
                return;
            }
            // A buffer of the same size is reused; it is already empty at this point.
            if (writeBuffer != null && writeBuffer.Length == limitLength) {
                return;
            }
            writeBufferLength = 0;
            writeBuffer = new byte[limitLength];
        }
    }
}
