namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Globalization;
   using System.Reflection;

   /// <summary>
   /// Byte 値の検証クラスです。
   /// </summary>
   public class ByteValidator : TypeValidatorBase<Byte>
   {
      /// <summary>
      /// <see cref="ByteValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      public ByteValidator()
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
         // Byte.Parse throws for non-numeric text and for values outside 0 to 255, such as "256"
         // or "-1". The invariant culture keeps the accepted format the same on every machine.
         Byte.Parse(value, CultureInfo.InvariantCulture);
      }

      #endregion
   }
}
