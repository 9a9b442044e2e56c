/*
 * Validates an object's members through the validator attributes on them, then runs the
 * object-level check from ValidatableValidator.Default on the object itself. ValidateMembers gets
 * the member list from ValidatableObjectManager.Get. It reads each member value once and runs
 * every accepted attribute's validator on it. For one-dimensional arrays it also runs those
 * validators on each element. Two delegates choose which members and which attributes take part.
 * Validate and ValidateAll share ValidateImpl and differ only in the action each one passes.
 * Validate calls the validator directly. ValidateAll keeps a stack of members and routes
 * ValidatorBase instances back through CallValidateAll.
 */
namespace EvvaVik.ZalriNia.Framework.Validator
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.Reflection;
   using EvvaVik.ZalriNia.Framework.Properties;
   using EvvaVik.ZalriNia.Framework.Reflection;

   /// <summary>
   /// プロパティの型 <see cref="IValidatable"/> を実装したオブジェクトの検証クラスです。
   /// </summary>
   public class ValidatableObjectValidator : ValidatorBase
   {
      #region メンバ変数

      /// <summary>
      /// メンバを評価するためのデリゲートです。
      /// </summary>
      private readonly MemberEvaluator memberEvaluator;

      /// <summary>
      /// メンバに定義されている属性を評価するためのデリゲートです。
      /// </summary>
      private readonly MemberAttributeEvaluator memberAttributeEvaluator;

      /// <summary>
      /// 全プロパティを対象とした検証を行う <see cref="ValidatableObjectValidator"/> オブジェクトのインスタンスを取得します。
      /// </summary>
      [SuppressMessage("Microsoft.Security",
          "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes",
          Justification = "OK, ReadOnly.")]
      public static readonly ValidatableObjectValidator AllMembers = new ValidatableObjectValidator();

      #endregion

      /// <summary>
      /// <see cref="ValidatableObjectValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      public ValidatableObjectValidator()
         : this((MemberEvaluator)null)
      {
      }

      /// <summary>
      /// 検証時に属性でメンバを評価する <see cref="ValidatableObjectValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="attributeType">検証対象メンバの評価に使用する属性の型。</param>
      public ValidatableObjectValidator(Type attributeType)
         : this(CreateAttributeEvaluator(attributeType))
      {
      }

      /// <summary>
      /// 検証対象メンバを評価する <see cref="ValidatableObjectValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="memberEvaluator">検証対象メンバを評価するためのデリゲート。</param>
      public ValidatableObjectValidator(MemberEvaluator memberEvaluator)
      {
         // A null evaluator falls back to one that accepts every member, and attributes are not
         // filtered. The parameterless constructor passes null, so AllMembers checks every member
         // and every attribute. The Type constructor also passes null when given a null type.
         this.memberEvaluator = memberEvaluator ?? new MemberEvaluator(DefaultMemberEvaluator);
         this.memberAttributeEvaluator = DefaultMemberAttributeEvaluator;
      }

      /// <summary>
      /// 検証対象メンバに定義されている属性を評価する <see cref="ValidatableObjectValidator"/> クラスの新しいインスタンスを初期化します。
      /// </summary>
      /// <param name="memberAttributeEvaluator">検証対象メンバに定義されている属性を評価するためのデリゲート。</param>
      public ValidatableObjectValidator(MemberAttributeEvaluator memberAttributeEvaluator)
      {
         // When a custom attribute evaluator is given, members are filtered by calling it with a
         // null attribute. That delegate must therefore handle a null attribute, and its answer
         // for null decides whether a member is visited at all.
         this.memberEvaluator = memberAttributeEvaluator != null
            ? new MemberEvaluator(WrappedMemberEvaluator)
            : new MemberEvaluator(DefaultMemberEvaluator);
         // A null delegate here falls back to the default, which accepts every attribute.
         this.memberAttributeEvaluator = memberAttributeEvaluator ?? new MemberAttributeEvaluator(DefaultMemberAttributeEvaluator);
      }

      #region オーバーライド

      /// <summary>
      /// <see cref="ValidatorBase.Validate"/> をオーバーライドします。
      /// プロパティの型が <see cref="IValidatable"/> の場合は 
      /// プロパティの入れ子の中にある <see cref="IValidatable"/> の Validate メソッドも呼ばれます。
      /// </summary>
      /// <param name="value">検証を行う値。</param>
      /// <param name="memberInfo">検証対象の情報。</param>
      public override void Validate(Object value, MemberInfo memberInfo)
      {
         // Any exception thrown by a validator leaves this method at once, so later members and
         // the object-level check are not run.
         ValidateImpl(value, (validator, childValue, childMemberInfo) =>
         {
            validator.Validate(childValue, childMemberInfo);
         });
      }

      /// <summary>
      /// <see cref="ValidatorBase.ValidateAll"/> をオーバーライドします。
      /// プロパティの型が <see cref="IValidatable"/> の場合は 
      /// より階層が深い検証が可能です。
      /// </summary>
      /// <param name="value">検証を行う値。</param>
      /// <param name="validationStack">メンバの情報一覧。</param>
      /// <param name="callback">検証エラー発生時に例外を発生させずに、<see cref="ValidationErrorException"/> の
      /// 参照を返すデリゲート。</param>
      protected override void ValidateAll(Object value, Stack<MemberInfo> validationStack, ValidationErrorCallback callback)
      {
         ValidateImpl(value, (validator, childValue, memberInfo) =>
         {
            // The member is pushed before the child runs and popped in finally. This keeps the
            // stack balanced even when a child throws, so the caller's entries are never
            // disturbed.
            validationStack.Push(memberInfo);

            try
            {
               // ValidatorBase instances take the ValidateAll path, so validators that override it
               // can go deeper and extend the stack. Any other IValidator only has Validate.
               var val = validator as ValidatorBase;
               if (val != null)
               {
                  CallValidateAll(val, childValue, validationStack, callback);
               }
               else
               {
                  CallValidate(validator, childValue, validationStack, callback);
               }
            }
            finally
            {
               validationStack.Pop();
            }
         });
      }

      #endregion

      /// <summary>
      /// 検証対象メンバを評価する既定の実装。
      /// </summary>
      /// <param name="memberInfo">検証対象メンバ情報。</param>
      /// <returns>常に <c>true</c> を返します。</returns>
      private static Boolean DefaultMemberEvaluator(MemberInfo memberInfo)
      {
         return true;
      }

      /// <summary>
      /// 検証対象メンバに定義された属性を評価する既定の実装。
      /// </summary>
      /// <param name="memberInfo">検証対象メンバ情報。</param>
      /// <param name="attribute">検証対象メンバに定義された属性。</param>
      /// <returns>常に <c>true</c> を返します。</returns>
      private static Boolean DefaultMemberAttributeEvaluator(MemberInfo memberInfo, Attribute attribute)
      {
         return true;
      }

      /// <summary>
      /// 引数で渡された属性型をもとに <see cref="MemberEvaluator"/> の実装を自動生成します。
      /// </summary>
      /// <param name="attributeType">定義を検査する属性の型</param>
      /// <returns>生成された <see cref="MemberEvaluator"/></returns>
      private static MemberEvaluator CreateAttributeEvaluator(Type attributeType)
      {
         // A null type means no attribute filter. The constructor then receives null and falls
         // back to the default evaluator.
         if (attributeType == null)
         {
            return null;
         }

         // Non-attribute types are rejected here, when the validator is built, rather than on the
         // first member checked.
         if (!typeof(Attribute).IsAssignableFrom(attributeType))
         {
            throw new ArgumentException(Utility.Format(Resources.Argument_IsNotAttribute, attributeType.FullName), "attributeType");
         }

         // IsDefined also matches attribute types derived from attributeType. Passing false means
         // only attributes declared on the member itself count, not those found by searching
         // ancestors.
         return memberInfo => memberInfo.IsDefined(attributeType, false);
      }

      /// <summary>
      /// <see cref="MemberAttributeEvaluator"/> をラップした検証対象メンバを評価するデリゲート。
      /// </summary>
      /// <param name="memberInfo">検証対象メンバ情報。</param>
      /// <returns>検証対象とする場合は <c>true</c>。それ以外の場合は <c>false</c>。</returns>
      private Boolean WrappedMemberEvaluator(MemberInfo memberInfo)
      {
         // No attribute exists at this point, so the wrapped delegate always receives null as the
         // attribute.
         return memberAttributeEvaluator(memberInfo, null);
      }

      /// <summary>
      /// <see cref="IValidatable"/> の検証処理を行います。
      /// </summary>
      /// <param name="value">検証を行う値。</param>
      /// <param name="action">
      /// 実際の検証処理を行うデリゲート。デリゲートに渡される引数は順に、
      /// 検証処理を行う <see cref="IValidator"/> インスタンス()属性と Validator は異なる場合があります。)、
      /// 検証を行う真値、そして検証対象の情報です。
      /// </param>
      private void ValidateImpl(object value, Action<IValidator, object, MemberInfo> action)
      {
         // A null value is skipped entirely: neither member checks nor the object-level check run.
         if (value == null)
         {
            return;
         }

         // Members are checked before the object itself, so member errors come first.
         ValidateMembers(value, action);

         var type = value.GetType();
         if (ValidatableValidator.Default.CanValidate(type))
         {
            // The object's Type is passed as the MemberInfo, because Type derives from MemberInfo.
            action(ValidatableValidator.Default, value, type);
         }
      }

      /// <summary>
      /// <see cref="IValidatable"/> にアタッチされた <see cref="ValidatorAttribute"/> の検証処理を行います。
      /// </summary>
      /// <param name="value">アタッチされている <see cref="ValidatorAttribute"/> のインスタンス。</param>
      /// <param name="action">
      /// 実際の検証処理を行うデリゲート。デリゲートに渡される引数は順に、検証を行う <see cref="ValidatorAttribute"/> のインスタンス、
      /// 検証を行う真値、そして検証対象の情報です。
      /// </param>
      private void ValidateMembers(object value, Action<IValidator, object, MemberInfo> action)
      {
         // With no member list, no member checks run, but ValidateImpl still runs the object-level
         // check afterwards.
         IEnumerable<ValidationTarget> members = ValidatableObjectManager.Get(value);
         if (members == null)
         {
            return;
         }

         foreach (var member in members)
         {
            if (this.memberEvaluator(member.MemberInfo))
            {
               var attributes = member.Attributes;

               // The value is read once and reused for both the scalar pass and the array pass
               // below.
               var memberValue = member.Accessor.GetValue(value);

               for (int i = 0; i < attributes.Length; i++)
               {
                  var attribute = attributes[i];

                  if (this.memberAttributeEvaluator(member.MemberInfo, attribute))
                  {
                     var validator = attribute.ValidatorInstance;

                     // The runtime type is used when the value is non-null, otherwise the
                     // accessor's declared type. For example, an object-typed property holding a
                     // string is checked as String. A null value still reaches validators that
                     // accept the declared type, such as RequiredValidator, which accepts any
                     // non-null Type.
                     if (validator.CanValidate(memberValue != null ? memberValue.GetType() : member.Accessor.Type))
                     {
                        action(validator, memberValue, member.MemberInfo);
                     }
                  }
               }

               if (memberValue != null)
               {
                  var memberValueType = memberValue.GetType();
                  if (memberValueType.IsArray)
                  {
                     var collectionValue = (Array)memberValue;
                     // Only single-dimension arrays are walked; arrays of rank 2 or more get no
                     // element checks. A jagged array is rank 1 whose elements are arrays.
                     if (collectionValue.Rank == 1)
                     {
                        // The element type comes from the runtime array type, so a string[] gives
                        // String. An attribute whose validator accepts both the array type and the
                        // element type runs on both. For example, a RequiredValidator runs on the
                        // array and again on each element.
                        var elementType = memberValueType.GetElementType();
                        
                        var collectionValidators = new List<IValidator>(attributes.Length);
                        for (int i = 0; i < attributes.Length; i++)
                        {
                           var attribute = attributes[i];

                           if (this.memberAttributeEvaluator(member.MemberInfo, attribute))
                           {
                              var validator = attribute.ValidatorInstance;

                              if (validator.CanValidate(elementType))
                              {
                                 collectionValidators.Add(validator);
                              }
                           }
                        }

                        // Validators are collected before the loop, so the attribute filter runs
                        // once per attribute, not once per element.
                        if (collectionValidators.Count != 0)
                        {
                           // Every element is reported under the array member's own MemberInfo,
                           // and no index is passed to the action.
                           for (int i = 0, length = collectionValue.Length; i < length; i++)
                           {
                              var collectionValueElement = collectionValue.GetValue(i);

                              for (int j = 0; j < collectionValidators.Count; j++)
                              {
                                 action(collectionValidators[j], collectionValueElement, member.MemberInfo);
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
      }
   }
}
