using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Text;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    /// <summary>Represents a <see cref="VariableResolver"/> accessing the config file's AppSetttings.</summary>
    /// <remarks>
    /// <para>The variable string has the following syntax.</para>
    /// <code>%AppSettings:SettingsName%</code>
    /// <para>To embed <c>%</c> in the string, use <c>%%</c>.</para>
    /// </remarks>
    [DebuggerDisplay(@"\{{Name}\}")]
    public class AppSettingsVariableResolver : VariableResolver {
        // Constant.
        public const string DefaultNamespace = "appSettings";

        /// <summary>Initializes with the specified <paramref name="namespace"/>.</summary>
        /// <param name="namespace">
        /// <para>The namespace.</para>
        /// <para>If this parameter is <c>null</c>, <see cref="DefaultNamespace"/> is used.</para>
        /// </param>
        public AppSettingsVariableResolver(string @namespace) : base(@namespace) {}
        /// <summary>
        /// The parameterless constructor binds to the appSettings namespace and backs the static
        /// Default instance.
        /// </summary>
        protected AppSettingsVariableResolver() : this(DefaultNamespace) {}

        // { VariableResolver
        /// <summary>Gets the value of the specified variable <paramref name="command"/>.</summary>
        /// <param name="command"><inheritdoc/></param>
        /// <param name="defaultValue"><inheritdoc/></param>
        /// <param name="culture"><inheritdoc/></param>
        /// <param name="uiCulture"><inheritdoc/></param>
        /// <param name="value"><inheritdoc/></param>
        /// <returns><inheritdoc/></returns>
        protected override bool TryGetValue(string command, string defaultValue,
            CultureInfo culture, CultureInfo uiCulture, ref string value)
        {
            // A command is claimed only when it parses and its namespace matches this resolver's
            // namespace ignoring case, so other resolvers in a chain get a chance at it.
            string ns, key;
            if (!Parse(command, out ns, out key) || !string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase))
                return false;
            // A missing key is still treated as resolved, yielding defaultValue, so later
            // resolvers never see an unknown AppSettings key. Lookup goes through the merged
            // collection, so siteSettings entries are visible too.
            value = ConfigurationLoader.AppSettings[key] ?? defaultValue;
            return true;
        }
        // } VariableResolver

        /// <summary>Default instance.</summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly AppSettingsVariableResolver Default = new AppSettingsVariableResolver();
    }
}
