namespace EvvaVik.ZalriNia.Framework.Xml
{
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    /// XmlBeanManager による XML Bean Instance Data を読み込む際の設定情報を表すクラスです。
    /// このクラスは <see cref="System.Xml.XmlReaderSettings"/> をベースとしているので、
    /// 対応するプロパティの説明は <see cref="System.Xml.XmlReaderSettings"/> の各プロパティを参照してください。
    /// </summary>
    /// <remarks>
    /// <see cref="System.Xml.XmlReaderSettings"/> との違いは下記のとおりです。
    /// <list type="bullet">
    ///   <item>
    ///       ValidationType のデフォルト値は <see cref="System.Xml.ValidationType.Schema"/> となります。
    ///   </item>
    ///   <item>
    ///       ValidationFlags のデフォルト値は、
    ///       <code>XmlSchemaValidationFlags.ProcessInlineSchema</code>, 
    ///       <code>XmlSchemaValidationFlags.ProcessSchemaLocation</code>, 
    ///       <code>XmlSchemaValidationFlags.ReportValidationWarnings</code>, 
    ///       <code>XmlSchemaValidationFlags.ProcessIdentityConstraints</code> を
    ///       OR にした値となります。
    ///   </item>
    ///   <item>
    ///       LocalizationNameTable プロパティはありません。
    ///   </item>
    ///   <item>
    ///       CloseInput プロパティはありません。
    ///   </item>
    /// </list>
    /// </remarks>
    /// <seealso cref="T:System.Xml.XmlReaderSettings"/>
    public class XmlBeanReaderSettings
    {
        /// <summary>
        /// All public properties forward to this single XmlReaderSettings, so every change is seen
        /// by the reader created from it.
        /// </summary>
        private readonly XmlReaderSettings settings;

        /// <summary>
        /// The resolver last set, kept here because the wrapped settings do not expose it.
        /// </summary>
        private XmlResolver xmlResolver;

