/*
 * Holds one member to validate: its reflection info, an accessor for reading its value, and the
 * validator attributes on it. All three are gathered once in the constructor and only read
 * afterwards.
 */
namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Reflection;
   using EvvaVik.ZalriNia.Framework.Reflection;

   /// <summary>
   /// 検証対象クラスです。
   /// </summary>
   internal class ValidationTarget
   {
      #region メンバ変数

      /// <summary>
      /// 検証対象に含まれるメンバの情報。
      /// </summary>
      private readonly MemberInfo memberInfo;

      /// <summary>
      /// 検証対象に含まれるメンバへアクセスするためのクラス。
      /// </summary>
      private readonly MemberValueAccessor accessor;

      /// <summary>
      /// 検証対象に含まれるメンバに関連付けられた属性情報。
      /// </summary>
      private readonly ValidatorAttribute[] attributes;

      #endregion

      /// <summary>
      /// <see cref="ValidationTarget"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="memberInfo">検証対象メンバの情報。</param>
      internal ValidationTarget(MemberInfo memberInfo)
      {
         this.memberInfo = memberInfo;
         this.accessor = MemberValueAccessor.GetInstance(memberInfo);

         // The static Attribute.GetCustomAttributes returns attributes of ValidatorAttribute and
         // of derived types. It also searches inherited declarations by default. A member with
         // none gets an empty array, so the validation loops simply skip it.
         Attribute[] values = Attribute.GetCustomAttributes(memberInfo, typeof(ValidatorAttribute));
         // The results are copied into a typed array so callers can read each entry as a
         // ValidatorAttribute without casting.
         this.attributes = new ValidatorAttribute[values.Length];

         for (int i = 0; i < values.Length; i++)
         {
            this.attributes[i] = (ValidatorAttribute)values[i];
         }
      }

      #region プロパティ

      /// <summary>
      /// 検証対象メンバへアクセスするためのクラスを取得します。
      /// </summary>
      internal MemberValueAccessor Accessor
      {
         get { return this.accessor; }
      }

      /// <summary>
      /// 検証対象メンバの情報を取得します。
      /// </summary>
      internal MemberInfo MemberInfo
      {
         get { return this.memberInfo; }
      }

      /// <summary>
      /// 検証対象メンバにセットされた属性情報一覧を取得します。
      /// </summary>
      internal ValidatorAttribute[] Attributes
      {
         get { return this.attributes; }
      }

      #endregion
   }
}
