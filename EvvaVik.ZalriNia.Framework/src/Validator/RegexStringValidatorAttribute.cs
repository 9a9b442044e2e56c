namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Diagnostics;
   using System.Text.RegularExpressions;

   /// <summary>
   /// アタッチされているプロパティの値を文字列として扱い、正規表現で文字列検証を行う属性クラス。
   /// </summary>
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
   public sealed class RegexStringValidatorAttribute : StringValidatorBaseAttribute
   {
      /// <summary>
      /// 正規表現の文字列式。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly String regex;

      /// <summary>
      /// 正規表現のオプション情報。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private RegexOptions options;

      /// <summary>
      /// <see cref="RegexStringValidatorAttribute"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="regex">正規表現の文字列式。</param>
      public RegexStringValidatorAttribute(String regex)
      {
         // The pattern is not checked here. A null or empty pattern only fails when
         // CreateValidator builds the validator, which throws.
         this.regex = regex;
      }

      #region プロパティ

      /// <summary>
      /// 正規表現式の文字列を取得します。
      /// </summary>
      public String Regex
      {
         get { return this.regex; }
      }

      /// <summary>
      /// 正規表現のオプション情報を取得または設定します。
      /// </summary>
      public RegexOptions Options
      {
         get { return this.options; }
         set { this.options = value; }
      }

      /// <summary>
      /// この属性で使用する <see cref="ValidatorBase"/> の型を取得します。
      /// </summary>
      public override Type ValidatorType
      {
         get { return typeof(RegexStringValidator); }
      }

      #endregion

      /// <summary>
      /// この属性内で使用する <see cref="ValidatorBase"/> のインスタンスを生成します。
      /// </summary>
      /// <returns>インスタンス化された <see cref="ValidatorBase"/> 派生クラス。</returns>
      protected override IValidator CreateValidator()
      {
         // Pattern, options and the empty-text flag are taken as they are when this method runs. A
         // pattern that does not compile throws here.
         return new RegexStringValidator(this.regex, this.options, this.ValidateEmptyText);
      }
   }
}
