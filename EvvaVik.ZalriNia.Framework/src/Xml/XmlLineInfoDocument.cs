namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System.Xml;

   /// <summary>
   /// 行情報を持つ <see cref="XmlElement"/> を生成する <see cref="XmlDocument"/> の派生クラス。
   /// </summary>
   internal class XmlLineInfoDocument : XmlDocument
   {
      /// <summary>
      /// 行情報インタフェース。
      /// </summary>
      private IXmlLineInfo lineInfo;

      /// <summary>
      /// <see cref="XmlLineInfoDocument"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      internal XmlLineInfoDocument()
      {
      }

      #region オーバーライド

      /// <summary>
      /// <see cref="XmlDocument.CreateElement(string,string,string)"/> をオーバーライドして、<see cref="XmlLineInfoElement"/> を返します。
      /// </summary>
      /// <param name="prefix">名前空間のプレフィックス。</param>
      /// <param name="localName">ローカル名。</param>
      /// <param name="namespaceURI">名前空間の URI。</param>
      /// <returns>生成された <see cref="XmlElement"/>。</returns>
      public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
      {
         // lineInfo is null until Load is called, so elements created before that carry no
         // position.
         return new XmlLineInfoElement(prefix, localName, namespaceURI, this, this.lineInfo);
      }

      #endregion

      /// <summary>
      /// 指定された <see cref="XmlReader"/> からすべての XML を読み込みます。
      /// このメソッドは <see cref="IXmlLineInfo"/> を <see cref="XmlReader"/> から抽出します。
      /// </summary>
      /// <param name="reader">読み込み元の XML データを <see cref="XmlReader"/> にポイントさせます。</param>
      public override void Load(XmlReader reader)
      {
         // This must be set before base.Load, which calls CreateElement for each element it reads.
         // A reader without IXmlLineInfo gives null, and its elements carry no position.
         this.lineInfo = reader as IXmlLineInfo;
         base.Load(reader);
      }
   }
}
