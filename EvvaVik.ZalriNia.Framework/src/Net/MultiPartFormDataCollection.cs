/*
 * Builds a multipart/form-data body from an ordered list of fields and writes it to a stream in
 * one pass. Each field is preceded by a delimiter line made from the boundary bytes, and a closing
 * delimiter ends the body. Each field writes its own headers and content, using the collection's
 * Encoding. Length predicts the exact byte count WriteTo produces by adding up the same pieces. It
 * caches that total until the items or the encoding change. WriteTo may succeed only once per
 * instance.
 */
namespace EvvaVik.ZalriNia.Framework.Net {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary><strong>http://www.w3.org/TR/html401/interact/forms.html#h-17.13.4.2</strong> に従って、
    /// <c>multipart/form-data</c> 形式の HTML フォームの内容を構築するためのコレクションを表します。</summary>
    [DebuggerDisplay(@"\{Count = {Count} Boundary = {BoundaryString} Encoding = {encoding}\}")]
    public class MultiPartFormDataCollection : Collection<MultiPartFormDataField> {
        /// <summary>
        /// Byte table placed in front of the GUID text in generated boundaries. WriteTo also takes
        /// its first two bytes as the extra marker in the closing delimiter.
        /// </summary>
        private static readonly byte[] BoundaryPrefixBytes = new byte[] { 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45 };
        /// <summary>
        /// Boundary as raw bytes, never null or empty after construction. A string boundary is
        /// stored as its UTF-8 bytes; a byte array is kept as the very array passed in.
        /// </summary>
        private readonly byte[] boundary;
        private Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Cached result of CalculateLength. It is set to null whenever the items or the encoding
        /// change, so that Length recomputes.
        /// </summary>
        private long? length;
        /// <summary>
        /// Set by the first WriteTo call so that any later call throws.
        /// </summary>
        private bool alreadyWrote;

        /// <summary>
        ///   <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection'/> クラスの新しいインスタンスを引数なしで初期化します。
        /// </summary>
        public MultiPartFormDataCollection()
            : this((byte[])null) {
        }

        /// <summary>
        ///   指定された boundary を使用するように <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection'/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="boundary">境界栩として使う文字列。</param>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="boundary"/> が、空の文字列です。</para>
        /// </exception>
        public MultiPartFormDataCollection(string boundary) {
            // A null boundary means "generate one"; only an empty string is rejected.
            if (boundary == null) {
                this.boundary = GenerateBoundary();
            } else if (boundary.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyBoundary, "boundary");
            } else {
                this.boundary = Encoding.UTF8.GetBytes(boundary);
            }
        }

