/*
 * A form part that carries a text value. It declares a text/plain type whose charset is the
 * encoding's WebName, followed by the field name, any extra headers and a blank line, then the
 * value and a CR LF, all encoded with the collection's encoding. CalculateLength counts the same
 * pieces so that the collection's Length matches the bytes written.
 */
namespace EvvaVik.ZalriNia.Framework.Net {
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    [DebuggerDisplay(@"\{Name = {Name} Value = {value}\}")]
    public class MultiPartFormDataStringField : MultiPartFormDataField {
        /// <summary>
        /// The charset value is appended between these two parts at write time, so its byte count
        /// is added separately in CalculateLength.
        /// </summary>
        private static readonly string[] ContentTypeHeaderParts = new string[] { "Content-Type: text/plain; charset=", "\r\n" };
        private static readonly long ContentTypeHeaderLength = ContentTypeHeaderParts[0].Length + ContentTypeHeaderParts[1].Length;
        private static readonly string[] ContentDispositionHeaderParts = new string[] { "Content-Disposition: form-data; name=\"", "\"\r\n" };
        private static readonly long ContentDispositionHeaderLength = ContentDispositionHeaderParts[0].Length + ContentDispositionHeaderParts[1].Length;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string value;

        public MultiPartFormDataStringField(string name, string value)
            : base(name) {
            // The value is stored as given. Unlike the name, it is never escaped when written.
            this.value = value;
        }

        public string Value {
            get { return this.value; }
        }

        /// <summary>
        /// Example: name "q", value "hi", UTF-8 (WebName "utf-8") and no headers. This gives 36 + 5
        /// + 1 + 41 + 2 + 4 = 89 bytes.
        /// </summary>
        protected internal override long CalculateLength(Encoding encoding) {
            long bodyLength = this.GetHeaderLength(encoding);
            bodyLength += encoding.GetByteCount(encoding.WebName);
            bodyLength += MultiPartFormDataStringField.ContentTypeHeaderLength;
            bodyLength += encoding.GetByteCount(MultiPartFormDataField.EscapeString(this.Name));
            bodyLength += MultiPartFormDataStringField.ContentDispositionHeaderLength;
            bodyLength += encoding.GetByteCount(this.value);
            // The blank line after the headers plus the CR LF that follows the value.
            bodyLength += 4; // {CR}{LF}{CR}{LF}
            return bodyLength;
        }

        /// <summary>
        /// 指定された <see cref='System.IO.Stream'/> に <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataStringField'/> の内容を書き込みます。
        /// </summary>
        /// <param name="stream">書き込み先 Stream。</param>
        /// <param name="encoding">文字列の変換時に使用するエンコーディング。</param>
        /// <exception cref="System.ArgumentNullException">
        ///   <paramref name="stream"/> が、<strong>null</strong>参照です。
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        ///   <paramref name="encoding"/> が、<strong>null</strong>参照です。
        /// </exception>
        protected internal override void WriteTo(Stream stream, Encoding encoding) {
            if (stream == null) {
                throw new System.ArgumentNullException("stream");
            }
            if (encoding == null) {
                throw new System.ArgumentNullException("encoding");
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(MultiPartFormDataStringField.ContentTypeHeaderParts[0]);
            builder.Append(encoding.WebName);
            builder.Append(MultiPartFormDataStringField.ContentTypeHeaderParts[1]);
            builder.Append(MultiPartFormDataStringField.ContentDispositionHeaderParts[0]);
            builder.Append(MultiPartFormDataField.EscapeString(this.Name));
            builder.Append(MultiPartFormDataStringField.ContentDispositionHeaderParts[1]);
            this.AppendHeaderTo(builder);
            builder.Append("\r\n");
            // The value goes directly after the blank line and is encoded together with the
            // headers in one GetBytes call.
            builder.Append(this.value);
            builder.Append("\r\n");

            byte[] bytes = encoding.GetBytes(builder.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
