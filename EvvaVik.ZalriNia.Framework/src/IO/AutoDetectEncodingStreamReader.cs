#region Using Directive

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using EvvaVik.ZalriNia.Framework.Properties;

#endregion

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 实现 <see cref="TextReader"/>，自动检测字节流中的编码。
    /// </summary>
    /// <remarks>
    /// <see cref="AutoDetectEncodingStreamReader"/> 将编码检测模式作为默认模式，它优先于用户指定的编码。只有检测到字节流文件没有 BOM 头（字节顺序标记）标志时，则使用指定的编码。
    /// 对以下编码类型的检测将被支持：
    /// <list type="number">
    ///     <item><see cref="UTF8Encoding"/></item>
    ///     <item><see cref="UnicodeEncoding"/></item>
    /// </list>
    /// </remarks>
    [Serializable]
    public class AutoDetectEncodingStreamReader : TextReader
    {
        /// <summary>
        /// The byte buffer is first sized for detection and then shrunk to the normal buffer size
        /// once the encoding is known.
        /// </summary>
        private const int DefaultBufferSize = 1024;
        private const int DefaultDetectSize = 1024;
        private const int DefaultFileStreamBufferSize = 4096;
        private const int MinBufferSize = 128;
        /// <summary>
        /// Null behaves as an empty stream: reads return nothing and dispose does nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes",
            Justification = "OK, ReadOnly.")]
        public static readonly AutoDetectEncodingStreamReader Null = new NullStreamReader();

        private readonly Encoding defaultEncoding;
        private readonly int bufferSize;
        private readonly bool leaveOpen;
        private Stream stream;
        /// <summary>
        /// Stays null until the first fill; a null value means encoding detection has not run yet.
        /// </summary>
        private Encoding encoding;
        private Decoder decoder;
        private byte[] byteBuffer;
        private char[] charBuffer;
        private int charBufferPosition;
        private int charBufferLength;
        private int maxCharsPerBuffer;
        /// <summary>
        /// Set when a read returned fewer bytes than requested; Read(char[],...) and Peek then stop
        /// instead of waiting for more data.
        /// </summary>
        private bool isBlocked;

        /// <summary>
        /// 初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="stream">在其上构造 <see cref="AutoDetectEncodingStreamReader"/> 报告器的流。</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentException"><paramref name="stream"/> 不支持读取。</exception>
        public AutoDetectEncodingStreamReader(Stream stream)
            : this(stream, Encoding.UTF8)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="stream">在其上构造 <see cref="AutoDetectEncodingStreamReader"/> 报告器的流。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要讲字节流视为文本的字符编码。</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentException"><paramref name="stream"/> 不支持读取。</exception>
        public AutoDetectEncodingStreamReader(Stream stream, Encoding defaultEncoding)
            : this(stream, defaultEncoding, DefaultBufferSize)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码和字节缓冲区大小初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="stream">在其上构造 <see cref="AutoDetectEncodingStreamReader"/> 报告器的流。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要讲字节流视为文本的字符编码。</param>
        /// <param name="bufferSize">最小缓冲区大小（以字节为单位）。缓冲区大小在构造过程中增加，以支持编码类型检测。</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentOutOfRangeException">提供给 <paramref name="bufferSize"/> 的参数为负数或为零。</exception>
        /// <exception cref="ArgumentException"><paramref name="stream"/> 不支持读取。</exception>
        public AutoDetectEncodingStreamReader(Stream stream, Encoding defaultEncoding, int bufferSize)
            : this(stream, defaultEncoding, bufferSize, DefaultDetectSize)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码，并通过指定的缓冲区大小、编码检测缓冲区大小和缓冲区策略初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="stream">在其上构造 <see cref="AutoDetectEncodingStreamReader"/> 报告器的流。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要将字节流视为文本的字符编码。</param>
        /// <param name="bufferSize">最小缓冲区大小（以字节为单位）。缓冲区大小在构造过程中增加，以支持编码类型检测。</param>
        /// <param name="detectSize">用于检测编码类型的最小缓冲区大小（如果检测可用的话），以字节为单位。</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentOutOfRangeException">提供给 <paramref name="bufferSize"/> 的参数为负数或为零。
        ///                 - 或 -
        /// 提供给 <paramref name="detectSize"/> 的参数为负数或为零。</exception>
        /// <exception cref="ArgumentException"><paramref name="stream"/> 不支持读取。</exception>
        public AutoDetectEncodingStreamReader(Stream stream, Encoding defaultEncoding, int bufferSize, int detectSize)
            : this(stream, defaultEncoding, bufferSize, detectSize, false)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码，并通过指定的缓冲区大小、编码检测缓冲区大小和缓冲区策略初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例，使之可指定编码检测并指示流是否应该保持开放。
        /// </summary>
        /// <param name="stream">在其上构造 <see cref="AutoDetectEncodingStreamReader"/> 报告器的流。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要将字节流视为文本的字符编码。</param>
        /// <param name="bufferSize">最小缓冲区大小（以字节为单位）。缓冲区大小在构造过程中增加，以支持编码类型检测。</param>
        /// <param name="detectSize">用于检测编码类型的最小缓冲区大小（如果检测可用的话），以字节为单位。</param>
        /// <param name="leaveOpen">若要在释放 <see cref="AutoDetectEncodingStreamReader"/> 对象后使 <see cref="Stream"/> 保持开放状态，则为 true；否则为 false。</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentOutOfRangeException">提供给 <paramref name="bufferSize"/> 的参数为负数或为零。
        ///                 - 或 -
        /// 提供给 <paramref name="detectSize"/> 的参数为负数或为零。</exception>
        /// <exception cref="ArgumentException"><paramref name="stream"/> 不支持读取。</exception>
        public AutoDetectEncodingStreamReader(Stream stream, Encoding defaultEncoding, int bufferSize, int detectSize,
                                              bool leaveOpen)
        {
            if (stream == null)
                throw new ArgumentNullException(@"stream");

            if (defaultEncoding == null)
                throw new ArgumentNullException(@"defaultEncoding");

            if (!stream.CanRead)
                throw new ArgumentException(Resources.Argument_StreamNotReadable);

            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException(@"bufferSize", Resources.ArgumentOutOfRange_NeedPosNum);

            if (detectSize <= 0)
                throw new ArgumentOutOfRangeException(@"detectSize", Resources.ArgumentOutOfRange_NeedPosNum);

            this.stream = stream;
            this.defaultEncoding = defaultEncoding;
            // Sizes below 128 are raised to 128, so a bufferSize of 16 gives a 128-byte buffer.
            this.bufferSize = Math.Max(bufferSize, MinBufferSize);
            this.leaveOpen = leaveOpen;
            // The first buffer holds at least detectSize bytes for detection; with the defaults it
            // holds max(1024, 1024) = 1024 bytes.
            byteBuffer = new byte[Math.Max(detectSize, this.bufferSize)];
        }

        /// <summary>
        /// 初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="path">要读取的文件路径。</param>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentException"><paramref name="path"/> 是空字符串 ("")，仅包含空格，或者包含一个或多个无效字符。</exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// 文件 <paramref name="path"/> 不存在。
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">
        /// 目录由 <paramref name="path"/> 指定，但不存在。
        /// </exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> 不代表有效的文件（例如，它是一个设备或管道）。</exception>
        public AutoDetectEncodingStreamReader(string path)
            : this(path, Encoding.UTF8)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="path">要读取的文件路径。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要将字节流视为文本的字符编码。</param> 
        /// <exception cref="ArgumentNullException"><paramref name="path"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentException"><paramref name="path"/> 是空字符串 ("")，仅包含空格，或者包含一个或多个无效字符。</exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// 文件 <paramref name="path"/> 不存在。
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">
        /// 目录由 <paramref name="path"/> 指定，但不存在。
        /// </exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> 不代表有效的文件（例如，它是一个设备或管道）。</exception>
        public AutoDetectEncodingStreamReader(string path, Encoding defaultEncoding)
            : this(path, defaultEncoding, DefaultBufferSize)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码和字节缓冲区大小初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="path">要读取的文件路径。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要将字节流视为文本的字符编码。</param>
        /// <param name="bufferSize">最小缓冲区大小（以字节为单位）。缓冲区大小在构造过程中增加，以支持编码类型检测。</param> 
        /// <exception cref="ArgumentNullException"><paramref name="path"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentException"><paramref name="path"/> 是空字符串 ("")，仅包含空格，或者包含一个或多个无效字符。</exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// 文件 <paramref name="path"/> 不存在。
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">
        /// 目录由 <paramref name="path"/> 指定，但不存在。
        /// </exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> 不代表有效的文件（例如，它是一个设备或管道）。</exception>
        /// <exception cref="ArgumentOutOfRangeException">提供给 <paramref name="bufferSize"/> 的参数为负数或为零。</exception>
        public AutoDetectEncodingStreamReader(string path, Encoding defaultEncoding, int bufferSize)
            : this(path, defaultEncoding, bufferSize, DefaultDetectSize)
        {
        }

        /// <summary>
        /// 通过使用指定的默认编码，以及通过指定的缓冲区大小和编码检测缓冲区大小初始化 <see cref="AutoDetectEncodingStreamReader"/> 类的新实例。
        /// </summary>
        /// <param name="path">要读取的文件路径。</param>
        /// <param name="defaultEncoding">如果字节流中没有任何信息可供检测，则想要将字节流视为文本的字符编码。</param>
        /// <param name="bufferSize">最小缓冲区大小（以字节为单位）。缓冲区大小在构造过程中增加，以支持编码类型检测。</param> 
        /// <param name="detectSize">用于检测编码类型的最小缓冲区大小（如果检测可用的话），以字节为单位。</param>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> 为空引用（在 Visual Basic 中为 Nothing）。
        ///                 - 或 -
        /// <paramref name="defaultEncoding"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentException"><paramref name="path"/> 是空字符串 ("")，仅包含空格，或者包含一个或多个无效字符。</exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// 文件 <paramref name="path"/> 不存在。
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">
        /// 目录由 <paramref name="path"/> 指定，但不存在。
        /// </exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> 不代表有效的文件（例如，它是一个设备或管道）。</exception>
        /// <exception cref="ArgumentOutOfRangeException">提供给 <paramref name="bufferSize"/> 的参数为负数或为零。
        ///                 - 或 -
        /// 提供给 <paramref name="detectSize"/> 的参数为负数或为零。</exception>
        public AutoDetectEncodingStreamReader(string path, Encoding defaultEncoding, int bufferSize, int detectSize)
        {
            if (path == null)
                throw new ArgumentNullException(@"path");

            if (defaultEncoding == null)
                throw new ArgumentNullException(@"defaultEncoding");

            if (path.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyPath);

            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException(@"bufferSize", Resources.ArgumentOutOfRange_NeedPosNum);

            if (detectSize <= 0)
                throw new ArgumentOutOfRangeException(@"detectSize", Resources.ArgumentOutOfRange_NeedPosNum);

            // The stream is owned here and always closed on dispose; FileShare.Read lets other
            // readers open the file as well.
            this.stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 
                DefaultFileStreamBufferSize, FileOptions.SequentialScan);
            this.defaultEncoding = defaultEncoding;
            this.bufferSize = Math.Max(bufferSize, MinBufferSize);
            this.leaveOpen = false;
            // Unlike the stream constructor, this size ignores bufferSize: detectSize 64 with
            // bufferSize 4096 gives a 128-byte detection buffer.
            byteBuffer = new byte[Math.Max(detectSize, MinBufferSize)];
        }

        /// <summary>
        /// Leaves every field unset; only derived types that override all reading members use it.
        /// </summary>
        internal AutoDetectEncodingStreamReader()
        {
        }

        /// <summary>
        /// 获取当前文本阅读器正在使用的当前字符编码。
        /// </summary>
        /// <value>当前文本阅读器正在使用的当前字符编码；但是，在读取一些字符之前，该属性为初始编码。</value>
        public virtual Encoding CurrentEncoding
        {
            // Until the first read the configured default is reported, even if the BOM will later
            // select another encoding.
            get { return (encoding ?? defaultEncoding); }
        }

        /// <summary>
        /// 获取与当前 <see cref="AutoDetectEncodingStreamReader"/> 关联的基础流。
        /// </summary>
        /// <value>与当前 <see cref="AutoDetectEncodingStreamReader"/> 关联的基础流。</value>
        public virtual Stream BaseStream
        {
            get { return stream; }
        }

        /// <summary>
        /// 获取一个值，用于指示当前的流位置是否在流的结尾。
        /// </summary>
        /// <value>如果当前的流位置在流的结尾，则为 true；否则为 false。</value>
        /// <exception cref="ObjectDisposedException">流已关闭。</exception>
        public bool EndOfStream
        {
            get
            {
                if (stream == null)
                    throw new ObjectDisposedException(null);

                try
                {
                    // A read error is reported as end of stream instead of being thrown.
                    return charBufferPosition == charBufferLength && (ReadBuffer() == 0);
                }
                catch (IOException)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// 获取一个值，在释放 <see cref="AutoDetectEncodingStreamReader"/> 对象后，该值指示 <see cref="Stream"/> 是否保持打开状态。
        /// </summary>
        /// <value>若要在释放对象后使 <see cref="Stream"/> 保持打开状态，则为 true；否则为 false。</value>
        protected bool LeaveOpen
        {
            get { return leaveOpen; }
        }

        /// <summary>
        /// 关闭 <see cref="AutoDetectEncodingStreamReader"/> 对象和基础流，并释放与读取器关联的任何系统资源。
        /// </summary>
        public override void Close()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// 清除报告器中的内部缓冲区。
        /// </summary>
        public void DiscardBufferedData()
        {
            charBufferLength = 0;
            charBufferPosition = 0;
            // The decoder starts again in the detected encoding, or the default one before any
            // detection.
            decoder = (encoding ?? defaultEncoding).GetDecoder();
            isBlocked = false;
        }

        /// <summary>
        /// 读取输入流中的下一个字符并使字符位置前进一个字符。
        /// </summary>
        /// <returns>输入流的下一个字符，或者如果没有更多的可用字符，则为 -1。 </returns>
        public override int Read()
        {
            if (stream == null)
                throw new ObjectDisposedException(null);

            if (charBufferPosition == charBufferLength && ReadBuffer() == 0)
            {
                return -1;
            }

            int result = charBuffer[charBufferPosition];
            charBufferPosition++;

            return result;
        }

        /// <summary>
        /// 从当前阅读器读取指定的最大字符数，将该数据写入缓冲区，从 <c>index</c> 开始。
        /// </summary>
        /// <param name="buffer">当此方法返回时，包含 <c>index-1</c> 和 <c>index + count - 1</c> 之间的指定的字符数值的数组，这些字符由从源中读取的字符替换。</param>
        /// <param name="index"><c>buffer</c> 中的索引，从该索引处开始写入。</param>
        /// <param name="count">要读取的最大字符数。如果可用数目较少，则可能返回较小的数目。</param>
        /// <returns>已读取的字符数。该数目将一直小于等于 <c>count</c>，这取决于流中的数据是否大于 <c>count</c>。当在文件或流的结尾处没有数据时，此方法将返回 0。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> 为空引用（在 Visual Basic 中为 Nothing）。</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> 或 <paramref name="count"/> 为负数。</exception>
        public override int Read(char[] buffer, int index, int count)
        {
            if (stream == null)
                throw new ObjectDisposedException(null);

            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index, Resources.ArgumentOutOfRange_NeedNonNegNum);

            if (count < 0)
                throw new ArgumentOutOfRangeException("count", count, Resources.ArgumentOutOfRange_NeedNonNegNum);

            // Checked by subtraction so that index + count cannot overflow.
            if (buffer.Length - index < count)
                throw new ArgumentException(Resources.Argument_InvalidOffLen);

            int charsRead = 0;
            while (count > 0)
            {
                int charsBufferRemaining = charBufferLength - charBufferPosition;
                if (charsBufferRemaining > 0)
                {
                    if (charsBufferRemaining > count)
                        charsBufferRemaining = count;

                    Buffer.BlockCopy(charBuffer, charBufferPosition*sizeof(char),
                                     buffer, (index + charsRead)*sizeof(char),
                                     charsBufferRemaining*sizeof(char));
                    charBufferPosition += charsBufferRemaining;
                }
                else if ((charsBufferRemaining = ReadBuffer(buffer, index + charsRead, count)) == 0)
                {
                    break;
                }

                charsRead += charsBufferRemaining;
                count -= charsBufferRemaining;
                // A short read ends the loop early, so fewer than count characters can be returned
                // before end of stream.
                if (isBlocked)
                    break;
            }

            return charsRead;
        }

        /// <summary>
        /// 从当前流中读取一行字符并将数据作为字符串返回。
        /// </summary>
        /// <returns>输入流中的下一行，如果已到达输入流的结尾，则返回 <c>null</c>。 </returns>
        /// <exception cref="ObjectDisposedException"><see cref="AutoDetectEncodingStreamReader"/> 已关闭。</exception>
        /// <remarks>
        /// 一行可以解释为：
        /// <list type="bullet">
        /// <item>附带回车符（U+000D）的字符串，不是行分隔符，</item>
        /// <item>不附带换行符（U+000A）的字符串，不是行分隔符，</item>
        /// <item>或者附带回车符和换行符（U+000D 后紧跟着 U+000A）的字符串，是行分隔符。</item>
        /// </list>
        /// </remarks>
        public override string ReadLine()
        {
            if (stream == null)
                throw new ObjectDisposedException(null);

            // A null return means end of stream; an empty line returns an empty string instead.
            if (charBufferPosition == charBufferLength && ReadBuffer() == 0)
                return null;

            StringBuilder valueBuilder = null;
            do
            {
                int lineBufferPosition = charBufferPosition;
                do
                {
                    char c = charBuffer[lineBufferPosition];
                    if (c == '\r' || c == '\n')
                    {
                        string result = valueBuilder != null
                            ? valueBuilder.Append(charBuffer, charBufferPosition, lineBufferPosition - charBufferPosition).ToString()
                            : new string(charBuffer, charBufferPosition, lineBufferPosition - charBufferPosition);

                        charBufferPosition = lineBufferPosition + 1;
                        // A '\r' at the end of the buffer forces a refill so that a '\n' beginning
                        // the next block still joins it as one "\r\n" break.
                        if (c == '\r' && (charBufferPosition < charBufferLength || ReadBuffer() > 0) &&
                                charBuffer[charBufferPosition] == '\n')
                        {
                            charBufferPosition++;
                        }

                        return result;
                    }

                    lineBufferPosition++;
                } while (lineBufferPosition < charBufferLength);

                // The variable is reused here to hold the number of characters still left in the
                // buffer.
                lineBufferPosition = charBufferLength - charBufferPosition;
                if (valueBuilder == null)
                    valueBuilder = new StringBuilder(lineBufferPosition + 80);

                valueBuilder.Append(charBuffer, charBufferPosition, lineBufferPosition);
            } while (ReadBuffer() > 0);

            return valueBuilder.ToString();
        }

        /// <summary>
        /// 从当前流的当前位置到流的结尾读取流。
        /// </summary>
        /// <returns>从流的当前位置到结尾的一个字符串。</returns>
        /// <exception cref="ObjectDisposedException"><see cref="AutoDetectEncodingStreamReader"/> 已关闭。</exception>
        public override string ReadToEnd()
        {
            if (stream == null)
                throw new ObjectDisposedException(null);

            // On the first call charBuffer is still null, and appending zero characters from it
            // does not throw.
            StringBuilder builder = new StringBuilder(charBufferLength - charBufferPosition);
            do
            {
                builder.Append(charBuffer, charBufferPosition, charBufferLength - charBufferPosition);
            } while (ReadBuffer() > 0);

            return builder.ToString();
        }

        /// <summary>
        /// 从输入流中读取下一个字符，而不改变阅读器或流的当前位置。 
        /// </summary>
        /// <returns>输入流中的下一个字符，或者，如果没有更多的字符可用或流不支持查找，则为 -1。</returns>
        public override int Peek()
        {
            if (stream == null)
                throw new ObjectDisposedException(null);

            if (charBufferPosition >= charBufferLength)
            {
                // A short earlier read makes Peek report -1 without reading, even when more data
                // may still arrive.
                if (isBlocked || ReadBuffer() <= 0)
                    return -1;
            }

            return charBuffer[charBufferPosition];
        }

        /// <summary>
        /// 对由 <see cref="TextReader"/> 占用的非托管资源执行应用程序定义的任务，并可以选择释放托管资源。
        /// </summary>
        /// <param name="disposing">若要释放托管资源和非托管资源，则为 true；若只释放非托管资源，则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && stream != null)
                {
                    try
                    {
                        // State is cleared in finally, so even when Close throws the reader is
                        // marked closed and further calls throw ObjectDisposedException.
                        if (!leaveOpen)
                            stream.Close();
                    }
                    finally
                    {
                        stream = null;
                        decoder = null;
                        byteBuffer = null;
                        charBuffer = null;
                        charBufferPosition = 0;
                        charBufferLength = 0;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private int ReadBuffer()
        {
            return ReadBuffer(null, 0, 0);
        }

        private int ReadBuffer(char[] userBuffer, int userBufferPosition, int userBufferLength)
        {
            // Any characters still buffered are discarded, so callers only refill after the buffer
            // is used up.
            charBufferLength = 0;
            charBufferPosition = 0;
            // The first fill goes through detection, which reads as many bytes as the larger first
            // buffer allows.
            if (encoding == null)
                return DetectEncodingAndDecode(userBuffer, userBufferPosition, userBufferLength);

            int charactersDecoded;
            int length;
            do
            {
                length = stream.Read(byteBuffer, 0, byteBuffer.Length);
                if (length == 0)
                    return 0;

                // A short read marks the source as not delivering a full buffer at once.
                isBlocked = (length < byteBuffer.Length);
                charactersDecoded = Decode(0, length, userBuffer, userBufferPosition, userBufferLength);
            } while (charactersDecoded == 0);

            if (userBufferLength > 0)
                isBlocked &= charactersDecoded < userBufferLength;

            return charactersDecoded;
        }

        private int DetectEncodingAndDecode(char[] userBuffer, int userBufferOffset, int userBufferLength)
        {
            int length = 0;
            int preambleLength;
            int bytesRead;
            // Reads until the detection buffer is full or the stream ends, so a slow source delays
            // the first character until then.
            while ((bytesRead = stream.Read(byteBuffer, length, byteBuffer.Length - length)) > 0)
                length += bytesRead;

            if (length == 0)
            {
                encoding = defaultEncoding;
                return 0;
            }

            // Detects the encoding.
            encoding = IOUtility.DetectEncoding(byteBuffer, 0, length);
            if (encoding != null)
            {
                preambleLength = encoding.GetPreamble().Length;
                // Left as the number of bytes after the BOM; a stream holding only a BOM gives 0
                // and no characters are decoded.
                length -= preambleLength;
            }
            else
            {
                preambleLength = 0;
                encoding = defaultEncoding;
            }

            decoder = encoding.GetDecoder();
            maxCharsPerBuffer = encoding.GetMaxCharCount(byteBuffer.Length);

            int charactersDecoded = length <= 0
                ? 0
                : Decode(preambleLength, length, userBuffer, userBufferOffset, userBufferLength);

            // After detection the buffer shrinks or grows to bufferSize, and the maximum character
            // count is recomputed to match.
            if (byteBuffer.Length != bufferSize)
            {
                byteBuffer = new byte[bufferSize];
                maxCharsPerBuffer = encoding.GetMaxCharCount(bufferSize);
            }

            return charactersDecoded;
        }

        private int Decode(int byteBufferPosition, int byteBufferLength, char[] userBuffer, int userBufferPosition, int userBufferLength)
        {
            // When the caller's space can hold any result of a full buffer, decoding goes straight
            // into it and skips the internal copy.
            if (userBufferLength >= maxCharsPerBuffer)
            {
                return decoder.GetChars(byteBuffer, byteBufferPosition, byteBufferLength, userBuffer, userBufferPosition);
            }

            if (charBuffer == null || charBuffer.Length != maxCharsPerBuffer)
            {
                charBuffer = new char[maxCharsPerBuffer];
            }

            charBufferLength = decoder.GetChars(byteBuffer, byteBufferPosition, byteBufferLength, charBuffer, 0);
            if (userBufferLength > 0)
            {
                // Only as many characters as the caller asked for are copied out; the rest stay
                // buffered for the next read.
                charBufferPosition = Math.Min(charBufferLength, userBufferLength);
                Buffer.BlockCopy(charBuffer, 0, userBuffer, userBufferPosition * sizeof(char),
                    charBufferPosition * sizeof(char));
                return charBufferPosition;
            }

            // With no caller buffer all decoded characters stay buffered.
            return charBufferLength;
        }

        private sealed class NullStreamReader : AutoDetectEncodingStreamReader
        {
            internal NullStreamReader()
                : base(Stream.Null, Encoding.Unicode)
            {
            }

            public override Stream BaseStream { get { return Stream.Null; } }

            public override Encoding CurrentEncoding { get { return Encoding.Unicode; } }

            public override int Read()
            {
                return -1;
            }

            public override int Read(char[] buffer, int index, int count)
            {
                return 0;
            }

            public override string ReadLine()
            {
                return null;
            }

            public override string ReadToEnd()
            {
                return string.Empty;
            }

            public override int Peek()
            {
                return -1;
            }

            /// <summary>
            /// Does nothing, so the shared Null instance stays usable after being disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
