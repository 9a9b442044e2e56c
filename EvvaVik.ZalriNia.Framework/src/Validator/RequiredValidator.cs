namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Reflection;
   using EvvaVik.ZalriNia.Framework.Properties;

   /// <summary>
   /// 値のない文字列の検証を行います。
   /// </summary>
   public class RequiredValidator : ValidatorBase
   {
      /// <summary>
      /// <see cref="RequiredValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      public RequiredValidator()
      {
      }

      #region オーバーライド

      /// <summary>
      /// <see cref="ValidatorBase.CanValidate"/> をオーバーライドします。
      /// </summary>
      /// <param name="type">検証対象の値の型。</param>
      /// <returns>Type が null 以外の場合に true。</returns>
      public override Boolean CanValidate(Type type)
      {
         // Any non-null type qualifies, so this validator runs on members of every type.
         return type != null;
      }

      /// <summary>
      /// <see cref="ValidatorBase.Validate"/> をオーバーライドします。
      /// null 値の検証を行います。
      /// </summary>
      /// <param name="value">検証を行う値。</param>
      /// <param name="memberInfo">検証対象の情報。</param>
      public override void Validate(Object value, MemberInfo memberInfo)
      {
         // Only null and the empty string fail. Whitespace such as " " passes, and so do
         // non-string values such as 0.
         if (!ReferenceEquals(value, null))
         {
            var s = value as String;
            if (s == null || s.Length > 0)
            {
               return;
            }
         }

         throw new ValidationException(Resources.Validation_RequiredValidator_Null, memberInfo);
      }

      #endregion
   }
}
