/*
 * Resolves entities for XML processing by checking a list of schema entries first. A match is
 * answered with a small in-memory schema built from the entry's namespace. Any URI that no entry
 * claims is handed to the parent resolver. The entry list is enumerated again on each GetEntity
 * call.
 */
namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.IO;
   using System.Net;
   using System.Text;
   using System.Xml;

   /// <summary>
   /// <see cref="XmlResolver"/> のほか、各種エントリを解決するクラスです。
   /// </summary>
   public class XmlEntryResolver : XmlResolver
   {
      /// <summary>
      /// 親の <see cref="XmlResolver"/>。
      /// </summary>
      private readonly XmlResolver parentResolver;

      /// <summary>
      /// XSD エントリ一覧。
      /// </summary>
      private readonly IEnumerable<IXmlSchemaEntry> schemaEntries;

      /// <summary>
      /// <see cref="XmlEntryResolver"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="parentResolver"><see cref="XmlResolver"/>。</param>
      /// <param name="schemaEntries">XSD エントリ一覧。</param>
      public XmlEntryResolver(XmlResolver parentResolver, IEnumerable<IXmlSchemaEntry> schemaEntries)
      {
         this.parentResolver = parentResolver;
         this.schemaEntries = schemaEntries;
      }

      #region オーバーライド

      /// <summary>
      /// <see cref="XmlResolver.Credentials"/> をオーバーライドします。
      /// </summary>
      public override ICredentials Credentials
      {
         set { this.parentResolver.Credentials = value; }
      }

      /// <summary>
      /// <see cref="XmlResolver.GetEntity"/> をオーバーライドします。
      /// スキーマに登録されているエントリならば Stream の生成を行い、そうでない場合は解決を親に明け渡します。
      /// </summary>
      /// <param name="absoluteUri">絶対 Uri。</param>
      /// <param name="role">親へ渡すロール。</param>
      /// <param name="ofObjectToReturn">返すオブジェクトの型。</param>
      /// <returns>エントリ読み込みのための Stream。</returns>
      [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules",
          "SA1305:FieldNamesMustNotUseHungarianNotation",
          Scope = "ofObjectToReturn",
          Justification = "Same super class")]
      public override Object GetEntity(Uri absoluteUri, String role, Type ofObjectToReturn)
      {
         // Entries are tried in enumeration order, and the first one whose IsSameAs returns true
         // wins. An empty list sends every request to the parent.
         foreach (var schemaEntry in this.schemaEntries)
         {
            if (schemaEntry.IsSameAs(absoluteUri))
            {
               // The stream is built from the entry's NamespaceURI only; the entry's own
               // CreateStream is not called here.
               return CreateStream(schemaEntry);
            }
         }

         return this.parentResolver.GetEntity(absoluteUri, role, ofObjectToReturn);
      }

      #endregion

      /// <summary>
      /// <see cref="IXmlSchemaEntry"/> に基づいた Stream を生成するメソッド。
      /// </summary>
      /// <param name="schemaEntry">XSD エントリ。</param>
      /// <returns>生成された Stream。</returns>
      private static Stream CreateStream(IXmlSchemaEntry schemaEntry)
      {
         // The capacity is only a starting size; StringBuilder grows if the text turns out longer.
         var builder = new StringBuilder(114 + schemaEntry.NamespaceURI.Length);

         builder.Append("<?xml version='1.0' encoding='utf-8' ?>");
         builder.Append("<xsd:schema targetNamespace='");
         builder.Append(schemaEntry.NamespaceURI);
         // The result is an empty xsd:schema element that declares nothing but its
         // targetNamespace.
         builder.Append("' xmlns:xsd='http://www.w3.org/2001/XMLSchema'/>");

         var chars = builder.ToString().ToCharArray();
         // An Encoder from Encoding.UTF8 writes no byte order mark, so the stream starts directly
         // with the XML declaration.
         var encoder = Encoding.UTF8.GetEncoder();

         int byteCount = encoder.GetByteCount(chars, 0, chars.Length, false);

         var bytes = new Byte[byteCount];
         encoder.GetBytes(chars, 0, chars.Length, bytes, 0, false);

         // Each call returns a new MemoryStream over fresh bytes, positioned at the start.
         return new MemoryStream(bytes);
      }
   }
}
