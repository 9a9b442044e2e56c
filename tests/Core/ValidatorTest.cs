/*
 * Checks the validator attributes on the fields of a sample class. It covers collecting every
 * failure through a callback and throwing on a failure with the member named. It also covers
 * reporting from a validator used on its own, without a member, and checking numbers and dates
 * under a German culture. The nested Form gives each field a validator and an initial value that
 * breaks it, so a fresh Form fails on all seven members.
 */
namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    using System;
    using System.Collections.Generic;
    using EvvaVik.ZalriNia.Framework.Validator;
    using NUnit.Framework;

    [TestFixture]
    public class ValidatorTest
    {
        [Test]
        public void ValidateAllReportsEachFailingMember()
        {
            var failed = new List<string>();
            // The callback receives each failure instead of stopping at the first. Collecting the
            // member names lets the next assert compare them as a set, in any order.
            ValidatableObjectValidator.AllMembers.ValidateAll(new Form(), (validator, value, ex, stack) => failed.Add(ex.MemberInfo.Name));
            // Name fails because it is null. The others fail on their initial values: for example,
            // Count 11 lies above 1..10, Small 70000 lies above 32767 (the largest Int16), and Day
            // has a 10:30 time part.
            Assert.That(failed, Is.EquivalentTo(new[] { "Name", "Code", "Digits", "Count", "Day", "Kind", "Small" }));

            // Each value here satisfies its field's rule. Day is midnight, Kind derives from
            // Exception, Code has three characters and Digits holds only digits.
            var good = new Form { Name = "n", Code = "abc", Digits = "12", Count = 10, Day = new DateTime(2020, 1, 1), Kind = typeof(ArgumentException), Small = 5 };
            // Any failure reported for the good form fails the test with its message.
            ValidatableObjectValidator.AllMembers.ValidateAll(good, (validator, value, ex, stack) => Assert.Fail(ex.Message));
        }

        [Test]
        public void ValidationFailureNamesItsMember()
        {
            // Only Name is fixed, so Code and the fields after it still fail.
            var form = new Form { Name = "n", Code = "abcd" };
            // Validate throws rather than reporting, and the test expects the named member to be
            // Code, the field declared right after Name.
            var ex = Assert.Throws<ValidationException>(() => ValidatableObjectValidator.AllMembers.Validate(form));
            Assert.That(ex.MemberInfo.Name, Is.EqualTo("Code"));
        }

        [Test]
        public void ValidateAllOnASingleValidatorReportsWithoutAMember()
        {
            var errors = new List<ValidationException>();
            // A null value fails RequiredValidator. Because the validator is called directly and
            // not through a field, the exception carries no MemberInfo.
            new RequiredValidator().ValidateAll(null, (validator, value, ex, stack) => errors.Add(ex));
            Assert.That(errors, Has.Count.EqualTo(1));
            Assert.That(errors[0].MemberInfo, Is.Null);
        }

        [Test]
        [SetCulture("de-DE")]
        public void NumbersAreCheckedIndependentlyOfTheCulture()
        {
            // German culture writes decimals with a comma, so these values pass only if they are
            // checked as numbers and not through culture-formatted text.
            Assert.DoesNotThrow(() => new DecimalRangeValidator(1m, 2m).Validate(1.5));
            // 3.3e38 lies just under the largest float value, so it must pass the Single range
            // check.
            Assert.DoesNotThrow(() => new SingleValidator().Validate(3.3e38));
            Assert.DoesNotThrow(() => new DateTimeValidator().Validate(new DateTimeOffset(2020, 12, 31, 0, 0, 0, TimeSpan.Zero)));
        }

        public class Form
        {
            [RequiredValidator]
            public string Name;

            [StringLengthValidator(0, 3)]
            public string Code = "abcd";

            [RegexStringValidator("^[0-9]+$")]
            public string Digits = "1a";

            [DecimalRangeValidator(1, 10)]
            public int Count = 11;

            [DatePartValidator]
            public DateTime Day = new DateTime(2020, 1, 1, 10, 30, 0);

            [AssignableTypeValidator(typeof(Exception))]
            public Type Kind = typeof(string);

            [Validator(typeof(Int16Validator))]
            public long Small = 70000;
        }
    }
}
