namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Text;

   /// <summary>
   /// アタッチされているプロパティの値を文字列として扱い、文字列検証を行う属性クラス。
   /// </summary>
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
   public sealed class StringLengthValidatorAttribute : StringValidatorBaseAttribute
   {
      /// <summary>
      /// 文字列の最小長。
      /// </summary>
      private readonly Int32 minLength;

      /// <summary>
      /// 文字列の最大長。
      /// </summary>
      private readonly Int32 maxLength;

      /// <summary>
      /// Encoding。
      /// </summary>
      private Encoding encoding;

      /// <summary>
      /// Encoding の名前。
      /// </summary>
      private String encodingName;

      /// <summary>
      /// <see cref="StringLengthValidatorAttribute"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="minLength">文字列検証で使用する最小長。</param>
      /// <param name="maxLength">文字列検証で使用する最大長。</param>
      public StringLengthValidatorAttribute(Int32 minLength, Int32 maxLength)
      {
         // Negative lengths are clamped to 0. For example, (-5, 10) is stored as (0, 10).
         this.minLength = minLength >= 0 ? minLength : 0;
         this.maxLength = maxLength >= 0 ? maxLength : 0;
      }

      #region プロパティ

      /// <summary>
      /// 文字列の最小長を取得します。
      /// </summary>
      public Int32 MinLength
      {
         get { return this.minLength; }
      }

      /// <summary>
      /// 文字列の最大長を取得します。
      /// </summary>
      public Int32 MaxLength
      {
         get { return this.maxLength; }
      }

      /// <summary>
      /// Byte 配列にエンコードするときに使用する Encoding の名前を取得または設定します。
      /// </summary>
      public String Encoding
      {
         get { return this.encodingName; }
         set
         {
            // GetEncoding runs before any field changes. An unknown name, or null, throws and
            // leaves the previous encoding and name in place.
            this.encoding = System.Text.Encoding.GetEncoding(value);
            this.encodingName = value;
            // This runs only after both fields hold the new encoding, so a validator created
            // afterwards uses it.
            this.ReleaseValidator();
         }
      }

      /// <summary>
      /// この属性で使用する <see cref="ValidatorBase"/> の型を取得します。
      /// </summary>
      public override Type ValidatorType
      {
         get { return typeof(StringLengthValidator); }
      }

      #endregion

      /// <summary>
      /// この属性内で使用する <see cref="ValidatorBase"/> のインスタンスを生成します。
      /// </summary>
      /// <returns>インスタンス化された <see cref="ValidatorBase"/> 派生クラス。</returns>
      protected override IValidator CreateValidator()
      {
         // The encoding is null when the Encoding property was never set.
         return new StringLengthValidator(this.encoding, this.minLength, this.maxLength, this.ValidateEmptyText);
      }
   }
}
