namespace EvvaVik.ZalriNia.Framework.Data {
    using System.Collections.Generic;
    using System.Diagnostics;
    using EvvaVik.ZalriNia.Framework.Collection;

    /// <summary>
    /// Represents the dictionary of the <see cref="ConnectionSetting" />.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class ConnectionSettingDictionary : ReadOnlyDictionary<string, ConnectionSetting> {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSettingDictionary" /> class.
        /// </summary>
        /// <param name="dictionary">
        /// A <see cref="IDictionary{TKey,TValue}" /> object that stores the <see cref="ConnectionSetting" /> values.
        /// </param>
        internal ConnectionSettingDictionary(IDictionary<string, ConnectionSetting> dictionary) : base(dictionary) {
        }
    }
}
