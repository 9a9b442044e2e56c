/*
 * Holds mutable options for JSON output, and each property wraps a plain field. The string options
 * fall back to a default while unset, so assigning null restores that default.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Json {
    public class JsonWriterSettings {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IFormatProvider formatProvider = CultureInfo.InvariantCulture;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool yamlCompatibility;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool bigNumericToString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string dateTimeFormatWithTimeZone;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string dateTimeFormatWithoutTimeZone;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string indent;

        public JsonWriterSettings() {}

        public IFormatProvider FormatProvider {
            get { return this.formatProvider; }
            set { this.formatProvider = value; }
        }
        public bool YamlCompatibility {
            get { return yamlCompatibility; }
            set { yamlCompatibility = value; }
        }
        public bool BigNumericToString {
            get { return bigNumericToString; }
            set { bigNumericToString = value; }
        }
        public string DateTimeFormatWithTimeZone {
            // Only null falls back to the resource default, so an assigned empty string is
            // returned as an empty format.
            get { return dateTimeFormatWithTimeZone ?? Resources.JsonWriterSettings_DateTimeFormatWithTimeZone; }
            set { dateTimeFormatWithTimeZone = value; }
        }
        public string DateTimeFormatWithoutTimeZone {
            get { return dateTimeFormatWithoutTimeZone ?? Resources.JsonWriterSettings_DateTimeFormatWithoutTimeZone; }
            set { dateTimeFormatWithoutTimeZone = value; }
        }
        public string Indent {
            // An unset or null indent reads as the empty string, so callers never get null.
            get { return indent ?? string.Empty; }
            set { indent = value; }
        }
    }
}
