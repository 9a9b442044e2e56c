namespace EvvaVik.ZalriNia.Framework.Xml
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Xml;

    /// <summary>
    /// 独自のエンティティリゾルバを利用して、XNL Schema Entry を表すクラスです。
    /// </summary>
    public class XmlSchemaUriEntry : IXmlSchemaEntry
    {
        /// <summary>
        /// All three fields are set once in the constructor. Credentials may be null.
        /// </summary>
        private readonly string namespaceURI;
        private readonly Uri dataURI;
        private readonly ICredentials credentials;

        /// <summary>
        /// XmlSchemaUriEntry の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="dataURI">
        /// XML Entry データを表す URI。
        /// </param>
        /// <param name="credentials">
        /// XML Entry データにアクセスするためのcredentials。
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "OK, Xml namespace.")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        public XmlSchemaUriEntry(string namespaceURI, string dataURI, ICredentials credentials)
            : this(namespaceURI, dataURI != null ? new Uri(dataURI) : null, credentials)
        {
        }

        /// <summary>
        /// XmlSchemaUriEntry の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="dataURI">
        /// XML Entry データを表す URI。
        /// </param>
        /// <param name="credentials">
        /// XML Entry データにアクセスするためのcredentials。
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "OK, Xml namespace.")]
        public XmlSchemaUriEntry(string namespaceURI, Uri dataURI, ICredentials credentials)
        {
            // The namespace and data URI are required. Null credentials are allowed and mean the
            // resolver sends none.
            if (namespaceURI == null)
                throw new ArgumentNullException("namespaceURI");
            if (dataURI == null)
                throw new ArgumentNullException("dataURI");
            this.namespaceURI = namespaceURI;
            this.dataURI = dataURI;
            this.credentials = credentials;
        }

        /// <summary>
        /// XmlSchemaUriEntry の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="dataURI">
        /// XML Entry データを表す URI。
        /// </param>
        /// <param name="credentials">
        /// XML Entry データにアクセスするためのcredentials。
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "OK, Xml namespace.")]
        public XmlSchemaUriEntry(Uri namespaceURI, string dataURI, ICredentials credentials)
            : this(namespaceURI != null ? namespaceURI.ToString() : null, dataURI, credentials)
        {
        }

        /// <summary>
        /// XmlSchemaUriEntry の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="namespaceURI">
        /// 名前空間 URI。
        /// </param>
        /// <param name="dataURI">
        /// XML Entry データを表す URI。
        /// </param>
        /// <param name="credentials">
        /// XML Entry データにアクセスするためのcredentials。
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "OK, Use uri like string.")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        public XmlSchemaUriEntry(Uri namespaceURI, Uri dataURI, ICredentials credentials)
            : this(namespaceURI != null ? namespaceURI.ToString() : null, dataURI, credentials)
        {
        }

        /// <summary>
        /// XML Schema データの名前空間 URI を取得します。
        /// </summary>
        public virtual string NamespaceURI
        {
            get { return this.namespaceURI; }
        }

        /// <summary>
        /// 相対 URI によって XML 内部エンティティを一意に識別する基準となる絶対 URI を取得します。
        /// </summary>
        public virtual string BaseURI
        {
            get { return this.dataURI.AbsoluteUri; }
        }

        /// <summary>
        /// 指定した絶対 URI が、このエントリの XML Schema データを表す URI と等しいかどうかを判定します。
        /// </summary>
        /// <param name="absoluteUri">
        /// 判定する絶対 URI。
        /// </param>
        /// <returns>
        /// 等しい場合は true、それ以外の場合は false。
        /// </returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "OK, Xml namespace.")]
        public virtual bool IsSameAs(Uri absoluteUri)
        {
            // This uses Uri equality, so a null argument gives false.
            return this.dataURI.Equals(absoluteUri);
        }

        /// <summary>
        /// <see cref="IXmlSchemaEntry.BaseURI"/> プロパティで与えられた絶対 URI に相当するストリーム
        /// を返します。
        /// </summary>
        /// <remarks>
        /// なお、URI 上からストリームが返されることを保証しません。
        /// </remarks>
        /// <returns>
        /// <see cref="IXmlSchemaEntry.BaseURI"/> プロパティで与えられた絶対 URI に相当するストリーム。
        /// </returns>
        public virtual Stream CreateStream()
        {
            // A new resolver is built on every call, so the credentials apply only to this entry's
            // fetch. The caller owns the returned stream and must dispose it.
            XmlUrlResolver resolver = new XmlUrlResolver();
            resolver.Credentials = this.credentials;
            // With a null role and a null type, GetEntity returns a Stream. The remote fetch
            // happens here, not when the entry is constructed.
            return (Stream)resolver.GetEntity(this.dataURI, null, null);
        }
    }
}
