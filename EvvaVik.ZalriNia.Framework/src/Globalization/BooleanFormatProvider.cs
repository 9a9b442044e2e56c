/*
 * Lets composite formatting render bool arguments as "1"/"0" or as caller-chosen words, while
 * other arguments go to an optional base provider. GetFormat hands out one shared BooleanFormatter
 * for ICustomFormatter requests and forwards other requests to the base provider. The formatter
 * then reads the true/false words from the BooleanFormatProvider passed to it, so it keeps no
 * state of its own.
 */
#region Using Directive

using System;

#endregion

namespace EvvaVik.ZalriNia.Framework.Globalization
{
    /// <summary>
    /// 表示布尔值格式提供程序。
    /// </summary>
    public class BooleanFormatProvider : IFormatProvider
    {
        private readonly string trueValue;
        private readonly string falseValue;
        /// <summary>
        /// May be null. In that case non-bool IFormattable arguments get a null provider, and
        /// GetFormat answers only ICustomFormatter.
        /// </summary>
        private readonly IFormatProvider baseFormatProvider;

        /// <summary>
        /// 初始化 <see cref="BooleanFormatProvider"/> 类的新实例。
        /// </summary>
        /// <param name="trueValue">当值为 <c>true</c> 时返回的字符串。</param>
        /// <param name="falseValue">当值为 <c>false</c> 时返回的字符串。</param>
        public BooleanFormatProvider(string trueValue, string falseValue)
            : this(trueValue, falseValue, null)
        {
        }

        /// <summary>
        /// 初始化 <see cref="BooleanFormatProvider"/> 类的新实例。
        /// </summary>
        /// <param name="trueValue">当值为 <c>true</c> 时返回的字符串。</param>
        /// <param name="falseValue">当值为 <c>false</c> 时返回的字符串。</param>
        /// <param name="baseFormatProvider">一个 <see cref="IFormatProvider"/>，该实例将基于此实例进行格式化操作。</param>
        public BooleanFormatProvider(string trueValue, string falseValue, IFormatProvider baseFormatProvider)
        {
            this.trueValue = trueValue;
            this.falseValue = falseValue;
            this.baseFormatProvider = baseFormatProvider;
        }

        /// <summary>
        /// 返回指定类型的格式化程序的对象。
        /// </summary>
        /// <param name="formatType">格式化程序类型。</param>
        /// <returns><see cref="IFormatProvider"/>、<see cref="ICustomFormatter"/>或<c>null</c>。</returns>
        public object GetFormat(Type formatType)
        {
            // Composite formatting asks for ICustomFormatter first and then calls it with this
            // provider, which is how the formatter finds the strings.
            if (formatType == typeof(ICustomFormatter))
                return BooleanFormatter.Default;

            if (this.baseFormatProvider != null)
            {
                object format = this.baseFormatProvider.GetFormat(formatType);
                
                // Format-info objects such as a culture's number or date settings are providers
                // themselves and are returned as they are.
                IFormatProvider provider = format as IFormatProvider;
                if (provider != null)
                    return provider;

                ICustomFormatter formatter = format as ICustomFormatter;
                // A base custom formatter is wrapped so it receives the base provider rather than
                // this one.
                if (formatter != null)
                    return new WrappedFormatter(this.baseFormatProvider, formatter);
            }

            // With no base provider, or a base answer of neither kind, the result is null.
            return null;
        }

        private sealed class BooleanFormatter : ICustomFormatter
        {
            internal static readonly BooleanFormatter Default = new BooleanFormatter();

            private BooleanFormatter()
            {}

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                // A null argument becomes an empty string, whatever the format.
                if (arg == null)
                    return string.Empty;

                // When called with any other provider, every argument, bools included, falls back
                // to ToString().
                BooleanFormatProvider provider = formatProvider as BooleanFormatProvider;
                if (provider != null)
                {
                    // Booleans use this provider's rules; other IFormattable values use the base
                    // provider, or the current culture when there is none, and everything else uses ToString().
                    if (arg is bool)
                    {
                        return Format(format, (bool) arg, provider);
                    }

                    IFormattable formattableArg = arg as IFormattable;
                    if (formattableArg != null)
                        return formattableArg.ToString(format, provider.baseFormatProvider);
                }

                return arg.ToString();
            }

            private static string Format(string format, bool value, BooleanFormatProvider formatProvider)
            {
                // A null format counts as empty. With provider("yes", "no"), "{0:S}" on true gives
                // "yes", "{0:D}" on false gives "0", and "{0}" on true gives "True".
                switch ((format ?? string.Empty))
                {
                    case "G":
                    case "g":
                    case "":
                        return value.ToString();
                    case "D":
                    case "d":
                        return value ? "1" : "0";
                    case "S":
                    case "s":
                        string returnString = value ? formatProvider.trueValue : formatProvider.falseValue;
                        // If the word for that value is null, the result is an empty string.
                        return (returnString ?? string.Empty);
                    default:
                        // Any other specifier, such as "X" or "G2", throws FormatException.
                        throw new FormatException(Properties.Resources.Format_BadFormatSpecifier);
                }
            }
        }

        private sealed class WrappedFormatter : ICustomFormatter
        {
            private readonly IFormatProvider baseFormatProvider;
            private readonly ICustomFormatter customFormatter;

            internal WrappedFormatter(IFormatProvider baseFormatProvider, ICustomFormatter customFormatter)
            {
                this.baseFormatProvider = baseFormatProvider;
                this.customFormatter = customFormatter;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                // The provider passed in by the caller is ignored, and the base provider is used
                // instead.
                return this.customFormatter.Format(format, arg, this.baseFormatProvider);
            }
        }
    }
}
