/*
 * Base type for one form part. It holds the control name, which must be non-empty, and an optional
 * set of extra headers. Length calculation and writing are left to the subclasses. The shared
 * escaping and header helpers let each subclass's CalculateLength and WriteTo count and emit
 * exactly the same text, which keeps the collection's Length equal to the bytes written.
 */
namespace EvvaVik.ZalriNia.Framework.Net {
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Properties;

    [DebuggerDisplay(@"\{Name = {Name}\}")]
    public abstract class MultiPartFormDataField {
        /// <summary>
        /// Characters that EscapeString looks for. A string without either one is returned
        /// unchanged and no new string is allocated.
        /// </summary>
        private static readonly char[] EscapeChars = new char[] { '"', '\\' };
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;
        /// <summary>
        /// Created lazily by Headers. While it stays null, GetHeaderLength returns 0 and
        /// AppendHeaderTo appends nothing.
        /// </summary>
        private NameValueCollection headers;

        /// <summary>
        /// Must return exactly the number of bytes that WriteTo writes with the same encoding,
        /// because the collection sums these values to predict its total length.
        /// </summary>
        protected internal abstract long CalculateLength(Encoding encoding);

        /// <summary>
        ///   指定された <see cref='System.IO.Stream'/> に <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataField'/> の内容を書き込みます。
        /// </summary>
        /// <param name="stream">書き込み先 Stream。</param>
        /// <param name="encoding">文字列の変換時に使用するエンコーディング。</param>
        protected internal abstract void WriteTo(Stream stream, Encoding encoding);

        /// <summary>
        ///   指定された名前で、<see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataField'/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="name">
        ///   HTML フォームコントロールの名前。
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="name"/> が、<strong>null</strong>参照です。
        /// </exception>
        /// <exception cref="ArgumentException">
        ///   <paramref name="name"/> が、<strong>Empty</strong>です。
        /// </exception>
        protected MultiPartFormDataField(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyName, "name");
            }

            this.name = name;
        }

        /// <summary>
        ///   HTML フォームコントロールの名前を取得します。
        /// </summary>
        /// <value>
        ///   HTML フォームコントロールの名前。
        /// </value>
        public string Name {
            get { return this.name; }
        }

        /// <summary>
        ///   追加 HTTP 表題のコレクションを取得します。
        /// </summary>
        /// <value>
        ///   追加 HTTP 表題のコレクション。
        /// </value>
        public NameValueCollection Headers {
            get { return this.headers ?? (this.headers = new NameValueCollection()); }
        }

        /// <summary>
        ///   Double-Qoute と Backslash をエスケープします。
        /// </summary>
        /// <param name="value">
        ///   エスケープする文字列。
        /// </param>
        /// <returns>
        ///   エスケープされた文字列。
        /// </returns>
        internal static string EscapeString(string value) {
            // Backslashes are doubled first and quotes escaped second, so the backslashes added
            // for quotes are not doubled again. For example, a"b\ becomes a\"b\\.
            if (value.IndexOfAny(EscapeChars) != -1) {
                return value.Replace(@"\", @"\\").Replace(@"""", @"\""");
            }

            return value;
        }

        /// <summary>
        /// For each header this counts the name bytes, 4 bytes for ": " and CR LF, and the value
        /// bytes. This mirrors AppendHeaderTo line for line.
        /// </summary>
        internal long GetHeaderLength(Encoding encoding) {
            if (this.headers == null) {
                return 0;
            }

            long total = 0;
            // Both loops read values through the same index, so a key with several values is
            // counted and written as the same joined string.
            for (int i = 0; i < this.headers.Count; i++) {
                total += encoding.GetByteCount(this.headers.GetKey(i));
                total += 4;
                total += encoding.GetByteCount(this.headers[i]);
            }
            return total;
        }

        internal void AppendHeaderTo(StringBuilder builder) {
            if (this.headers == null) {
                return;
            }

            for (int i = 0; i < this.headers.Count; i++) {
                builder.Append(this.headers.GetKey(i));
                builder.Append(": ");
                builder.Append(this.headers[i]);
                builder.Append("\r\n");
            }
        }
    }
}