        /// <summary>
        /// Same rules as the string overload, except that the array is used directly and is not
        /// re-encoded.
        /// </summary>
        public MultiPartFormDataCollection(byte[] boundary) {
            if (boundary == null) {
                this.boundary = GenerateBoundary();
            } else if (boundary.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyArray, "boundary");
            } else {
                this.boundary = boundary;
            }
        }

        /// <summary>
        ///   指定されたコレクションから、<see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection'/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="collection">
        ///   新しいコレクションの <see cref="EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection"/> にコピーされる
        ///   要素を含む <see cref="EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataField"/>。
        /// </param>
        public MultiPartFormDataCollection(IEnumerable<MultiPartFormDataField> collection)
            : this((byte[])null, new List<MultiPartFormDataField>(collection)) {
        }

        /// <summary>
        ///   <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection'/> を使用して
        ///   格納されているコレクションから、<see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection'/> クラスの新しいインスタンスを初期化します。
        ///   そして、クラスの新しいインスタンスは、指定された boundary を使用するように初期化されます。
        /// </summary>
        /// <param name="boundary">境界栩として使う文字列。</param>
        /// <param name="collection">
        ///   新しいコレクションの <see cref="EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection"/> にコピーされる
        ///   要素を含む <see cref="EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataField"/>。
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="collection"/> が、<strong>null</strong>参照です。
        /// </exception>
        /// <exception cref="ArgumentException">
        ///   <paramref name="boundary"/> が、空の文字列です。
        /// </exception>
        public MultiPartFormDataCollection(string boundary, IEnumerable<MultiPartFormDataField> collection)
            : base(new List<MultiPartFormDataField>(collection)) {
            // Base first copies the fields into a new List; that copy throws ArgumentNullException
            // for a null collection before the boundary is checked.
            if (boundary == null) {
                this.boundary = GenerateBoundary();
            } else if (boundary.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyBoundary, "boundary");
            } else {
                this.boundary = Encoding.UTF8.GetBytes(boundary);
            }
        }

        /// <summary>
        /// Like the string overload, this copies the items first and then keeps the given array
        /// unchanged as the boundary.
        /// </summary>
        public MultiPartFormDataCollection(byte[] boundary, IEnumerable<MultiPartFormDataField> collection)
            : base(new List<MultiPartFormDataField>(collection)) {
            if (boundary == null) {
                this.boundary = GenerateBoundary();
            } else if (boundary.Length == 0) {
                throw new ArgumentException(Resources.Argument_EmptyArray, "boundary");
            } else {
                this.boundary = boundary;
            }
        }

        /// <summary>
        ///   文字列フィールドをエンコードするのに使用する <see cref="Encoding"/> を購読/変更します。
        /// </summary>
        /// <value>文字列フィールドをエンコードするのに使用する <see cref="Encoding"/>。既定値は、<see cref="Encoding.UTF8"/> です。</value>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="value"/> が、<strong>null</strong>参照です。</para>
        /// </exception>
        public Encoding Encoding {
            get { return this.encoding; }
            // Assigning null throws. Assigning the same instance returns early and keeps the
            // cached length; any other encoding clears the cache, because every field's byte count
            // depends on it.
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                if (this.encoding == value) {
                    return;
                }

                this.length = null;
                this.encoding = value;
            }
        }

        /// <summary>
        ///   コレクションの総容量を取得します。
        /// </summary>
        /// <value>
        ///   コレクションの総容量。
        /// </value>
        public long Length {
            // Computes the length on first use and stores it in the nullable field, so repeated
            // reads cost nothing until an item or encoding change resets it.
            get { return this.length ?? (this.length = this.CalculateLength()).Value; }
        }

        /// <summary>
        /// Used only by the DebuggerDisplay attribute. It decodes the boundary as ASCII, so bytes
        /// outside that range show as replacement characters.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "OK, For DebuggerDisplay.")]
        private string BoundaryString {
            get { return Encoding.ASCII.GetString(this.boundary); }
        }

        /// <summary>
        /// The result is the prefix table followed by the 32 hex digits of a new GUID in "N"
        /// format, so its length is the prefix length plus 32.
        /// </summary>
        public static byte[] GenerateBoundary() {
            Guid guid = Guid.NewGuid();
            byte[] guidBytes = Encoding.ASCII.GetBytes(guid.ToString("N"));
            byte[] boundary = new byte[MultiPartFormDataCollection.BoundaryPrefixBytes.Length + guidBytes.Length];
            Buffer.BlockCopy(MultiPartFormDataCollection.BoundaryPrefixBytes, 0, boundary, 0, MultiPartFormDataCollection.BoundaryPrefixBytes.Length);
            Buffer.BlockCopy(guidBytes, 0, boundary, MultiPartFormDataCollection.BoundaryPrefixBytes.Length, guidBytes.Length);

            return boundary;
        }

        /// <summary>
        ///   指定された <see cref='System.IO.Stream'/> に <see cref='EvvaVik.ZalriNia.Framework.Net.MultiPartFormDataCollection'/> の内容を書き込みます。
        /// </summary>
        /// <param name="stream">書き込み先のストリーム。</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="stream"/> が、<strong>null</strong>参照です。
        /// </exception>
        /// <exception cref="IOException">
        ///   出力 <strong>Stream</strong> が書き込み途中で閉じられました。
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///   <strong>WriteTo</strong> が既に呼び出された後に、再度 <strong>WriteTo</strong> が呼び出されました。
        /// </exception>
        /// <exception cref="NotSupportedException">
        ///   <paramref name="stream"/> が閉じられて、書き込みが延長されたコレクションを含んでいました。
        /// </exception>
        public void WriteTo(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (this.alreadyWrote) {
                throw new InvalidOperationException(Resources.InvalidOperation_MultiPartFormDataCollection_AlreadyWrote);
            }
            // The flag is set before anything is written, so a second call throws even if the
            // first one failed partway.
            this.alreadyWrote = true;

            // The delimiter line is two marker bytes, then the boundary, then CR LF. For the
            // boundary "abc" that is 3 + 4 = 7 bytes.
            int boundaryLength = this.boundary.Length + 4;
            byte[] boundaryBytes = new byte[boundaryLength];
            boundaryBytes[0] = boundaryBytes[1] = 45;
            Buffer.BlockCopy(this.boundary, 0, boundaryBytes, 2, this.boundary.Length);
            boundaryBytes[boundaryLength - 2] = 13;
            boundaryBytes[boundaryLength - 1] = 10;

            // Each field follows its own delimiter line. An empty collection writes only the
            // closing delimiter.
            foreach (MultiPartFormDataField field in this) {
                stream.Write(boundaryBytes, 0, boundaryLength);
                field.WriteTo(stream, this.encoding);
            }

            // The closing delimiter reuses the buffer without its CR LF, adds two more marker
            // bytes, and then writes the CR LF. For "abc" that is 5 + 2 + 2 = 9 bytes, which is
            // the boundaryLength + 2 that CalculateLength starts with.
            stream.Write(boundaryBytes, 0, boundaryLength - 2);
            stream.Write(MultiPartFormDataCollection.BoundaryPrefixBytes, 0, 2);
            stream.Write(boundaryBytes, boundaryLength - 2, 2);
        }

        /// <summary>
        /// Every way of changing the items clears the cached length before delegating to the base
        /// Collection.
        /// </summary>
        protected override void ClearItems() {
            this.length = null;
            base.ClearItems();
        }

        protected override void InsertItem(int index, MultiPartFormDataField item) {
            this.length = null;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index) {
            this.length = null;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, MultiPartFormDataField item) {
            this.length = null;
            base.SetItem(index, item);
        }

        /// <summary>
        ///   コレクションの総容量を取得します。
        /// </summary>
        /// <returns>
        ///   コレクションの総容量。
        /// </returns>
        private long CalculateLength() {
            // Must match the delimiter buffer built in WriteTo: two marker bytes, the boundary,
            // and CR LF.
            long boundaryLength = this.boundary.Length + 4; // `–' , `–' , boundary , {CR}{LF}
            // Starts with the closing delimiter, which is one delimiter length plus the two extra
            // marker bytes. An empty collection with the boundary "abc" therefore totals 9.
            long length = boundaryLength + 2; // `–' , `–'

            // Each field adds one delimiter line plus its own length in the current encoding. The
            // Length property caches the sum.
            foreach (MultiPartFormDataField field in this) {
                length += boundaryLength;
                length += field.CalculateLength(this.encoding);
            }

            return length;
        }
    }
}
