/*
 * A form part whose content is copied from a caller's stream and limited to a fixed byte count.
 * That count is either the stream's remaining length or a length given explicitly. WriteTo emits
 * an optional Content-Type line, then a Content-Disposition line with an optional filename, any
 * extra headers, a blank line, the copied bytes and a closing CR LF. CalculateLength adds up those
 * same pieces so the collection can predict the size before anything is read.
 */
namespace EvvaVik.ZalriNia.Framework.Net {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.IO;
    using EvvaVik.ZalriNia.Framework.Properties;

    [DebuggerDisplay(@"\{Name = {Name} FileName = {fileName} Length = {streamLength}\}")]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "OK, Dose not need dispose a `valueStream'.")]
    public class MultiPartFormDataStreamField : MultiPartFormDataField {
        /// <summary>
        /// Header text is kept as fixed parts. This lets CalculateLength add their character counts
        /// while WriteTo appends them around the variable values.
        /// </summary>
        private static readonly string[] ContentTypeHeaderParts = new string[] { "Content-Type: ", "\r\n" };
        private static readonly long ContentTypeHeaderLength = ContentTypeHeaderParts[0].Length + ContentTypeHeaderParts[1].Length;
        private static readonly string[] ContentDispositionWithFileNameHeaderParts = new string[] { "Content-Disposition: form-data; name=\"", "\"; filename=\"", "\"\r\n" };
        private static readonly long ContentDispositionWithFileNameHeaderLength = ContentDispositionWithFileNameHeaderParts[0].Length + ContentDispositionWithFileNameHeaderParts[1].Length + ContentDispositionWithFileNameHeaderParts[2].Length;
        private static readonly string[] ContentDispositionWithoutFileNameHeaderParts = new string[] { "Content-Disposition: form-data; name=\"", "\"\r\n" };
        private static readonly long ContentDispositionWithoutFileNameHeaderLength = ContentDispositionWithoutFileNameHeaderParts[0].Length + ContentDispositionWithoutFileNameHeaderParts[1].Length;
        /// <summary>
        /// Ends the content; this is part of the 4 bytes that CalculateLength adds.
        /// </summary>
        private static readonly byte[] CrLfBytes = new byte[] { 13, 10 };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string fileName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LimitedLengthStream valueStream;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long streamLength;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string contentType = "application/octet-stream";

        public MultiPartFormDataStreamField(string name, Stream stream)
            : this(name, null, stream) {
        }

        public MultiPartFormDataStreamField(string name, string fileName, Stream stream)
            : base(name) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }

            this.fileName = fileName;
            // The length is whatever remains from the current position, so the stream must support
            // Length and Position. For example, 100 bytes with Position 40 gives 60.
            this.streamLength = stream.Length - stream.Position;
            this.valueStream = new LimitedLengthStream(stream, this.streamLength, 0, true);
        }

        public MultiPartFormDataStreamField(string name, Stream stream, long length)
            : this(name, null, stream, length) {
        }

        public MultiPartFormDataStreamField(string name, string fileName, Stream stream, long streamLength)
            : base(name) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            // A negative length is rejected. Zero is allowed and writes an empty part body.
            if (streamLength < 0) {
                throw new ArgumentOutOfRangeException("streamLength", streamLength, Resources.ArgumentOutOfRange_NeedNonNegNum);
            }

            // A null fileName omits the filename parameter. An empty string still writes
            // filename="".
            this.fileName = fileName;
            this.streamLength = streamLength;
            this.valueStream = new LimitedLengthStream(stream, streamLength, 0, true);
        }

        public string FileName {
            get { return this.fileName; }
        }

        public long StreamLength {
            get { return this.streamLength; }
        }

        public string ContentType {
            get { return this.contentType; }
            set { this.contentType = value; }
        }

        protected internal Stream Stream {
            get { return this.valueStream; }
        }

        /// <summary>
        /// Example: name "f", no fileName, the default content type, 10 stream bytes, UTF-8 and no
        /// headers. This gives 16 + 24 (content type) + 1 (name) + 41 (disposition) + 10 + 4 = 96.
        /// </summary>
        protected internal override long CalculateLength(Encoding encoding) {
            long bodyLength = this.GetHeaderLength(encoding);
            if (!String.IsNullOrEmpty(this.contentType)) {
                bodyLength += encoding.GetByteCount(this.contentType);
                bodyLength += MultiPartFormDataStreamField.ContentTypeHeaderLength;
            }
            bodyLength += encoding.GetByteCount(MultiPartFormDataField.EscapeString(this.Name));
            if (this.fileName != null) {
                bodyLength += encoding.GetByteCount(MultiPartFormDataField.EscapeString(this.fileName));
                bodyLength += MultiPartFormDataStreamField.ContentDispositionWithFileNameHeaderLength;
            } else {
                bodyLength += MultiPartFormDataStreamField.ContentDispositionWithoutFileNameHeaderLength;
            }
            bodyLength += this.streamLength;
            // The blank line after the headers plus the CR LF written after the content.
            bodyLength += 4; // {CR}{LF}{CR}{LF}
            return bodyLength;
        }

        /// <summary>
        /// 指定された <see cref='System.IO.Stream'/> に <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataStreamField'/> の内容を書き込みます。
        /// </summary>
        /// <param name="stream">書き込み先 Stream。</param>
        /// <param name="encoding">文字列の変換時に使用するエンコーディング。</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="stream"/> が、<strong>null</strong>参照です。
        /// </exception>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="encoding"/> が、<strong>null</strong>参照です。
        /// </exception>
        protected internal override void WriteTo(Stream stream, Encoding encoding) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (encoding == null) {
                throw new ArgumentNullException("encoding");
            }

            // All header text is built as one string and encoded once with the collection's
            // encoding, in the same order that CalculateLength counts it.
            StringBuilder builder = new StringBuilder();
            if (!String.IsNullOrEmpty(this.contentType)) {
                builder.Append(MultiPartFormDataStreamField.ContentTypeHeaderParts[0]);
                builder.Append(this.contentType);
                builder.Append(MultiPartFormDataStreamField.ContentTypeHeaderParts[1]);
            }
            if (this.fileName != null) {
                builder.Append(MultiPartFormDataStreamField.ContentDispositionWithFileNameHeaderParts[0]);
                builder.Append(MultiPartFormDataField.EscapeString(this.Name));
                builder.Append(MultiPartFormDataStreamField.ContentDispositionWithFileNameHeaderParts[1]);
                builder.Append(MultiPartFormDataField.EscapeString(this.fileName));
                builder.Append(MultiPartFormDataStreamField.ContentDispositionWithFileNameHeaderParts[2]);
            } else {
                builder.Append(MultiPartFormDataStreamField.ContentDispositionWithoutFileNameHeaderParts[0]);
                builder.Append(MultiPartFormDataField.EscapeString(this.Name));
                builder.Append(MultiPartFormDataStreamField.ContentDispositionWithoutFileNameHeaderParts[1]);
            }
            this.AppendHeaderTo(builder);
            // This empty line separates the headers from the raw content.
            builder.Append("\r\n");

            byte[] headerBytes = encoding.GetBytes(builder.ToString());
            stream.Write(headerBytes, 0, headerBytes.Length);

            byte[] buff = new byte[4096];
            int n;
            // Copies in 4096-byte chunks until the limited stream returns 0. The content bytes are
            // written as they are, without any encoding.
            while ((n = this.valueStream.Read(buff, 0, 4096)) != 0) {
                stream.Write(buff, 0, n);
            }
            // A positive ReadLimitLength after the copy loop raises an IOException. The length
            // already predicted for this part counts exactly streamLength content bytes.
            if (this.valueStream.ReadLimitLength > 0) {
                throw new IOException(Resources.IO_MultiPartFormDataStreamField_InvalidReadLength);
            }
            stream.Write(MultiPartFormDataStreamField.CrLfBytes, 0, MultiPartFormDataStreamField.CrLfBytes.Length);
        }
    }
}
