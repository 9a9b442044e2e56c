namespace EvvaVik.ZalriNia.Framework
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// Helpers shared by the whole core library.
    /// </summary>
    internal static class Utility
    {
        internal static string Format(string format, [Localizable(false)]params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Casts an argument to <typeparamref name="T"/>; null passes, any other type is refused.
        /// </summary>
        internal static T EnsureArgumentType<T>(object value, string paramName)
        {
            if (value == null || value is T)
                return (T)value;

            throw new ArgumentException(Format(Resources.Argument_InvalidType, value.GetType().FullName, typeof(T).FullName), paramName);
        }

        /// <summary>
        /// Returns <paramref name="path"/> as "scheme:rest" with the canonical spelling of
        /// <paramref name="scheme"/>, adding the scheme when the path has none.
        /// </summary>
        internal static string NormalizeScheme(string scheme, string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            string prefix = scheme + ":";
            if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(prefix.Length);

            return prefix + path;
        }

        /// <summary>
        /// Parses text typed in the current culture, or the invariant-culture text that the type
        /// validators make of non-string values.
        /// </summary>
        internal static DateTime ParseDateTime(string value)
        {
            DateTime result;
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
                return result;
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }
    }
}
