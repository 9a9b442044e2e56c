namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Reflection;

   /// <summary>
   /// 年月日と時分秒を含める日時検証クラスです。
   /// </summary>
   public class DateTimeValidator : TypeValidatorBase<DateTime>
   {
      /// <summary>
      /// <see cref="DateTimeValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      public DateTimeValidator()
      {
      }

      #region オーバーライド

      /// <summary>
      /// <see cref="TypeValidatorBase{T}.ValidateString"/> をオーバーライドします。
      /// 文字列の各種検証を行います。
      /// </summary>
      /// <param name="value">検証する値一覧。</param>
      /// <param name="memberInfo">検証対象の情報。</param>
      protected override void ValidateString(string value, MemberInfo memberInfo)
      {
         // The parsed value is discarded. Only whether Utility.ParseDateTime accepts the text
         // matters, so the accepted formats are whatever that method reads.
         Utility.ParseDateTime(value);
      }

      #endregion
   }
}
