/*
 * Lazily splits a string on any of a set of separator characters. It can also return each
 * separator found as a one-character token between the pieces. Enumeration can be repeated, since
 * nothing changes after construction.
 */
using System;
using System.Collections.Generic;

namespace EvvaVik.ZalriNia.Framework
{
    public class StringTokenizer : IEnumerable<String>
    {
        private readonly String value;
        private readonly Char[] separator;
        private readonly Boolean containsSeparator;

        public StringTokenizer(String value, Char separator, Boolean containsSeparator)
            : this(value, new Char[] { separator }, containsSeparator)
        { }

        /// <summary>
        /// containsSeparator decides whether separators are yielded as tokens as well.
        /// </summary>
        public StringTokenizer(String value, Char[] separator, Boolean containsSeparator)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (separator == null)
                throw new ArgumentNullException("separator");
            if (separator.Length == 0)
                throw new ArgumentException(Properties.Resources.Argument_EmptyArray, "separator");

            this.value = value;
            this.separator = separator;
            this.containsSeparator = containsSeparator;
        }

        public IEnumerator<String> GetEnumerator()
        {
            Int32 currentIndex = 0;
            Int32 endIndex = value.Length;
            // An empty value yields nothing. A trailing separator produces no final empty token,
            // because the loop stops once currentIndex reaches the length.
            while (currentIndex < endIndex)
            {
                // Trace of "a,,b" with ',' and containsSeparator true: the output is "a", ",", "",
                // ",", "b". The empty token comes from adjacent separators.
                Int32 position = value.IndexOfAny(separator, currentIndex);
                if (position == -1)
                    position = endIndex;

                yield return value.Substring(currentIndex, position - currentIndex);

                if (containsSeparator && (position < endIndex))
                    yield return value.Substring(position, 1);

                // Skips exactly one separator, so each separator in a run starts a new, possibly
                // empty, token.
                currentIndex = position + 1;
            }
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
