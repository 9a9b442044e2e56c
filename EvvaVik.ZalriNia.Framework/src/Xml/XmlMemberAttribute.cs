/*
 * Marks a property or field as mapped to an XML element or XML attribute. It can carry an optional
 * name, a namespace, a member type and a collection flag. The constructors fix the member kind,
 * name and namespace. Type and IsCollection are set afterwards, usually as named arguments.
 */
namespace EvvaVik.ZalriNia.Framework.Xml
{
   using System;
   using System.Diagnostics;
   using System.Diagnostics.CodeAnalysis;
   using EvvaVik.ZalriNia.Framework.Properties;

   /// <summary>
   /// 属性を付与するための属性クラスです。
   /// </summary>
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public sealed class XmlMemberAttribute : Attribute
   {
      /// <summary>
      /// メンバの型。
      /// </summary>
      private readonly XmlMemberType memberType;

      /// <summary>
      /// メンバの名前。
      /// </summary>
      private readonly String name;

      /// <summary>
      /// メンバの名前空間。
      /// メンバ型が Attribute の場合は空文字が入ります。
      /// </summary>
      private readonly String namespaceURI;

      /// <summary>
      /// メンバの型。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Type type;

      /// <summary>
      /// メンバがコレクションかどうか。
      /// </summary>
      private Boolean isCollection;

      /// <summary>
      /// <see cref="XmlMemberAttribute"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="memberType">属性のメンバ型。</param>
      public XmlMemberAttribute(XmlMemberType memberType)
      {
         this.memberType = memberType;

         // Attribute members get an empty namespace, while element members keep null. The
         // one-argument form also leaves the name null.
         if (memberType == XmlMemberType.Attribute)
         {
            this.namespaceURI = String.Empty;
         }
      }

      /// <summary>
      /// Element または Attribute のメンバを名前で指定します。名前空間は 1 引数の形と同じく、Attribute は空、Element は任意です。
      /// </summary>
      public XmlMemberAttribute(XmlMemberType memberType, String name)
         : this(memberType, name, memberType == XmlMemberType.Attribute ? String.Empty : null)
      {
      }

      /// <summary>
      /// <see cref="XmlMemberAttribute"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="memberType">属性のメンバ型。</param>
      /// <param name="name">属性のメンバ名。</param>
      /// <param name="namespaceURI">属性の名前空間。</param>
      [SuppressMessage("Microsoft.Naming",
          "CA1709:IdentifiersShouldBeCasedCorrectly",
          Justification = "OK, Same as System.Xml.")]
      public XmlMemberAttribute(XmlMemberType memberType, String name, String namespaceURI)
      {
         // Only Element and Attribute are accepted here; any other enum value throws.
         if (memberType != XmlMemberType.Element && memberType != XmlMemberType.Attribute)
         {
            throw new ArgumentException(Resources.Argument_XmlMemberAttribute_InvalidFieldType, "memberType");
         }

         // A null name is allowed and stays null, but an empty string is rejected.
         if (name != null && name.Length == 0)
         {
            throw new ArgumentException(Resources.Argument_EmptyElementName, "name");
         }

         this.memberType = memberType;
         this.name = name;
         // The namespace is stored as given. Through this constructor an attribute member can
         // therefore hold a non-empty namespace or null.
         this.namespaceURI = namespaceURI;
      }

      #region プロパティ

      /// <summary>
      /// メンバの型を取得します。
      /// </summary>
      public XmlMemberType MemberType
      {
         get { return this.memberType; }
      }

      /// <summary>
      /// 要素の名前を取得します。
      /// </summary>
      public String Name
      {
         get { return this.name; }
      }

      /// <summary>
      /// 名前空間を取得します。
      /// </summary>
      [SuppressMessage("Microsoft.Naming",
          "CA1709:IdentifiersShouldBeCasedCorrectly",
          Justification = "OK, Same as System.Xml.")]
      public String NamespaceURI
      {
         get { return this.namespaceURI; }
      }

      /// <summary>
      /// メンバの型を取得します。
      /// </summary>
      [SuppressMessage("Microsoft.Naming",
          "CA1721:PropertyNamesShouldNotMatchGetMethods",
          Justification = "OK, 'Type' is simple.")]
      public Type Type
      {
         get { return this.type; }
         // Type has no checks and may be left null.
         set { this.type = value; }
      }

      /// <summary>
      /// メンバがコレクションかどうかを取得または設定します。
      /// </summary>
      public Boolean IsCollection
      {
         get { return this.isCollection; }
         set
         {
            // Named-argument setters run after the constructor, so memberType is already fixed
            // here. Setting true on an Attribute member throws, while setting false is accepted
            // for either kind.
            if (value && this.memberType != XmlMemberType.Element)
            {
               throw new ArgumentException(Resources.Argument_XmlMemberAttribute_CannotCollection, "value");
            }

            this.isCollection = value;
         }
      }
      #endregion
   }
}
