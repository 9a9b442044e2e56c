using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web.Configuration;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Text;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    /// <summary>Provides operations on configurations.</summary>
    public static class ConfigurationLoader {
        // Constant.
        public const string SectionGroup = "evvavik.zalrinia";
        /// <summary>
        /// Section path of the site settings, which InitializeAppSettings merges under the plain
        /// appSettings.
        /// </summary>
        public const string SiteSettingsSectionName = SectionGroup + "/siteSettings";

        /// <summary>
        /// Resolvers are combined in this order; each one claims only its own namespace, and a
        /// command is handed on to the next resolver when it is not claimed.
        /// </summary>
        private static readonly VariableResolver VariableResolver =
            AppSettingsVariableResolver.Default +
            Text.DateTimeVariableResolver.Default +
            Text.EnvironmentVariableResolver.Default +
            Text.SpecialFolderVariableResolver.Default;

        /// <summary>Gets the AppSettings of the current application.</summary>
        /// <remarks>
        /// The <see cref="NameValueCollection"/> provides instance members only.
        /// Any change (assignment, removal) doesn't affect the configuration file.
        /// </remarks>
        public static NameValueCollection AppSettings {
            // The collection is built once per AppDomain, so later changes to the configuration
            // file are not picked up until restart.
            get { return AppSettingsInstance; }
        }

        /// <summary>Gets the ConnectionStrings of the current application.</summary>
        public static ConnectionStringSettingsCollection ConnectionStrings {
            get {
                // Web hosts read connection strings through WebConfigurationManager so the
                // web.config hierarchy applies; every other host uses the application config file.
                RuntimeEnvironmentType runtimeEnvironmentType = RuntimeEnvironment.Type;
                if (runtimeEnvironmentType == RuntimeEnvironmentType.Web)
                    return WebConfigurationManager.ConnectionStrings;
                return ConfigurationManager.ConnectionStrings;
            }
        }

        /// <summary>Resolves the variable string.</summary>
        /// <param name="variableString">
        /// <para>A <see cref="VariableString"/> to be resolved.</para>
        /// <para>If this parameter is <c>null</c> or empty, variable resolution is not performed.</para>
        /// </param>
        /// <returns>
        /// <para>A <see cref="string"/> that is the result of expansion of the variable string.</para>
        /// <para>If <paramref name="variableString"/> is empty or a variable is not found, empty string.</para>
        /// <para>If <paramref name="variableString"/> is <c>null</c>, <c>null</c>.</para>
        /// </returns>
        public static string ResolveValue(VariableString variableString) {
            return ResolveValue(variableString, null, null);
        }
        /// <inheritdoc cref="ResolveValue(VariableString)"/>
        /// <param name="culture"><inheritdoc cref="VariableString.Expand(VariableResolveDelegate, CultureInfo, CultureInfo)" path="/param[@name='culture']"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="culture"/> is <c>null</c>.</exception>
        public static string ResolveValue(VariableString variableString, CultureInfo culture) {
            return ResolveValue(variableString, culture, null);
        }
        /// <inheritdoc cref="ResolveValue(VariableString)"/>
        /// <param name="culture"><inheritdoc cref="VariableString.Expand(VariableResolveDelegate, CultureInfo, CultureInfo)" path="/param[@name='culture']"/></param>
        /// <param name="uiCulture"><inheritdoc cref="VariableString.Expand(VariableResolveDelegate, CultureInfo, CultureInfo)" path="/param[@name='uiCulture']"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="culture"/> or <paramref name="uiCulture"/> is <c>null</c>.</exception>
        public static string ResolveValue(VariableString variableString, CultureInfo culture, CultureInfo uiCulture) {
            // A null VariableString yields null, as documented, before any expansion is attempted.
            if (variableString == null) return null;
            string value;
            variableString.Expand(VariableResolver, culture, uiCulture, out value);
            return value;
        }

        /// <inheritdoc cref="ResolveValue(VariableString)"/>
        /// <param name="variableString">
        /// <para>The variable string to be resolved.</para>
        /// <para>If this parameter is <c>null</c> or empty, variable resolution is not performed.</para>
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static string ResolveValue(string variableString) {
            return ResolveValue(variableString, null, null);
        }
        /// <inheritdoc cref="ResolveValue(string)"/>
        /// <param name="culture"><inheritdoc cref="VariableString.Expand(VariableResolveDelegate, CultureInfo, CultureInfo)" path="/param[@name='culture']"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="culture"/> is <c>null</c>.</exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static string ResolveValue(string variableString, CultureInfo culture) {
            return ResolveValue(variableString, culture, null);
        }
        /// <inheritdoc cref="ResolveValue(string)"/>
        /// <param name="culture"><inheritdoc cref="VariableString.Expand(VariableResolveDelegate, CultureInfo, CultureInfo)" path="/param[@name='culture']"/></param>
        /// <param name="uiCulture"><inheritdoc cref="VariableString.Expand(VariableResolveDelegate, CultureInfo, CultureInfo)" path="/param[@name='uiCulture']"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="culture"/> or <paramref name="uiCulture"/> is <c>null</c>.</exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static string ResolveValue(string variableString, CultureInfo culture, CultureInfo uiCulture) {
            // Null and empty strings are returned unchanged, so null stays null and empty stays
            // empty.
            if (string.IsNullOrEmpty(variableString))
                return variableString;
            string value;
            new VariableString(variableString).Expand(VariableResolver, culture, uiCulture, out value);
            return value;
        }

        /// <summary>Resolves the variable string of a file or directory path.</summary>
        /// <param name="section">The <see cref="ConfigurationSection"/> object.</param>
        /// <param name="variableString"><inheritdoc cref="ResolveValue(VariableString)" path="/param[@name='variableString']"/></param>
        /// <returns><inheritdoc cref="ResolveValue(VariableString)" path="/returns"/></returns>
        /// <inheritdoc cref="ResolvePath(ConfigurationSection, ConfigurationElement, VariableString)"/>
        public static string ResolvePath(ConfigurationSection section, VariableString variableString) {
            return ResolvePath(section, section, variableString);
        }
        /// <summary>Resolves the variable string of a file or directory path.</summary>
        /// <param name="section">The <see cref="ConfigurationSection"/> object.</param>
        /// <param name="element">The <see cref="ConfigurationElement"/> object.</param>
        /// <param name="variableString"><inheritdoc cref="ResolveValue(VariableString)" path="/param[@name='variableString']"/></param>
        /// <returns>
        /// <para>A <see cref="string"/> that represents the file or directory path.</para>
        /// <para>If <paramref name="variableString"/> is empty or a variable is not found, empty string.</para>
        /// <para>If <paramref name="variableString"/> is <c>null</c>, <c>null</c>.</para>
        /// </returns>
        /// <remarks>
        /// This method calculates the value of relative paths based on the configuration file of the supplied <paramref name="section"/>.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException"><paramref name="section"/> or <paramref name="element"/> is <c>null</c>.</exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static string ResolvePath(ConfigurationSection section, ConfigurationElement element, VariableString variableString) {
            if (section == null) throw new ArgumentNullException("section");
            if (element == null) throw new ArgumentNullException("element");
            // Null is checked only after the section and element checks, so a null section still
            // throws even when there is nothing to resolve.
            if (variableString == null) return null;
            string value = ResolveValue(variableString);
            // An empty expansion result is returned as is rather than combined into a path, which
            // would otherwise yield the config directory itself.
            if (string.IsNullOrEmpty(value))
                return value;
            // Relative paths are resolved against the file that declared the element, so a value
            // in an external configSource file is relative to that file.
            return IOUtility.CreatePath(GetElementSource(section, element), value);
        }

        /// <summary>Resolves the variable string of a file or directory path.</summary>
        /// <param name="section">The <see cref="ConfigurationSection"/> object.</param>
        /// <param name="variableString"><inheritdoc cref="ResolveValue(string)" path="/param[@name='variableString']"/></param>
        /// <returns><inheritdoc cref="ResolveValue(VariableString)" path="/returns"/></returns>
        /// <inheritdoc cref="ResolvePath(ConfigurationSection, ConfigurationElement, string)"/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static string ResolvePath(ConfigurationSection section, string variableString) {
            return ResolvePath(section, section, variableString);
        }
        /// <summary>Resolves the variable string of a file or directory path.</summary>
        /// <param name="section">The <see cref="ConfigurationSection"/> object.</param>
        /// <param name="element">The <see cref="ConfigurationElement"/> object.</param>
        /// <param name="variableString"><inheritdoc cref="ResolveValue(string)" path="/param[@name='variableString']"/></param>
        /// <returns>
        /// <para>A <see cref="string"/> that represents the file or directory path.</para>
        /// <para>If <paramref name="variableString"/> is empty or a variable is not found, empty string.</para>
        /// <para>If <paramref name="variableString"/> is <c>null</c>, <c>null</c>.</para>
        /// </returns>
        /// <remarks>
        /// This method calculates the value of relative paths based on the configuration file of the supplied <paramref name="section"/>.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException"><paramref name="section"/> or <paramref name="element"/> is <c>null</c>.</exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public static string ResolvePath(ConfigurationSection section, ConfigurationElement element, string variableString) {
            if (section == null) throw new ArgumentNullException("section");
            if (element == null) throw new ArgumentNullException("element");
            // Unlike the VariableString overload there is no separate null check; ResolveValue
            // already returns null for null input.
            string value = ResolveValue(variableString);
            if (string.IsNullOrEmpty(value))
                return value;
            return IOUtility.CreatePath(GetElementSource(section, element), value);
        }

        /// <summary>Gets the instance of the <typeparamref name="T"/> type with the specified <paramref name="sectionName"/> from the configuration.</summary>
        /// <param name="sectionName">The name of a configuration file section.</param>
        /// <returns>The instance of the <typeparamref name="T"/> type.</returns>
        /// <exception cref="ConfigurationErrorsException">
        /// <para>The specified <paramref name="sectionName"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para>The configuration file does not have the specified <paramref name="sectionName"/>.</para>
        /// <para>- or -</para>
        /// <para>The section of the specified <paramref name="sectionName"/> is not <typeparamref name="T"/>.</para>
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T GetSection<T>(string sectionName) where T : new() {
            return GetSection<T>(sectionName, true);
        }
        /// <summary>Gets the instance of the <typeparamref name="T"/> type with the specified <paramref name="sectionName"/> from the configuration.</summary>
        /// <param name="sectionName">The name of a configuration file section.</param>
        /// <param name="throwOnError">
        /// <para>The value indicating whether to throw an exception of the <see cref="ConfigurationErrorsException"/> type when there is no specified section.</para>
        /// <para>If <c>true</c>, an exception is thrown.</para>
        /// <para>If <c>false</c>, this method retruns the default instance of the <typeparamref name="T"/> type.</para>
        /// </param>
        /// <returns>The instance of the <typeparamref name="T"/> type.</returns>
        /// <exception cref="ConfigurationErrorsException">
        /// <para>The specified <paramref name="sectionName"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para>The configuration file does not have the specified <paramref name="sectionName"/>
        /// and the specified <paramref name="throwOnError"/> parameter is <c>true</c>.</para>
        /// <para>- or -</para>
        /// <para>The section of the specified <paramref name="sectionName"/> is not <typeparamref name="T"/>.</para>
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T GetSection<T>(string sectionName, bool throwOnError) where T : new() {
            Type instanceType = typeof(T);
            object section = GetSectionObject(sectionName);
            // A null result means the section is absent from the configuration.
            if (section == null) {
                // Creates the default instance if the application runs on the Designer.
                if (RuntimeEnvironment.Type == RuntimeEnvironmentType.Designer) {
                    // For value types default(T) is already a usable instance, so only reference
                    // types need the new() constraint to build one.
                    if ((object)default(T) != null)
                        return default(T);
                    return new T();
                }
                // When throwOnError is false the result is default(T), which is null for reference
                // types, unlike the designer path.
                if (throwOnError)
                    throw new ConfigurationErrorsException(
                        Utility.Format(Resources.SectionNotFound_ConfigurationLoader, sectionName, Environment.CommandLine));
                return default(T);
            }
            // A section of the wrong type always throws, whatever throwOnError says.
            if (!instanceType.IsInstanceOfType(section))
                throw new ConfigurationErrorsException(
                    Utility.Format(Resources.InvalidSectionType_ConfigurationLoader, sectionName, instanceType.FullName));
            return (T) section;
        }
        private static object GetSectionObject(string sectionName) {
            RuntimeEnvironmentType runtimeEnvironmentType = RuntimeEnvironment.Type;
            // Web hosts read the section at the application root path "/", not at a request's
            // virtual path.
            if (runtimeEnvironmentType == RuntimeEnvironmentType.Web)
                return WebConfigurationManager.GetSection(sectionName, "/");
            return ConfigurationManager.GetSection(sectionName);
        }

        /// <summary>
        /// Must stay declared after VariableResolver and rely on nothing declared later, because
        /// static fields initialize in textual order.
        /// </summary>
        private static readonly NameValueCollection AppSettingsInstance = InitializeAppSettings();
        private static NameValueCollection InitializeAppSettings() {
            NameValueCollection result = new NameValueCollection();
            // The cast throws if the siteSettings section exists but is not a NameValueCollection.
            NameValueCollection section = (NameValueCollection) GetSectionObject(SiteSettingsSectionName);
            NameValueCollection defaultSection;
            RuntimeEnvironmentType runtimeEnvironmentType = RuntimeEnvironment.Type;
            if (runtimeEnvironmentType == RuntimeEnvironmentType.Web)
                defaultSection = WebConfigurationManager.AppSettings;
            else
                defaultSection = ConfigurationManager.AppSettings;
            // Site settings are added first so that plain appSettings can override them below.
            if (section != null)
                result.Add(section);
            foreach (string key in defaultSection.Keys) {
                // Removing before adding replaces the value; Add alone would append, giving a
                // comma-joined value such as "a,b" for a duplicate key.
                if (result[key] != null)
                    result.Remove(key);
                result.Add(key, defaultSection[key]);
            }
            return result;
        }
        private static string GetElementSource(ConfigurationSection section, ConfigurationElement element) {
            // Under NUnit, or where the element names no source (always so under Mono), the source
            // path is rebuilt from the test directory, or else the running configuration file's
            // directory, plus the section's configSource, or app.config when the section is inline.
            string baseDirectoryPath = GetNUnitTestAssemblyDirectoryPath();
            if (baseDirectoryPath == null) {
                if (!string.IsNullOrEmpty(element.ElementInformation.Source))
                    return element.ElementInformation.Source;
                baseDirectoryPath = Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            }
            string sourcePath = section.SectionInformation.ConfigSource;
            return Path.Combine(baseDirectoryPath, string.IsNullOrEmpty(sourcePath) ? "app.config" : sourcePath);
        }
        private static string GetNUnitTestAssemblyDirectoryPath() {
            // Bugfix for NUnit.
            // GetElementSource returns an unintended value, if a test assembly runs with NUnit, because NUnit loads the test assembly with the LoadFrom method.
            // For this, we provide this method.
            Assembly nunitAssembly = FindLoadedAssembly("nunit.framework");
            if (nunitAssembly == null) return null;
            Type nunitContextType = nunitAssembly.GetType("NUnit.Framework.TestContext", false);
            if (nunitContextType == null) return null;
            // Every lookup uses reflection and returns null at the first missing piece, so this
            // library needs no reference to NUnit and works when it is absent or differs.
            PropertyInfo currentContext = nunitContextType.GetProperty("CurrentContext", nunitContextType, Type.EmptyTypes);
            if (currentContext == null) return null;
            object instance = currentContext.GetValue(null);
            if (instance == null) return null;
            PropertyInfo directory = nunitContextType.GetProperty("TestDirectory", typeof(string), Type.EmptyTypes);
            if (directory == null) return null;
            return directory.GetValue(instance) as string;
        }
        private static Assembly FindLoadedAssembly(string name) {
            // Only assemblies already loaded into the current domain are searched; nothing is
            // loaded here.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                    return assembly;
            return null;
        }
    }
}
