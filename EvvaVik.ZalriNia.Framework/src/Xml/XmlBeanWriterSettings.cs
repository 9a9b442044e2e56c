namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System;
   using System.Diagnostics;
   using System.Text;
   using System.Xml;
   using EvvaVik.ZalriNia.Framework.Properties;

   /// <summary>
   /// Bean を Xml へ変換する時の各種設定クラスです。
   /// </summary>
   public class XmlBeanWriterSettings
   {
      /// <summary>
      /// <see cref="XmlWriter"/> のプロパティを保持するオブジェクト。
      /// </summary>
      private readonly XmlWriterSettings settings = new XmlWriterSettings();

      /// <summary>
      /// Xml Writers が null の属性を出力しないようにマークするフラグ。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Boolean omitNullAttribute;

      /// <summary>
      /// DateTime 型に対する TimeZone が含まれる書式文字列。
      /// </summary>
      private String dateTimeFormatWithTimeZone;

      /// <summary>
      /// DateTime 型に対する TimeZone 無しの書式文字列。
      /// </summary>
      private String dateTimeFormatWithoutTimeZone;

      /// <summary>
      /// Xml 出力時に null 値を省略することを示すフラグ。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Boolean omitNullBean;

      /// <summary>
      /// <see cref="XmlBeanWriterSettings"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      public XmlBeanWriterSettings()
      {
      }

      #region プロパティ

      /// <summary>
      /// テキストのエンコーディング タイプを取得または設定します。
      /// </summary>
      public Encoding Encoding
      {
         // Most of these properties read and write the wrapped XmlWriterSettings directly, so they
         // take effect wherever XmlWriterSettings is used.
         get { return this.settings.Encoding; }
         set { this.settings.Encoding = value; }
      }

      /// <summary>
      /// <see cref="XmlWriter"/> により XML 宣言が書き込まれるかどうかを示す値を取得または設定します。
      /// true の場合は XML 宣言を書き込みません。それ以外の場合は false。
      /// </summary>
      public Boolean OmitXmlDeclaration
      {
         get { return this.settings.OmitXmlDeclaration; }
         set { this.settings.OmitXmlDeclaration = value; }
      }

      /// <summary>
      /// 出力中の改行を <see cref="XmlWriter"/> がどのように処理するかを取得または設定します。
      /// </summary>
      public NewLineHandling NewLineHandling
      {
         get { return this.settings.NewLineHandling; }
         set { this.settings.NewLineHandling = value; }
      }

      /// <summary>
      /// 改行に使用する文字列を取得または設定します。
      /// </summary>
      public String NewLineChars
      {
         get { return this.settings.NewLineChars; }
         set { this.settings.NewLineChars = value; }
      }

      /// <summary>
      /// 要素を改行してインデントするかどうかを示す値を取得または設定します。
      /// </summary>
      public Boolean Indent
      {
         get { return this.settings.Indent; }
         set { this.settings.Indent = value; }
      }

      /// <summary>
      /// インデントする文字列を取得または設定します。
      /// </summary>
      public String IndentChars
      {
         get { return this.settings.IndentChars; }
         set { this.settings.IndentChars = value; }
      }

      /// <summary>
      /// 属性がインデントされているかどうかを示す値を取得または設定します。
      /// </summary>
      public Boolean NewLineOnAttributes
      {
         get { return this.settings.NewLineOnAttributes; }
         set { this.settings.NewLineOnAttributes = value; }
      }

      /// <summary>
      /// <see cref="XmlWriter"/> が実行するチェック型を取得または設定します。
      /// </summary>
      public ConformanceLevel ConformanceLevel
      {
         get { return this.settings.ConformanceLevel; }
         set { this.settings.ConformanceLevel = value; }
      }

      /// <summary>
      /// <see cref="XmlWriter"/> が無効な XML 文字を確認するかどうかを示す値を取得または設定します。
      /// </summary>
      public Boolean CheckCharacters
      {
         get { return this.settings.CheckCharacters; }
         set { this.settings.CheckCharacters = value; }
      }

      /// <summary>
      /// null である属性値を宣言しないかどうかを示す値を取得または設定します。
      /// </summary>
      public Boolean OmitNullAttribute
      {
         // This flag and OmitNullBean are kept only in this class and are not part of
         // XmlWriterSettings. Both default to false.
         get { return this.omitNullAttribute; }
         set { this.omitNullAttribute = value; }
      }

      /// <summary>
      /// DateTime 型に対する TimeZone が含まれる書式文字列を取得または設定します。
      /// </summary>
      public String DateTimeFormatWithTimeZone
      {
         // While unset, or after being set to null, the getter returns the default format from the
         // resources.
         get { return this.dateTimeFormatWithTimeZone ?? Resources.XmlBeanWriterSettings_DateTimeFormatWithTimeZone; }
         set { this.dateTimeFormatWithTimeZone = value; }
      }

      /// <summary>
      /// DateTime 型に対する TimeZone 無しの書式文字列を取得または設定します。
      /// </summary>
      public String DateTimeFormatWithoutTimeZone
      {
         // Setting null restores the default format from the resources, just as for the time-zone
         // variant.
         get { return this.dateTimeFormatWithoutTimeZone ?? Resources.XmlBeanWriterSettings_DateTimeFormatWithoutTimeZone; }
         set { this.dateTimeFormatWithoutTimeZone = value; }
      }

      /// <summary>
      /// Xml 出力時に null 値を省略するかどうかを示す値を取得または設定します。
      /// </summary>
      public Boolean OmitNullBean
      {
         get { return this.omitNullBean; }
         set { this.omitNullBean = value; }
      }

      /// <summary>
      /// XmlWriter に適用される設定を取得します。
      /// </summary>
      internal XmlWriterSettings XmlWriterSettings
      {
         // This returns the live object, not a copy, so later changes through this class show up
         // in it.
         get { return this.settings; }
      }
      #endregion
   }
}
