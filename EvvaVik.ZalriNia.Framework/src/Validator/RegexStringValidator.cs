namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Diagnostics;
   using System.Reflection;
   using System.Text.RegularExpressions;
   using EvvaVik.ZalriNia.Framework.Properties;

   /// <summary>
   /// 正規表現による文字列検証クラスです。
   /// </summary>
   [DebuggerDisplay(@"\{{expression}\}")]
   public class RegexStringValidator : StringValidatorBase
   {
      /// <summary>
      /// 正規表現式の文字列。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly String expression;

      /// <summary>
      /// Regex オブジェクト。
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private readonly Regex regex;

      /// <summary>
      /// <see cref="RegexStringValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="regex">正規表現の式。</param>
      public RegexStringValidator(String regex)
         : this(regex, RegexOptions.None)
      {
      }

      /// <summary>
      /// <see cref="RegexStringValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="regex">正規表現の式。</param>
      /// <param name="options">正規表現の評価時に使用する列挙型。</param>
      public RegexStringValidator(String regex, RegexOptions options)
         : this(regex, options, false)
      {
      }

      /// <summary>
      /// <see cref="RegexStringValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="regex">正規表現の式。</param>
      /// <param name="options">正規表現の評価時に使用する列挙型。</param>
      /// <param name="validateEmptyText">空文字列を検証する場合は true。空文字列を評価しない場合は false。</param>
      public RegexStringValidator(String regex, RegexOptions options, bool validateEmptyText)
         : base(validateEmptyText)
      {
         // Null and empty patterns are rejected here, because an empty pattern would match every
         // string.
         if (regex == null)
         {
            throw new ArgumentNullException("regex");
         }
         if (regex.Length == 0)
         {
            throw new ArgumentException(Resources.Argument_EmptyRegex, "regex");
         }

         this.expression = regex;
         // The pattern is compiled once here, so an invalid expression throws ArgumentException
         // from the constructor rather than during validation.
         this.regex = new Regex(regex, options);
      }

      #region プロパティ

      /// <summary>
      /// 正規表現文字列を取得します。
      /// </summary>
      public String Expression
      {
         get { return this.expression; }
      }

      /// <summary>
      /// 正規表現を実装した <see cref="Regex"/> を取得します。
      /// </summary>
      public Regex Regex
      {
         get { return this.regex; }
      }

      #endregion

      #region オーバーライド

      /// <summary>
      /// <see cref="StringValidatorBase.ValidateString"/> をオーバーライドします。
      /// 文字列を正規表現で検証します。
      /// </summary>
      /// <param name="value">検証する値。</param>
      /// <param name="memberInfo">検証対象の情報。</param>
      protected override void ValidateString(String value, MemberInfo memberInfo)
      {
         // Match succeeds on a match anywhere in the text. For example, \d+ accepts "a1b". To test
         // the whole string, anchor the pattern with ^ and $.
         if (this.regex.Match(value).Success)
         {
            return;
         }

         // The message includes the pattern so the failing rule can be identified.
         throw new ValidationException(
             Utility.Format(Resources.Validation_RegexStringValidator_Invalid, this.expression),
             memberInfo);
      }

      #endregion
   }
}
