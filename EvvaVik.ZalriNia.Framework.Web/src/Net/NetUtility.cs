using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.Net
{
    /// <summary>
    /// Helpers for URLs and URL paths.
    /// </summary>
    public static class NetUtility
    {
        /// <summary>
        /// Percent-encodes the UTF-8 bytes of every character outside ASCII and leaves ASCII as
        /// it is, so "Server/1.0 β" becomes "Server/1.0 %CE%B2".
        /// </summary>
        public static string UrlEncodeMultiByte(string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder(value.Length);
            for (int index = 0; index < value.Length; index++)
            {
                char c = value[index];
                if (c < 0x80)
                {
                    builder.Append(c);
                    continue;
                }
                // A surrogate pair is encoded as the one character it stands for.
                int length = char.IsHighSurrogate(c) && index + 1 < value.Length && char.IsLowSurrogate(value[index + 1]) ? 2 : 1;
                foreach (byte b in Encoding.UTF8.GetBytes(value.Substring(index, length)))
                {
                    builder.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
                index += length - 1;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits the path at each '/', from the last one to the first, into the part before the
        /// slash and the part after it: "/a/b/c" yields ("/a/b", "c"), ("/a", "b/c") and
        /// ("", "a/b/c").
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetSplitPathEnumerable(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            return GetSplitPathEnumerableImpl(path);
        }

        private static IEnumerable<KeyValuePair<string, string>> GetSplitPathEnumerableImpl(string path)
        {
            for (int index = path.LastIndexOf('/'); index != -1; index = index == 0 ? -1 : path.LastIndexOf('/', index - 1))
            {
                yield return new KeyValuePair<string, string>(path.Substring(0, index), path.Substring(index + 1));
            }
        }
    }
}