        /// <summary>
        /// XmlBeanReaderSettings の新しいインスタンスを初期化します。
        /// 
        /// </summary>
        public XmlBeanReaderSettings()
        {
            // Unlike a plain XmlReaderSettings, schema validation is on by default, including
            // inline schemas, schemaLocation hints, identity constraints and warnings.
            this.settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema
                                  | XmlSchemaValidationFlags.ProcessSchemaLocation
                                  | XmlSchemaValidationFlags.ReportValidationWarnings
                                  | XmlSchemaValidationFlags.ProcessIdentityConstraints
            };
        }
        /// <summary>
        /// The given settings are adopted without copying. Clone is the only caller and passes in a
        /// fresh copy.
        /// </summary>
        private XmlBeanReaderSettings(XmlReaderSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// XmlReader のメソッドによって報告される検証警告を受け取るためのハンドラを取得、または設定します。
        /// </summary>
        /// <value>
        /// 警告を受け取るためのハンドラ。
        /// </value>
        public event ValidationEventHandler ValidationEventHandler
        {
            // Handlers are attached to the wrapped settings, so a clone keeps the handlers present
            // when it was made. Handlers added later affect only the instance they are added to.
            add
            {
                this.settings.ValidationEventHandler += value;
            }
            remove
            {
                this.settings.ValidationEventHandler -= value;
            }
        }

        /// <summary>
        ///  <see cref="System.Xml.XmlReaderSettings.NameTable"/> プロパティを取得または設定します。
        /// </summary>
        public XmlNameTable NameTable
        {
            get { return this.settings.NameTable; }
            set { this.settings.NameTable = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.XmlResolver"/> プロパティを取得または設定します。
        /// </summary>
        /// <remarks>
        ///  null が間違って指定して Xml.XmlResolver としても、
        ///  プロパティから Xml.XmlResolver を取得するとき XmlUrlResolver  を返します。
        /// </remarks>
        /// <value>
        ///  <see cref="System.Xml.XmlReaderSettings.XmlResolver"/> プロパティの値。
        ///  デフォルトは XmlUrlResovler インスタンスです。
        /// </value>
        public XmlResolver XmlResolver
        {
            get
            {
                // This never returns null. When none is set, a new XmlUrlResolver is created on
                // every read, so two reads may return different instances.
                return this.xmlResolver ?? new XmlUrlResolver();
            }
            // Setting null is accepted. The getter still returns a resolver afterwards.
            set { this.settings.XmlResolver = this.xmlResolver = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.LineNumberOffset"/> プロパティを取得または設定します。
        /// </summary>
        public int LineNumberOffset
        {
            get { return this.settings.LineNumberOffset; }
            set { this.settings.LineNumberOffset = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.LinePositionOffset"/> プロパティを取得または設定します。
        /// </summary>
        public int LinePositionOffset
        {
            get { return this.settings.LinePositionOffset; }
            set { this.settings.LinePositionOffset = value; }
        }

        /// <summary>
        ///  <see cref="System.Xml.XmlReaderSettings.ConformanceLevel"/> プロパティを取得または設定します。
        /// </summary>
        public ConformanceLevel ConformanceLevel
        {
            get { return this.settings.ConformanceLevel; }
            set { this.settings.ConformanceLevel = value; }
        }

        /// <summary>
        ///  <see cref="System.Xml.XmlReaderSettings.CheckCharacters"/> プロパティを取得または設定します。
        /// </summary>
        public bool CheckCharacters
        {
            get { return this.settings.CheckCharacters; }
            set { this.settings.CheckCharacters = value; }
        }

        /// <summary>
        ///  <see cref="System.Xml.XmlReaderSettings.MaxCharactersInDocument"/> プロパティを取得または設定します。
        /// </summary>
        public long MaxCharactersInDocument
        {
            get { return this.settings.MaxCharactersInDocument; }
            set { this.settings.MaxCharactersInDocument = value; }
        }

        /// <summary>
        ///  <see cref="System.Xml.XmlReaderSettings.MaxCharactersFromEntities"/> プロパティを取得または設定します。
        /// </summary>
        public long MaxCharactersFromEntities
        {
            get { return this.settings.MaxCharactersFromEntities; }
            set { this.settings.MaxCharactersFromEntities = value; }
        }

        /// <summary>
        /// XML が検証されているかどうかを示す <see cref="ValidationType"/> 値を取得または設定します。
        /// </summary>
        public ValidationType ValidationType
        {
            get { return this.settings.ValidationType; }
            set { this.settings.ValidationType = value; }
        }

        /// <summary>
        /// 要求される XML スキーマ検証オプションを決定する、または要求される XML スキーマ検証オプションから読み取る <see cref="XmlSchemaValidationFlags"/>
        /// 値を取得または設定します。
        /// </summary>
        /// <value>XML スキーマ検証オプションを示す <see cref="XmlSchemaValidationFlags"/> 値。既定値は
        /// <see cref="XmlSchemaValidationFlags.ProcessSchemaLocation"/>、
        /// <see cref="XmlSchemaValidationFlags.ReportValidationWarnings"/>、
        /// <see cref="XmlSchemaValidationFlags.ProcessIdentityConstraints"/>、
        /// および <see cref="XmlSchemaValidationFlags.ProcessInlineSchema"/> です。</value>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
        public XmlSchemaValidationFlags ValidationFlags
        {
            get { return this.settings.ValidationFlags; }
            set { this.settings.ValidationFlags = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.Schemas"/> プロパティを取得または設定します。
        /// </summary>
        public XmlSchemaSet Schemas
        {
            get { return this.settings.Schemas; }
            set { this.settings.Schemas = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.IgnoreWhitespace"/> プロパティを取得または設定します。
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", Justification="OK. Same as System.Xml - `whitespace'.")]
        public bool IgnoreWhitespace
        {
            get { return this.settings.IgnoreWhitespace; }
            set { this.settings.IgnoreWhitespace = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.IgnoreProcessingInstructions"/> プロパティを取得または設定します。
        /// </summary>
        public bool IgnoreProcessingInstructions
        {
            get { return this.settings.IgnoreProcessingInstructions; }
            set { this.settings.IgnoreProcessingInstructions = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.IgnoreComments"/> プロパティを取得または設定します。
        /// </summary>
        public bool IgnoreComments
        {
            get { return this.settings.IgnoreComments; }
            set { this.settings.IgnoreComments = value; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.DtdProcessing"/> プロパティを取得または設定します。
        /// </summary>
        public DtdProcessing DtdProcessing
        {
            get { return this.settings.DtdProcessing; }
            set { this.settings.DtdProcessing = value; }
        }

        /// <summary>
        /// This exposes the live wrapped settings for XmlReader.Create. Changes made through it
        /// change this object too.
        /// </summary>
        internal XmlReaderSettings XmlReaderSettings
        {
            get { return this.settings; }
        }

        /// <summary>
        /// <see cref="System.Xml.XmlReaderSettings.Clone"/> メソッドは、 System.Xml.XmlReaderSettings 
        /// オブジェクトのコピーを作成します。 元の System.Xml.XmlReaderSettings オブジェクトがリードオンリーの場合、
        /// Clone メソッドはそのリードオンリーフラグを削除して、リードオンリーフラグのないコピーを返します。
        /// </summary>
        /// <returns>
        /// System.Xml.XmlReaderSettings オブジェクトのデープ コピー。
        /// </returns>
        public XmlBeanReaderSettings Clone()
        {
            // The wrapped settings are copied, so changes to the clone, such as added handlers or
            // schemas, leave the original untouched.
            return new XmlBeanReaderSettings(this.settings.Clone()) { xmlResolver = this.xmlResolver };
        }
    }
}
