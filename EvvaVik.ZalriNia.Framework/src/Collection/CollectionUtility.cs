/*
 * Static helpers for NameValueCollection objects, arrays and lists: order-insensitive XOR hash
 * codes, element-by-element equality over whole sequences or offset ranges, a predicate search,
 * array concatenation and element casting, plus two argument checks for untyped dictionary keys
 * and values. The NameValueCollection hash and comparison reuse the array overloads on the string
 * arrays that GetValues returns, so one set of rules covers the values in both places. The
 * equality methods treat two null inputs as equal and one null input as unequal. They compare
 * elements first by reference and then through the static object.Equals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Collection
{
    /// <summary>
    /// 表示对集合进行操作的静态（在 Visual Basic 中为共享）方法。
    /// </summary>
    public static class CollectionUtility
    {
        #region 哈希码操作

        /// <summary>
        /// 返回指定 NameValueCollection 对象的哈希代码。
        /// </summary>
        /// <param name="nameValueCollection">NameValueCollection 对象。</param>
        /// <returns>一个 32 位带符号整数哈希代码。</returns>
        public static int GetHashCode(NameValueCollection nameValueCollection)
        {
            // ReSharper disable PossibleNullReferenceException
            if (nameValueCollection == null || nameValueCollection.Count == 0)
            { return 0; }
            // Seeds with the pair count, then XORs in each key's hash and the hash of its value
            // array. Because XOR ignores order, the result does not depend on key order, and a
            // null key adds 0.
            var hashCode = nameValueCollection.Count;
            foreach (string key in nameValueCollection)
            {
                // GetValues returns a string array, so this call resolves to the generic array
                // overload below, which gives 0 for a null or empty array.
                hashCode ^= (key == null ? 0 : key.GetHashCode()) ^
                    GetHashCode(nameValueCollection.GetValues(key));
            }
            return hashCode;
            // ReSharper restore PossibleNullReferenceException
        }

        /// <summary>
        /// 返回指定数组的哈希代码。
        /// </summary>
        /// <typeparam name="T">数组的类型。</typeparam>
        /// <param name="array">一个数组。</param>
        /// <returns>一个 32 位带符号整数哈希代码。</returns>
        public static int GetHashCode<T>(T[] array)
        {
            // Null and empty arrays both hash to 0, so this value cannot tell them apart.
            var length = array == null ? 0 : array.Length;            
            if (length == 0)
            { return 0; }
            if (array.Rank != 1)
            {
                throw new ArgumentException(
                    Resources.Argument_RankMultiDimNotSupported,
                    "array");
            }
            // An Int32 hashes to its own value, so the seed is the length. Example for int[] {3,
            // 0, 5}: the seed is 3, XOR 3 gives 0, the 0 element equals default(int) and is
            // skipped, and XOR 5 gives 5. XOR is order-free and self-cancelling, so {1, 2} and {2,
            // 1} hash alike and {7, 7} hashes to 2.
            var hashCode = length.GetHashCode();
            for (int i = 0, count = array.Length; i < count; i++)
            {
                var item = array[i];
                // Elements equal to default(T), null for references and zero for numbers, are
                // skipped, which also keeps item.GetHashCode from being called on null. Equals
                // here is the static object.Equals, which boxes value types.
                if (!Equals(item, default(T))) { hashCode ^= item.GetHashCode(); }
            }
            return hashCode;
        }

        #endregion

        #region 比较操作

        /// <summary>
        /// 指定的两个 NameValueCollection 对象是否相等。
        /// </summary>
        /// <param name="nameValueCollection1">一个 NameValueCollection 对象。</param>
        /// <param name="nameValueCollection2">一个 NameValueCollection 对象。</param>
        /// <returns>如果两个数组相等，返回 true；否则，返回 false。</returns>
        public static bool Equals(
            NameValueCollection nameValueCollection1,
            NameValueCollection nameValueCollection2)
        { return Equals(nameValueCollection1, nameValueCollection2, false); }

        /// <summary>
        /// 指定的两个 NameValueCollection 对象是否相等。
        /// </summary>
        /// <param name="nameValueCollection1">一个 NameValueCollection 对象。</param>
        /// <param name="nameValueCollection2">一个 NameValueCollection 对象。</param>
        /// <param name="emptyAsNull">如果为 true，空的 NameValueCollection 对象视为 null；否则，视为对象。</param>
        /// <returns>如果两个数组相等，返回 true；否则，返回 false。</returns>
        public static bool Equals(
            NameValueCollection nameValueCollection1,
            NameValueCollection nameValueCollection2,
            bool emptyAsNull)
        {
            // The cast selects the static object.Equals rather than this overload. That method
            // returns true for the same reference or two nulls and otherwise defers to the first
            // collection's instance Equals.
            if (Equals((object) nameValueCollection1, nameValueCollection2)) { return true; }
            if (emptyAsNull)
            {
                // With emptyAsNull, each empty collection is replaced by null so that empty and
                // null compare equal. After both substitutions, a shared null means each side was
                // null or empty.
                if (nameValueCollection1 != null && nameValueCollection1.Count == 0)
                { nameValueCollection1 = null; }
                if (nameValueCollection2 != null && nameValueCollection2.Count == 0)
                { nameValueCollection2 = null; }
                if (ReferenceEquals(nameValueCollection1, nameValueCollection2))
                { return true; }
            }
            // From here on, one null side means inequality, including empty against null when
            // emptyAsNull is false.
            if (nameValueCollection1 == null || nameValueCollection2 == null)
            { return false; }
            // ReSharper disable PossibleNullReferenceException
            if (nameValueCollection1.Count != nameValueCollection2.Count)
            { return false; }
            // Counts already match, so each key of the first collection is looked up in the
            // second. A key absent from the second yields null from GetValues, which matches only
            // when the first also yields null for it, and value arrays are compared in order by
            // the array overload.
            foreach (var key in nameValueCollection1.AllKeys)
            {
                if (!Equals(nameValueCollection1.GetValues(key), nameValueCollection2.GetValues(key)))
                { return false; }
            }
            // ReSharper restore PossibleNullReferenceException
            return true;
        }

        /// <summary>
        /// 指定的两个数组是否相等。
        /// </summary>
        /// <typeparam name="T">数组的类型。</typeparam>
        /// <param name="array1">一个数组。</param>
        /// <param name="array2">一个数组。</param>
        /// <returns>如果两个数组相等，返回 true；否则，返回 false。</returns>
        public static bool Equals<T>(T[] array1, T[] array2)
        {
            // Two nulls are equal and exactly one null is unequal, before any member is touched.
            if (array1 == null && array2 == null) { return true; }
            if (array1 == null || array2 == null) { return false; }
            if (array1.Rank != 1)
            {
                throw new ArgumentException(
                    Resources.Argument_RankMultiDimNotSupported,
                    "array1");
            }
            if (array2.Rank != 1)
            {
                throw new ArgumentException(
                    Resources.Argument_RankMultiDimNotSupported,
                    "array2");
            }
            // Lengths must match before the loop so that every index is valid for both arrays.
            if (array1.Length != array2.Length) { return false; }
            for (int i = array1.Length, index = 0; index < i; index++)
            {
                T value1 = array1[index], value2 = array2[index];
                // ReferenceEquals handles two nulls and the same instance cheaply. Otherwise the
                // static object.Equals decides, boxing value types.
                if (!ReferenceEquals(value1, value2) && !Equals(value1, value2))
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// 比较两个数组的指定部分是否相等。
        /// </summary>
        /// <typeparam name="T">数组的类型。</typeparam>
        /// <param name="array1">一个数组。</param>
        /// <param name="offset1">用于 <paramref name="array1"/> 的字节偏移量。</param>
        /// <param name="array2">一个数组。</param>
        /// <param name="offset2">用于 <paramref name="array2"/> 的字节偏移量。</param>
        /// <param name="count">要比较的最大元素数。</param>
        /// <returns>如果两个数组的指定部分相等，返回 true；否则，返回 false。</returns>
        public static bool Equals<T>(T[] array1, int offset1, T[] array2, int offset2, int count)
        {
            // Null handling matches the whole-array overload, and the offsets and count are not
            // checked when either array is null.
            if (array1 == null && array2 == null) { return true; }
            if (array1 == null || array2 == null) { return false; }
            if (array1.Rank != 1)
            {
                throw new ArgumentException(
                    Resources.Argument_RankMultiDimNotSupported,
                    "array1");
            }
            if (array2.Rank != 1)
            {
                throw new ArgumentException(
                    Resources.Argument_RankMultiDimNotSupported,
                    "array2");
            }
            // Each range is clipped to what remains after its offset, and the two clipped lengths
            // must agree. Example: array1 of length 5 with offset1 3 and count 4 gives 2, and
            // array2 of length 10 with offset2 0 gives 4, so the result is false even if the first
            // two elements match. A count of 0 gives two zero lengths and returns true.
            var length1 = Math.Min(array1.Length - offset1, count);
            var length2 = Math.Min(array2.Length - offset2, count);
            if (length1 != length2) { return false; }
            for (int i = 0; i < length1; i++)
            {
                // The offsets are value parameters, so advancing them here does not affect the
                // caller.
                T value1 = array1[offset1++], value2 = array2[offset2++];
                if (!ReferenceEquals(value1, value2) && !Equals(value1, value2)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// 指定的两个列表是否相等。
        /// </summary>
        /// <typeparam name="T">列表的类型。</typeparam>
        /// <param name="list1">一个列表。</param>
        /// <param name="list2">一个列表。</param>
        /// <returns>如果两个列表相等，返回 true；否则，返回 false。</returns>
        public static bool Equals<T>(IList<T> list1, IList<T> list2)
        {
            if (list1 == null && list2 == null) { return true; }
            if (list1 == null || list2 == null) { return false; }
            // Lists of different sizes are unequal without comparing any elements.
            if (list1.Count != list2.Count) { return false; }
            for (int i = list1.Count, index = 0; index < i; index++)
            {
                T value1 = list1[index], value2 = list2[index];
                if (!ReferenceEquals(value1, value2) && !Equals(value1, value2))
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// 比较两个列表的指定部分是否相等。
        /// </summary>
        /// <typeparam name="T">列表的类型。</typeparam>
        /// <param name="list1">一个列表。</param>
        /// <param name="offset1">用于 <paramref name="list1"/> 的字节偏移量。</param>
        /// <param name="list2">一个列表。</param>
        /// <param name="offset2">用于 <paramref name="list2"/> 的字节偏移量。</param>
        /// <param name="count">要比较的最大元素数。</param>
        /// <returns>如果两个列表的指定部分相等，返回 true；否则，返回 false。</returns>
        public static bool Equals<T>(IList<T> list1, int offset1, IList<T> list2, int offset2, int count)
        {
            if (list1 == null && list2 == null) { return true; }
            if (list1 == null || list2 == null) { return false; }
            // Same clipping rule as the array range overload, using Count in place of Length. No
            // rank check applies to lists.
            var length1 = Math.Min(list1.Count - offset1, count);
            var length2 = Math.Min(list2.Count - offset2, count);
            if (length1 != length2) { return false; }
            for (int i = 0; i < length1; i++)
            {
                T value1 = list1[offset1++], value2 = list2[offset2++];
                if (!ReferenceEquals(value1, value2) && !Equals(value1, value2)) { return false; }
            }
            return true;
        }

        #endregion

        #region 集合操作

        /// <summary>
        /// 确定是否 <paramref name="enumerable"/> 的任何元素与指定的条件相匹配。
        /// </summary>
        /// <typeparam name="T">枚举项的类型。</typeparam>
        /// <param name="enumerable">要枚举的集合。</param>
        /// <param name="match">定义要搜索的条件的 System.Predicate&lt;T&gt; 委托。</param>
        /// <returns>如果 <paramref name="enumerable"/> 包含一个或多个与条件相匹配的元素，返回 true；否则，返回 false。</returns>
        public static bool Exists<T>(IEnumerable<T> enumerable, Predicate<T> match)
        {
            // Stops at the first element the predicate accepts. An empty sequence returns false
            // without ever calling the predicate.
            foreach (var item in enumerable)
            { if (match(item)) { return true; } }
            return false;
        }

        /// <summary>
        /// 串联两个数组。
        /// </summary>
        /// <typeparam name="T">数组的类型。</typeparam>
        /// <param name="array1">第一个数组。</param>
        /// <param name="array2">第二个数组。</param>
        /// <returns>包含 <paramref name="array1"/> 和 <paramref name="array2"/> 中的元素的数组；否则为 null。</returns>
        public static T[] Join<T>(T[] array1, T[] array2)
        {
            // When one side is null or empty, the other side is cloned, so the caller never
            // receives either input array itself. Two null inputs, or an empty first array with a
            // null second, return null.
            if (array1 == null || array1.Length == 0)
            { return array2 == null ? null : (T[]) array2.Clone(); }
            if (array2 == null || array2.Length == 0)
            { return (T[]) array1.Clone(); }
            var length = array1.Length + array2.Length;
            // Example: lengths 2 and 3 give a new array of length 5, with array1 at indexes 0 to 1
            // and array2 copied in from index 2.
            var joinedArray = (T[]) Array.CreateInstance(typeof(T), length);
            Array.Copy(array1, joinedArray, array1.Length);
            Array.Copy(array2, 0, joinedArray, array1.Length, array2.Length);
            return joinedArray;
        }

        /// <summary>
        /// 链接并转换数组中的所有元素。
        /// </summary>
        /// <typeparam name="TInput">源数组元素类型。</typeparam>
        /// <typeparam name="TOutput">目标数组元素类型。</typeparam>
        /// <param name="source">转换后的数组。</param>
        /// <returns>包含转换为目标类型的转换后的源数组元素；否则为 null。</returns>
        [SuppressMessage("Microsoft.Design",
            "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static TOutput[] CastAll<TInput, TOutput>(TInput[] source)
            where TOutput : TInput
        {
            if (source == null) { return null; }
            // Each element is cast down from TInput to TOutput. An element that is not a TOutput
            // throws InvalidCastException during the conversion, and a null source returns null
            // rather than an empty array.
            return Array.ConvertAll(source, input => (TOutput) input);
        }

        #endregion
        
        #region 对象初始化

        /// <summary>
        /// Checks an untyped key before it is used as a TKey. Null throws ArgumentNullException,
        /// and an object that is not a TKey throws ArgumentException naming the key and the
        /// expected type.
        /// </summary>
        internal static void VerifyDictionaryKey<TKey>(object key)
        {
            if (key == null) { throw new ArgumentNullException("key"); }
            if (!(key is TKey))
            {
                throw new ArgumentException(
                    Utility.Format(Resources.Argument_WrongType, key, typeof(TKey)), "key");
            }
        }

        /// <summary>
        /// Unlike a key, a null value passes when TValue is a reference type. A non-null value must
        /// be a TValue, and null is rejected for value types.
        /// </summary>
        internal static void VerifyDictionaryValue<TValue>(object value)
        {
            if (!(value is TValue || (value == null && !typeof(TValue).IsValueType)))
            {
                throw new ArgumentException(
                    Utility.Format(Resources.Argument_WrongType, value, typeof(TValue)), "value");
            }
        }
        #endregion

    }
}
