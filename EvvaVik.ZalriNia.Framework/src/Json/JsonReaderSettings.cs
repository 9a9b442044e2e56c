/*
 * Holds reader options with no validation: Culture starts as the invariant culture and accepts any
 * value, null included, and FloatValueType starts at its type's default value until set.
 */
using System.Diagnostics;
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Json
{
    public class JsonReaderSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private JsonFloatValueType floatValueType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CultureInfo culture = CultureInfo.InvariantCulture;

        public CultureInfo Culture
        {
            get
            {
                return culture;
            }
            set
            {
                culture = value;
            }
        }

        public JsonFloatValueType FloatValueType
        {
            get
            {
                return floatValueType;
            }
            set
            {
                floatValueType = value;
            }
        }
    }
}
