/*
 * Lets an NUnit equality constraint compare two values as anonymous structures (dictionaries,
 * lists and scalar values) instead of by plain equality, and report where they first differ.
 * AsJson wraps an EqualConstraint in a JsonConstraint, which plugs a JsonComparer into it with
 * Using. The comparer parses JSON strings, serializes objects that have JSON bean info and reads
 * them back, then walks expected and actual together while a stack tracks the current key or
 * index. The first difference is stored as a JsonComparerResult carrying a JSONPath built from
 * that stack, and JsonConstraintResult writes it in place of the default failure message. Because
 * the comparer keeps this result between calls, ApplyTo clears it before each comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Json;
using NUnit.Framework;
using NUnit.Framework.Constraints;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Provides extensions to <seealso cref="NUnit.Framework.Constraints.EqualConstraint"/>
    /// that provide support for comparing two anonymous structure represented by
    /// JSON string or a JSON bean.
    /// <para>
    /// It's recommended to use the following way in it cannot be guaranteed that
    /// this extensions will apply.
    /// <code>
    /// Is.EqualTo("{\"a\": 0}").AsJson()
    /// </code></para>
    /// </summary>
    public static class JsonNUnitExtensions
    {
        /// <summary>
        /// Pairs the wrapped equality constraint with the comparer it uses, so that the failure
        /// message can later be read from the same comparer instance.
        /// </summary>
        private sealed class JsonConstraint : Constraint
        {
            private readonly EqualConstraint equalConstraint;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly JsonComparer jsonComparer;

            internal JsonConstraint(EqualConstraint equalConstraint)
                : this(equalConstraint, (JsonWriterSettings)null)
            {
            }

            internal JsonConstraint(EqualConstraint equalConstraint, JsonWriterSettings writerSettings)
            {
                this.jsonComparer = new JsonComparer(writerSettings);
                // The constraint returned by Using is the one applied, so every equality check
                // made by it goes through the comparer.
                this.equalConstraint = equalConstraint.Using(jsonComparer);
            }

            internal JsonComparer JsonComparer
            {
                get { return jsonComparer; }
            }

            public override ConstraintResult ApplyTo<TActual>(TActual actual)
            {
                // Clears the result first; without this, a difference recorded by an earlier
                // ApplyTo on the same constraint could be reported for a comparison that failed
                // for another reason.
                jsonComparer.ClearResult();
                // Success comes from the wrapped constraint, while the message comes later from
                // the comparer's recorded result through JsonConstraintResult.
                return new JsonConstraintResult(this, actual, equalConstraint.ApplyTo(actual).IsSuccess);
            }
        }   // class JsonConstraint

        /// <summary>
        /// Compares two values structurally and keeps only the detail of the last recorded
        /// difference; the sign of the returned value only tells equal from not equal.
        /// </summary>
        private sealed class JsonComparer : IComparer<object>
        {
            private readonly JsonWriterSettings writerSettings;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private JsonComparerResult jsonComparerResult;

            internal JsonComparer(JsonWriterSettings writerSettings)
            {
                this.writerSettings = writerSettings;
            }

            internal JsonComparerResult Result
            {
                get { return jsonComparerResult; }
            }

            public int Compare(object x, object y)
            {
                // Same reference, or both null, counts as equal without any conversion.
                if (x == y) {
                    return 0;
                }

                // When only one side is null, no result is recorded, so the default NUnit message
                // is shown.
                if (x == null) {
                    return -1;
                }

                if (y == null) {
                    return 1;
                }

                // x is treated as the expected side; a fresh stack starts each comparison at the
                // root path "$".
                return CompareAnonymousStructureFrom(ConvertAnonymousStructureFrom(x), ConvertAnonymousStructureFrom(y), new Stack());
            }

            internal void ClearResult()
            {
                jsonComparerResult = null;
            }

            /// <summary>
            /// Creates the list only on first use, so a null list means that nothing was found and
            /// the message writer skips that line.
            /// </summary>
            private static void AddTo(ref IList list, object value)
            {
                if (list == null) {
                    list = new ArrayList(2);
                }
                list.Add(value);
            }

            /// <summary>
            /// Strings are always parsed as JSON text, objects with bean info are turned into their
            /// serialized structure, and anything else is compared as it is.
            /// </summary>
            private object ConvertAnonymousStructureFrom(object obj)
            {
                string jsonString = obj as string;
                if (jsonString != null) {
                    return JsonOperator.FromString(jsonString);
                } else if (JsonBeanInfoManager.Get(obj) != null) {
                    return ConvertAnonymousStructureIfJsonBeanFrom(obj);
                } else {
                    return obj;
                }
            }

            /// <summary>
            /// Used on nested values, which are not parsed from strings; null passes through
            /// unchanged.
            /// </summary>
            private object ConvertAnonymousStructureIfJsonBeanFrom(object obj)
            {
                if (obj == null) {
                    return null;
                }

                if (JsonBeanInfoManager.Get(obj) != null) {
                    return ConvertForceAnonymousStructureFrom(obj);
                } else {
                    return obj;
                }
            }

            /// <summary>
            /// Round-trips the object through UTF-8 JSON in memory, using the caller's writer
            /// settings, so that a bean is compared as the same dictionaries and lists that a
            /// parsed JSON string gives.
            /// </summary>
            private object ConvertForceAnonymousStructureFrom(object obj)
            {
                using (var ms = new System.IO.MemoryStream()) {
                    using (var w = new System.IO.StreamWriter(ms, System.Text.Encoding.UTF8)) {
                        JsonOperator.Write(w, obj, writerSettings);
                        // Flushing before rewinding is needed, because bytes still buffered in the
                        // writer would otherwise be missing from the stream when it is read back.
                        w.Flush();
                        ms.Position = 0;
                        using (var r = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8)) {
                            return JsonOperator.Read(r);
                        }
                    }
                }
            }

            /// <summary>
            /// Dispatches on the expected value: JsonExpectedData markers are matched by reference
            /// first, Any accepts everything, and the null checks run before the actual value is
            /// converted. Then come the other markers, embedded NUnit constraints, dictionaries,
            /// lists and finally plain equality.
            /// </summary>
            private int CompareAnonymousStructureFrom(object expected, object actual, Stack stack)
            {
                if (expected == JsonExpectedData.Any) {
                    return 0;

                } else if (expected == null || expected == JsonExpectedData.Null) {
                    return CompareForNullFrom(actual, stack);

                } else if (expected == JsonExpectedData.NotNull) {
                    return CompareForNotNullFrom(actual, stack);

                } else {
                    // The actual value is converted here, so that Empty, NotEmpty, NotZero,
                    // embedded constraints and structure checks see a bean as its dictionary or
                    // list.
                    actual = ConvertAnonymousStructureIfJsonBeanFrom(actual);

                    if (expected == JsonExpectedData.Empty) {
                        return CompareForEmptyFrom(actual, stack);

                    } else if (expected == JsonExpectedData.NotEmpty) {
                        return CompareForNotEmptyFrom(actual, stack);

                    } else if (expected == JsonExpectedData.NotZero) {
                        return CompareForNotZeroFrom(actual, stack);

                    } else {
                        // An NUnit constraint placed inside the expected data is applied to the
                        // actual value found at this position.
                        IResolveConstraint expectedConstraint = expected as IResolveConstraint;
                        if (expectedConstraint != null) {
                            return CompareUsingConstraintFrom(expectedConstraint, actual, stack);

                        } else {
                            // Expected beans are converted only after the constraint check,
                            // because a constraint object is never serialized.
                            expected = ConvertAnonymousStructureIfJsonBeanFrom(expected);

                            IDictionary expectedAsDictionary = expected as IDictionary;
                            if (expectedAsDictionary != null) {
                                return CompareAnonymousStructureFrom(expectedAsDictionary, actual, stack);
                            } else {
                                IList expectedAsList = expected as IList;
                                if (expectedAsList != null) {
                                    return CompareAnonymousStructureFrom(expectedAsList, actual, stack);
                                } else {
                                    return CompareForEqualityFrom(expected, actual, stack);
                                }
                            }
                        }
                    }
                }
            }

            private int CompareAnonymousStructureFrom(IDictionary expected, object actual, Stack stack)
            {
                // The actual value must be a non-null dictionary; on failure the constraint helper
                // has already recorded the message and path.
                if (CompareUsingConstraintFrom(Is.Not.Null.And.InstanceOf<IDictionary>(), actual, stack) != 0) {
                    return -1;
                }

                return CompareAnonymousStructureFrom(expected, (IDictionary)actual, stack);
            }

            /// <summary>
            /// Recurses into each expected key that actual has and collects the keys it lacks. The
            /// first nested difference returns at once, so missing or extra keys are reported only
            /// when every shared value matches.
            /// </summary>
            private int CompareAnonymousStructureFrom(IDictionary expected, IDictionary actual, Stack stack)
            {
                IList missingKeys = null;

                foreach (DictionaryEntry expectedEntry in expected) {
                    object key = expectedEntry.Key;
                    if (!actual.Contains(key)) {
                        AddTo(ref missingKeys, key);

                    } else {
                        stack.Push(key);

                        try {
                            int compareResult = CompareAnonymousStructureFrom(expectedEntry.Value, actual[key], stack);
                            if (compareResult != 0) {
                                return compareResult;
                            }

                        } finally {
                            // Popping in finally keeps the stack matching the current path even
                            // when a nested comparison returns early or throws.
                            stack.Pop();
                        }
                    }
                }

                if (missingKeys == null && actual.Count == expected.Count) {
                    return 0;
                }

                IList extraKeys = null;
                // Extra keys exist only when missing plus actual count exceeds expected count.
                // Example: expected {a,b,c} and actual {a,b,d} give 1 + 3 > 3, so actual is
                // scanned and d is found. Actual {a,b} gives 1 + 2 = 3, so the scan is skipped.
                if ((missingKeys != null ? missingKeys.Count : 0) + actual.Count > expected.Count) {
                    foreach (DictionaryEntry actualEntry in actual) {
                        object key = actualEntry.Key;
                        if (!expected.Contains(key)) {
                            AddTo(ref extraKeys, key);
                        }
                    }
                }

                // The key difference is reported at the dictionary's own path and always fails,
                // even when only extra keys exist.
                jsonComparerResult = new JsonKeysComparerResult(missingKeys, extraKeys, stack);
                return -1;
            }

            private int CompareAnonymousStructureFrom(IList expected, object actual, Stack stack)
            {
                if (CompareUsingConstraintFrom(Is.Not.Null.And.InstanceOf<IList>(), actual, stack) != 0) {
                    return -1;
                }

                return CompareAnonymousStructureFrom(expected, (IList)actual, stack);
            }

            /// <summary>
            /// Arrays must have the same length and are compared element by element in order, with
            /// the index pushed as the path segment.
            /// </summary>
            private int CompareAnonymousStructureFrom(IList expected, IList actual, Stack stack)
            {
                int expectedCount = expected.Count;
                if (expectedCount != actual.Count) {
                    jsonComparerResult = new JsonArrayCountComparerResult(expected, actual, stack);
                    // Example: 3 expected elements against 5 actual returns -2. The count mismatch
                    // is reported before any element is compared.
                    return expectedCount - actual.Count;
                }

                for (int i = 0; i < expectedCount; ++i) {
                    stack.Push(i);

                    try {
                        int compareResult = CompareAnonymousStructureFrom(expected[i], actual[i], stack);
                        if (compareResult != 0) {
                            return compareResult;
                        }

                    } finally {
                        stack.Pop();
                    }
                }

                return 0;
            }

            private int CompareForNullFrom(object actual, Stack stack)
            {
                if (CompareUsingConstraintFrom(Is.Null, actual, stack) != 0) {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// The positive sign here differs from the null and empty checks, but callers only test
            /// for non-zero.
            /// </summary>
            private int CompareForNotNullFrom(object actual, Stack stack)
            {
                if (CompareUsingConstraintFrom(Is.Not.Null, actual, stack) != 0) {
                    return 1;
                }

                return 0;
            }

            private int CompareForEmptyFrom(object actual, Stack stack)
            {
                // Empty accepts a null actual value as well as an empty one.
                if (CompareUsingConstraintFrom(Is.Null.Or.Empty, actual, stack) != 0) {
                    return -1;
                }

                return 0;
            }

            private int CompareForNotEmptyFrom(object actual, Stack stack)
            {
                if (CompareUsingConstraintFrom(Is.Not.Empty, actual, stack) != 0) {
                    return 1;
                }

                return 0;
            }

            private int CompareForNotZeroFrom(object actual, Stack stack)
            {
                if (CompareUsingConstraintFrom(Is.Not.Zero, actual, stack) != 0) {
                    return 1;
                }

                return 0;
            }

            private int CompareForEqualityFrom(object expected, object actual, Stack stack)
            {
                // Leaf values fall back to NUnit's own equality, so for example numeric types are
                // compared by NUnit's rules rather than by reference.
                if (CompareUsingConstraintFrom(Is.EqualTo(expected), actual, stack) != 0) {
                    return 1;
                }

                return 0;
            }

            /// <summary>
            /// Every leaf check ends here: the constraint is resolved and applied, and any failure
            /// is recorded with the current path.
            /// </summary>
            private int CompareUsingConstraintFrom(IResolveConstraint expected, object actual, Stack stack)
            {
                ConstraintResult expectedResult;
                try {
                    expectedResult = expected.Resolve().ApplyTo(actual);

                } catch (ArgumentException e) {
                    jsonComparerResult = new JsonExceptionComparerResult(e, stack);
                    return -1;
                }

                if (expectedResult.IsSuccess) {
                    return 0;
                } else {
                    // Keeps NUnit's own result, so its expected and actual description is written
                    // under the JSONPath line.
                    jsonComparerResult = new JsonConstraintComparerResult(expectedResult, stack);
                    return -1;
                }
            }
        }   // class JsonComparer

        #region JsonComparerResult

        /// <summary>
        /// Base for recorded differences: writes the JSONPath line, then the subclass's details.
        /// </summary>
        private abstract class JsonComparerResult
        {
            private readonly string jsonPath;

            protected abstract void WriteDifferencesTo(MessageWriter writer);

            protected JsonComparerResult(Stack stack)
            {
                // The path is built at construction because the caller pops the stack afterwards.
                this.jsonPath = CreatePathFrom(stack);
            }

            internal void WriteMessageTo(MessageWriter writer)
            {
                writer.WriteMessageLine("JSONPath: " + jsonPath);
                WriteDifferencesTo(writer);
            }

            private static string CreatePathFrom(Stack stack)
            {
                // Stack.ToArray returns the most recently pushed item first, so the loop runs
                // backwards to go from the root outwards.
                object[] objects = stack.ToArray();
                var buffer = new System.Text.StringBuilder();
                buffer.Append('$');
                // Non-string segments such as list indices become [i], keys containing a dot
                // become ['key'], and other keys become .key. Example: pushes "items", 2, "a.b"
                // give $.items[2]['a.b'].
                for (int i = objects.Length - 1; i >= 0; --i) {
                    object obj = objects[i];
                    string str = obj as string;
                    if (str == null) {
                        buffer.Append('[');
                        buffer.Append(obj);
                        buffer.Append(']');

                    } else if (str.IndexOf('.') != -1) {
                        buffer.Append("['");
                        buffer.Append(obj);
                        buffer.Append("']");

                    } else {
                        buffer.Append('.');
                        buffer.Append(obj);
                    }
                }

                return buffer.ToString();
            }
        }   // class JsonComparerResult

        private sealed class JsonConstraintComparerResult : JsonComparerResult
        {
            private readonly ConstraintResult constraintResult;

            internal JsonConstraintComparerResult(ConstraintResult constraintResult, Stack stack)
                : base(stack)
            {
                this.constraintResult = constraintResult;
            }

            protected override void WriteDifferencesTo(MessageWriter writer)
            {
                constraintResult.WriteMessageTo(writer);
            }
        }   // class JsonConstraintComparerResult

        private sealed class JsonExceptionComparerResult : JsonComparerResult
        {
            private readonly Exception exception;

            internal JsonExceptionComparerResult(Exception exception, Stack stack)
                : base(stack)
            {
                this.exception = exception;
            }

            protected override void WriteDifferencesTo(MessageWriter writer)
            {
                writer.WriteMessageLine(exception.Message);
            }
        }   // JsonExceptionComparerResult

        private sealed class JsonKeysComparerResult : JsonComparerResult
        {
            private readonly IList missingKeys;
            private readonly IList extraKeys;

            internal JsonKeysComparerResult(IList missingKeys, IList extraKeys, Stack stack)
                : base(stack)
            {
                this.missingKeys = missingKeys;
                this.extraKeys = extraKeys;
            }

            protected override void WriteDifferencesTo(MessageWriter writer)
            {
                writer.WriteMessageLine("Structure members are different.");
                if (missingKeys != null) {
                    // Each list is written only when at least one key was found, with its count
                    // and the keys in the order they were collected.
                    writer.WriteMessageLine("Missing ({0}): {1}", missingKeys.Count, Join(missingKeys));
                }
                if (extraKeys != null) {
                    writer.WriteMessageLine("Extra ({0}): {1}", extraKeys.Count, Join(extraKeys));
                }
            }

            /// <summary>
            /// Example: a list of x and y gives "&lt; x, y &gt;".
            /// </summary>
            private static string Join(IList list)
            {
                var buffer = new System.Text.StringBuilder();
                buffer.Append("< ");

                bool first = true;
                foreach (object obj in list) {
                    if (first) {
                        first = false;
                    } else {
                        buffer.Append(", ");
                    }
                    buffer.Append(obj);
                }

                buffer.Append(" >");

                return buffer.ToString();
            }
        }   // class JsonKeysComparerResult

        private sealed class JsonArrayCountComparerResult : JsonComparerResult
        {
            private readonly IList expected;
            private readonly IList actual;
            internal JsonArrayCountComparerResult(IList expected, IList actual, Stack stack)
                : base(stack)
            {
                this.expected = expected;
                this.actual = actual;
            }

            protected override void WriteDifferencesTo(MessageWriter writer)
            {
                writer.WriteMessageLine("Expected is array with {0} elements, actual is array with {1} elements", expected.Count, actual.Count);
            }
        }   // JsonArrayCountComparerResult
        #endregion  // #region JsonComparerResult

        private sealed class JsonConstraintResult : ConstraintResult
        {
            private readonly JsonConstraint constraint;

            internal JsonConstraintResult(JsonConstraint constraint, object actual, bool hasSucceeded)
                : base(constraint, actual, hasSucceeded)
            {
                this.constraint = constraint;
            }

            public override void WriteMessageTo(MessageWriter writer)
            {
                // A recorded comparer difference replaces the standard message; with none, such as
                // a top-level null mismatch, NUnit's default message is written.
                JsonComparerResult jsonComparerResult = constraint.JsonComparer.Result;
                if (jsonComparerResult != null) {
                    jsonComparerResult.WriteMessageTo(writer);
                } else {
                    base.WriteMessageTo(writer);
                }
            }
        }   // class JsonConstraintResult

        /// <summary>
        /// Returns a constraint that tests for comparing two anonymous structure
        /// represented by JSON string or a JSON bean.
        /// </summary>
        /// <param name="constraint">
        /// The <seealso cref="NUnit.Framework.Constraints.EqualConstraint"/> constraint object
        /// </param>
        /// <returns>
        /// A new constraint using the JSON compare.
        /// </returns>
        public static Constraint AsJson(this EqualConstraint constraint)
        {
            // With no writer settings, null is passed on to the JSON writer used for bean
            // conversion.
            return new JsonConstraint(constraint);
        }

        /// <summary>
        /// Returns a constraint that tests for comparing two anonymous structure
        /// represented by JSON string or a JSON bean.
        /// </summary>
        /// <param name="constraint">
        /// The <seealso cref="NUnit.Framework.Constraints.EqualConstraint"/> constraint object
        /// </param>
        /// <param name="writerSettings">
        /// The <seealso cref="EvvaVik.ZalriNia.Framework.Json.JsonWriterSettings"/>
        /// for applying serialize
        /// </param>
        /// <returns>
        /// A new constraint using the JSON compare.
        /// </returns>
        public static Constraint AsJson(this EqualConstraint constraint, JsonWriterSettings writerSettings)
        {
            return new JsonConstraint(constraint, writerSettings);
        }
    }
}
