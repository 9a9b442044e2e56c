namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System;
   using System.Diagnostics;
   using System.Xml;

   /// <summary>
   /// 行情報を持つ <see cref="IXmlLineInfo"/> を実装したクラス。
   /// </summary>
   internal class XmlLineInfoElement : XmlElement, IXmlLineInfo
   {
      /// <summary>
      /// 行番号。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly Int32? lineNumber;

      /// <summary>
      /// 行位置。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly Int32? linePosition;

      /// <summary>
      /// <see cref="XmlLineInfoElement"/> の新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="prefix">名前空間のプレフィックス。</param>
      /// <param name="localName">ローカル名。</param>
      /// <param name="namespaceURI">名前空間の URI。</param>
      /// <param name="doc">現在の <see cref="XmlElement"/> が属している <see cref="XmlDocument"/>。</param>
      /// <param name="xmlLineInfo">行情報を提供する <see cref="IXmlLineInfo"/> インスタンス。</param>
      internal XmlLineInfoElement(string prefix, string localName, string namespaceURI, XmlDocument doc, IXmlLineInfo xmlLineInfo)
         : base(prefix, localName, namespaceURI, doc)
      {
         // With no usable line info, both fields stay null, so HasLineInfo returns false and the
         // positions read as 0.
         if (xmlLineInfo == null || !xmlLineInfo.HasLineInfo())
         {
            return;
         }

         // The reader's position is copied now because the reader moves on after this element is
         // created.
         this.lineNumber = xmlLineInfo.LineNumber;
         this.linePosition = xmlLineInfo.LinePosition;
      }

      #region IXmlLineInfo

      #region プロパティ

      /// <summary>
      /// 現在の行番号を取得します。
      /// </summary>
      public Int32 LineNumber
      {
         // This returns 0 when no position was recorded, which matches the IXmlLineInfo convention
         // for missing information.
         get { return this.lineNumber.GetValueOrDefault(); }
      }

      /// <summary>
      /// 現在のノードの行内の位置を取得します。
      /// </summary>
      public Int32 LinePosition
      {
         get { return this.linePosition.GetValueOrDefault(); }
      }
      #endregion

      #region メソッド

      /// <summary>
      /// ライン情報クラスが実際に行番号と行位置を持っていれば true を返します。
      /// </summary>
      /// <returns>
      /// <see cref="IXmlLineInfo"/> が行番号および行位置を持っている場合は <c>true</c>。それ以外の場合は <c>false</c>。
      /// </returns>
      public Boolean HasLineInfo()
      {
         // Only lineNumber is tested because the constructor sets both fields together or neither.
         return this.lineNumber.HasValue;
      }
      #endregion
      #endregion
   }
}
