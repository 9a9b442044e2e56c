namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Globalization;
   using System.Reflection;

   /// <summary>
   /// SByte 値の検証クラスです。
   /// </summary>
   [CLSCompliant(false)]
   public class SByteValidator : TypeValidatorBase<SByte>
   {
      /// <summary>
      /// <see cref="SByteValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      public SByteValidator()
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
         // SByte.Parse throws for non-numeric text and for values outside -128 to 127, such as
         // "128". The invariant culture keeps the accepted format independent of machine settings.
         SByte.Parse(value, CultureInfo.InvariantCulture);
      }

      #endregion
   }
}
