/*
 * Builds Selenium web drivers for tests from app settings and runs test actions against them,
 * saving diagnostics when an action fails. The static constructor reads every setting once. It
 * resolves the driver type with its service type, options type and matching constructor, or, for
 * RemoteWebDriver, the capabilities and hub address. It then reads the timeouts, wait values and
 * output paths, so a bad setting surfaces as a type initialization failure on first use of the
 * class. CreateWebDriver turns that cached state into a new wrapped driver, creating a fresh
 * driver service on each call but reusing one options instance. Execute initializes a driver with
 * a base URI, runs the action and, on failure, traces the description, saves a screenshot and the
 * page source, and rethrows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Test.Properties;
using EvvaVik.ZalriNia.Framework.Text;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Chromium;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Safari;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Selenium WebDriverの管理クラス
    /// </summary>
    public static class SeleniumWebDriverManager
    {
        #region プライベート定数

        /// <summary>
        /// Names the driver type to load; when it is absent or empty, InternetExplorerDriver is
        /// used.
        /// </summary>
        private const string WebDriverAppSettingKey = "UnitTest.Selenium.WebDriver";
        /// <summary>
        /// Command timeout in milliseconds, passed to the driver constructor through
        /// TimeSpan.FromMilliseconds.
        /// </summary>
        private const string WebDriverCommandTimeoutAppSettingKey = "UnitTest.Selenium.WebDriver.CommandTimeout";

        /// <summary>
        /// Full path to the driver executable; it is split into directory and file name for
        /// CreateDefaultService.
        /// </summary>
        private const string WebDriverServicePathAppSettingKey = "UnitTest.Selenium.WebDriver.Service.Path";
        private const string WebDriverServiceTypeAppSettingKey = "UnitTest.Selenium.WebDriver.Service.Type";
        /// <summary>
        /// Prefix settings are matched case-insensitively and the text after the prefix becomes the
        /// member, preference or capability name, so the trailing dot is part of the required key.
        /// </summary>
        private const string WebDriverServicePropertiesPrefixAppSettingKey = "UnitTest.Selenium.WebDriver.Service.Properties.";

        private const string WebDriverOptionsTypeAppSettingKey = "UnitTest.Selenium.WebDriver.Options.Type";
        private const string WebDriverOptionsPropertiesPrefixAppSettingKey = "UnitTest.Selenium.WebDriver.Options.Properties.";
        private const string WebDriverOptionsPreferencesPrefixAppSettingKey = "UnitTest.Selenium.WebDriver.Options.Preferences.";
        /// <summary>
        /// For arguments only the setting value is passed on; the name after the prefix just keeps
        /// the keys distinct.
        /// </summary>
        private const string WebDriverOptionsArgumentsPrefixAppSettingKey = "UnitTest.Selenium.WebDriver.Options.Arguments.";

        private const string WebDriverCapabilitiesPrefixAppSettingKey = "UnitTest.Selenium.WebDriver.Capabilities.";

        private const string RemoteAddressAppSettingKey = "UnitTest.Selenium.WebDriver.RemoteAddress";

        private const string ImplicitlyTimeoutAppSettingKey = "UnitTest.Selenium.WebDriver.ImplicitlyTimeout";
        private const string PageLoadTimeoutAppSettingKey = "UnitTest.Selenium.WebDriver.PageLoadTimeout";
        private const string ScriptTimeoutAppSettingKey = "UnitTest.Selenium.WebDriver.ScriptTimeout";

        private const string WaitAfterClickAppSettingKey = "UnitTest.Selenium.WebDriver.WaitAfterClick";
        private const string WaitUntilTimeoutAppSettingKey = "UnitTest.Selenium.WebDriver.WaitUntilTimeout";

        private const string ScreenshotPathAppSettingKey = "UnitTest.Selenium.WebDriver.Screenshot.Path";

        private const string PageSourcePathAppSettingKey = "UnitTest.Selenium.WebDriver.PageSource.Path";

        /// <summary>
        /// These two flags are only read and exposed here; their effect lies with the callers of
        /// the public properties.
        /// </summary>
        private const string ActiveElementAlternateModeAppSettingKey = "UnitTest.Selenium.WebDriver.ActiveElementAlternateMode";
        private const string ElementTextForceTrimAppSettingKey = "UnitTest.Selenium.WebDriver.ElementTextForceTrim";

        private const string RemoteAddressDefaultValue = "http://127.0.0.1:4444/wd/hub";
        /// <summary>
        /// 60000 ms gives a 60 second command timeout when the setting is absent or blank.
        /// </summary>
        private const int CommandTimeoutDefaultValue = 60000;
        private const int WaitAfterClickDefaultValue = 0;
        /// <summary>
        /// 30000 ms becomes a 30 second WaitUntilTimeout through ConvertToTimeSpanWithMinValue.
        /// </summary>
        private const int WaitUntilTimeoutDefaultValue = 30000;
        private const bool ActiveElementAlternateModeDefaultValue = false;
        private const bool ElementTextForceTrimDefaultValue = false;

        #endregion

        #region プライベート静的フィールド

        /// <summary>
        /// Anchored at the end, so only a trailing "Driver" is replaced when the options type name
        /// is derived from the driver type name.
        /// </summary>
        private static readonly Regex DriverOptionsTypeNameRegex = new Regex("Driver$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Resolvers combined with + so that a "$" reference in a setting value can name another
        /// app setting, a date and time, an environment variable or a special folder.
        /// </summary>
        private static readonly VariableResolver VariableResolver = AppSettingsVariableResolver.Default
            + DateTimeVariableResolver.Default + EnvironmentVariableResolver.Default + SpecialFolderVariableResolver.Default;

        /// <summary>
        /// Directory of the assembly's CodeBase location; it replaces a screenshot or page source
        /// path that is configured but empty.
        /// </summary>
        private static readonly string ModuleDirectoryPath
            = Path.GetDirectoryName(new Uri(typeof(SeleniumWebDriverManager).Module.Assembly.CodeBase).LocalPath);

        /// <summary>
        /// <see cref="IWebDriver"/>型と<see cref="WebBrowserType"/>の情報。
        /// <para>Keyをキーとする、Valueを返すディクショナリ。</para>
        /// </summary>
        private static readonly ListDictionary WebDriverTypes = new ListDictionary
        {
            {typeof(InternetExplorerDriver), WebBrowserType.InternetExplorer},
            {typeof(FirefoxDriver), WebBrowserType.Firefox},
            {typeof(ChromeDriver), WebBrowserType.Chrome},
            {typeof(SafariDriver), WebBrowserType.Safari},
            {typeof(EdgeDriver), WebBrowserType.Edge},
            {typeof(ChromiumDriver), WebBrowserType.Chromium}
        };

        /// <summary>
        /// ブラウザー名の正規表現と<see cref="WebBrowserType"/>の情報。
        /// <para>Keyをキーとする、Valueを返すディクショナリ。</para>
        /// </summary>
        private static readonly ListDictionary WebBrowserNameRegexes = new ListDictionary
        {
            {new Regex("^\\s*(?:Internet\\s*Explorer|IE)\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled), WebBrowserType.InternetExplorer},
            {new Regex("^\\s*Firefox\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled), WebBrowserType.Firefox},
            {new Regex("^\\s*(?:Google\\s*)?Chrome\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled), WebBrowserType.Chrome},
            {new Regex("^\\s*Safari\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled), WebBrowserType.Safari},
            {new Regex("^\\s*Edge\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled), WebBrowserType.Edge},
            {new Regex("^\\s*Chromium\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled), WebBrowserType.Chromium}
        };

        /// <summary>
        /// Set only by the static constructor. WebDriverConstructor is null exactly when the
        /// configured type is RemoteWebDriver, and CreateWebDriver branches on that.
        /// </summary>
        private static readonly ConstructorInfo WebDriverConstructor;
        private static readonly Type WebDriverServiceType;
        /// <summary>
        /// One options instance built at startup and handed to every driver CreateWebDriver makes,
        /// so settings applied to it are shared by all of them.
        /// </summary>
        private static readonly DriverOptions WebDriverOptionsInstance;
        private static readonly ICapabilities WebDriverCapabilities;
        /// <summary>
        /// Only resolved for the remote case; stays null for local drivers.
        /// </summary>
        private static readonly Uri RemoteAddress;
        private static readonly int CommandTimeoutValue;
        /// <summary>
        /// Driver name and capabilities text, written to the trace only when an action fails.
        /// </summary>
        private static readonly string WebDriverDescription;
        private static readonly WebBrowserType WebBrowserTypeValue;
        /// <summary>
        /// Null means the setting was absent or blank, and then the driver's own timeout is left
        /// unchanged.
        /// </summary>
        private static readonly int? ImplicitlyTimeoutValue;
        private static readonly int? PageLoadTimeoutValue;
        private static readonly int? ScriptTimeoutValue;
        private static readonly int WaitAfterClickValue;
        private static readonly TimeSpan WaitUntilTimeoutValue;
        private static readonly string ScreenshotPathValue;
        private static readonly string PageSourcePathValue;
        private static readonly bool ActiveElementAlternateModeValue;
        private static readonly bool ElementTextForceTrimValue;

        #endregion

        #region プライベート静的メソッド

        /// <summary>
        /// Field order matters: InitializeWebDriverContext must run first because the remote
        /// address is only read when it found no local constructor.
        /// </summary>
        static SeleniumWebDriverManager()
        {
            InitializeWebDriverContext(out WebDriverConstructor, out WebDriverServiceType, out WebDriverOptionsInstance,
                out WebDriverCapabilities, out WebDriverDescription, out WebBrowserTypeValue);
            RemoteAddress = WebDriverConstructor == null ? GetWebDriverRemoteAddress() : null;
            CommandTimeoutValue = GetAppSettingInt32Value(WebDriverCommandTimeoutAppSettingKey) ?? CommandTimeoutDefaultValue;
            ImplicitlyTimeoutValue = GetAppSettingInt32Value(ImplicitlyTimeoutAppSettingKey);
            PageLoadTimeoutValue = GetAppSettingInt32Value(PageLoadTimeoutAppSettingKey);
            ScriptTimeoutValue = GetAppSettingInt32Value(ScriptTimeoutAppSettingKey);
            // Clamped so that a negative setting such as -200 becomes 0.
            WaitAfterClickValue = Math.Max(GetAppSettingInt32Value(WaitAfterClickAppSettingKey) ?? WaitAfterClickDefaultValue, 0);
            // A negative setting such as -1 becomes TimeSpan.MinValue rather than an exception
            // from TimeSpan.FromMilliseconds.
            WaitUntilTimeoutValue = ConvertToTimeSpanWithMinValue(GetAppSettingInt32Value(WaitUntilTimeoutAppSettingKey) ?? WaitUntilTimeoutDefaultValue);
            // An absent key yields null and disables screenshots in Execute, while a key present
            // with an empty value falls back to the module directory.
            ScreenshotPathValue = GetAppSettingValue(ScreenshotPathAppSettingKey);
            if (ScreenshotPathValue != null && ScreenshotPathValue.Length == 0)
            {
                ScreenshotPathValue = ModuleDirectoryPath;
            }
            // Same rule as the screenshot path: absent means no page source file, empty means the
            // module directory.
            PageSourcePathValue = GetAppSettingValue(PageSourcePathAppSettingKey);
            if (PageSourcePathValue != null && PageSourcePathValue.Length == 0)
            {
                PageSourcePathValue = ModuleDirectoryPath;
            }
            ActiveElementAlternateModeValue = GetAppSettingBooleanValue(ActiveElementAlternateModeAppSettingKey) ?? ActiveElementAlternateModeDefaultValue;
            ElementTextForceTrimValue = GetAppSettingBooleanValue(ElementTextForceTrimAppSettingKey) ?? ElementTextForceTrimDefaultValue;
        }

        /// <summary>
        /// Returns the raw setting, or its variable-expanded form when it contains "$". Null and
        /// empty values pass through unchanged, which lets callers tell an absent key from an empty
        /// one.
        /// </summary>
        private static string GetAppSettingValue(string settingKey)
        {
            var settingValue = ConfigurationLoader.AppSettings[settingKey];
            if (string.IsNullOrEmpty(settingValue))
            {
                return settingValue;
            }
            // Values without "$" skip expansion entirely.
            if (settingValue.IndexOf('$') == -1)
            {
                return settingValue;
            }
            try
            {
                string expanded;
                // If expansion reports failure, the unexpanded text is kept instead.
                return VariableString.Expand(settingValue, (VariableResolveDelegate)VariableResolver, out expanded) ? expanded : settingValue;
            }
            catch
            {
                // Any exception from expansion is swallowed and the raw value is returned, so a
                // malformed reference never stops startup here.
                return settingValue;
            }
        }

        /// <summary>
        /// Null for an absent, empty or whitespace-only setting. Otherwise it parses with the
        /// invariant culture, so " 1500 " gives 1500 while "1,500" or "1.5" throws
        /// ConfigurationErrorsException naming the key and the trimmed text.
        /// </summary>
        private static int? GetAppSettingInt32Value(string settingKey)
        {
            var settingValueString = GetAppSettingValue(settingKey);
            if (string.IsNullOrEmpty(settingValueString))
            {
                return null;
            }
            settingValueString = settingValueString.Trim();
            if (settingValueString.Length == 0)
            {
                return null;
            }
            int settingValue;
            if (!int.TryParse(settingValueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out settingValue))
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_AppSettingCannotConvertToInt32, settingKey, settingValueString));
            }
            return settingValue;
        }

        /// <summary>
        /// Null for an absent or blank setting. bool.TryParse accepts only "true" or "false" in any
        /// case, so "1" or "yes" throws ConfigurationErrorsException.
        /// </summary>
        private static bool? GetAppSettingBooleanValue(string settingKey)
        {
            var settingValueString = GetAppSettingValue(settingKey);
            if (string.IsNullOrEmpty(settingValueString))
            {
                return null;
            }
            settingValueString = settingValueString.Trim();
            if (settingValueString.Length == 0)
            {
                return null;
            }
            bool settingValue;
            if (!bool.TryParse(settingValueString, out settingValue))
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_AppSettingCannotConvertToBoolean, settingKey, settingValueString));
            }
            return settingValue;
        }

        /// <summary>
        /// Lazy iterator over all app settings whose key starts with the filter, ignoring case,
        /// yielding the key without the prefix and the expanded value. For example, with the
        /// arguments prefix, the key "...Options.Arguments.headless" yields ("headless", its
        /// value). Settings are read again on each enumeration and come back in configuration
        /// order.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetAppSettingsEnumerable(string filter)
        {
            var appSettings = ConfigurationLoader.AppSettings;
            foreach (string settingKey in appSettings)
            {
                if (settingKey.StartsWith(filter, StringComparison.OrdinalIgnoreCase))
                {
                    yield return new KeyValuePair<string, string>(settingKey.Substring(filter.Length), GetAppSettingValue(settingKey));
                }
            }
        }

        /// <summary>
        /// Works out everything CreateWebDriver needs from settings. The local branch resolves the
        /// service and options types, finds the (service, options, TimeSpan) constructor and builds
        /// options whose capabilities are then read back. The remote branch builds capabilities
        /// straight from the Capabilities settings and leaves the constructor and service type
        /// null.
        /// </summary>
        private static void InitializeWebDriverContext(out ConstructorInfo constructor,
            out Type driverServiceType, out DriverOptions driverOptions,
            out ICapabilities capabilities, out string description, out WebBrowserType webBrowserType)
        {
            string webDriverName;
            var webDriverType = GetWebDriverType(out webDriverName);
            description = "Driver = {" + webDriverName + "}";
            if (webDriverType != typeof(RemoteWebDriver))
            {
                driverServiceType = GetDriverServiceType(webDriverType);
                var driverOptionsType = GetDriverOptionsType(webDriverType);
                // GetConstructor requires these exact parameter types, so a service or options
                // type set in the config that differs from the constructor's declared types makes
                // the lookup fail.
                constructor = webDriverType.GetConstructor(new[] {driverServiceType, driverOptionsType, typeof(TimeSpan)});
                if (constructor == null)
                {
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                        Resources.ConfigurationErrors_Selenium_CannotFindWebDriverConstructor, webDriverName));
                }
                driverOptions = CreateDriverOptions(driverOptionsType);
                capabilities = driverOptions.ToCapabilities();
            }
            else
            {
                constructor = null;
                driverServiceType = null;
                driverOptions = null;
                // Capabilities come from settings here, so the browserName setting decides both
                // which options type is built below and the reported browser type.
                capabilities = CreateCapabilities();
                // Selenium 4 opens a remote session only with capabilities that its own options
                // build: those of the named browser's local driver, made from the same settings.
                var remoteBrowserType = DetectWebBrowserType(webDriverType, capabilities);
                // Each browser type appears only once in WebDriverTypes, so at most one options
                // instance is created. If the browser name matches nothing, driverOptions stays
                // null.
                foreach (DictionaryEntry pair in WebDriverTypes)
                {
                    if ((WebBrowserType)pair.Value == remoteBrowserType)
                    {
                        // GetDriverOptionsType still honours an explicit Options.Type setting,
                        // which then overrides the type derived from the matched driver.
                        driverOptions = CreateDriverOptions(GetDriverOptionsType((Type)pair.Key));
                    }
                }
            }
            // For local drivers the type match decides the result. Otherwise the browserName
            // capability is used.
            webBrowserType = DetectWebBrowserType(webDriverType, capabilities);
            description += " Capabilities = {" + capabilities + "}";
        }

        /// <summary>
        /// An empty setting selects InternetExplorerDriver. Any other name is loaded with
        /// Type.GetType, ignoring case and throwing when missing, so types outside the calling
        /// assembly and mscorlib need an assembly-qualified name.
        /// </summary>
        private static Type GetWebDriverType(out string webDriverName)
        {
            webDriverName = GetAppSettingValue(WebDriverAppSettingKey);
            Type webDriverType;
            if (string.IsNullOrEmpty(webDriverName))
            {
                webDriverType = typeof(InternetExplorerDriver);
                webDriverName = webDriverType.FullName;
                return webDriverType;
            }
            try
            {
                webDriverType = Type.GetType(webDriverName, true, true);
            }
            catch (Exception exception)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_WebDriverNotFound, webDriverName), exception);
            }
            // The type must derive from WebDriver; RemoteWebDriver passes, and CreateWebDriver
            // later casts to WebDriver.
            if (!typeof(WebDriver).IsAssignableFrom(webDriverType))
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_InvalidWebDriver, webDriverName));
            }
            return webDriverType;
        }

        /// <summary>
        /// With no setting, the service type name is the driver's full name plus "Service", looked
        /// up in the driver's own assembly; for example, OpenQA.Selenium.Chrome.ChromeDriver gives
        /// OpenQA.Selenium.Chrome.ChromeDriverService. Load failures are wrapped in
        /// ConfigurationErrorsException naming the type tried.
        /// </summary>
        private static Type GetDriverServiceType(Type webDriverType)
        {
            var driverServiceTypeName = GetAppSettingValue(WebDriverServiceTypeAppSettingKey);
            Type driverServiceType;
            try
            {
                if (string.IsNullOrEmpty(driverServiceTypeName))
                {
                    driverServiceTypeName = webDriverType.FullName + "Service";
                    // This early return skips the DriverService check below, which only applies to
                    // a type named in the config.
                    return webDriverType.Assembly.GetType(driverServiceTypeName, true, true);
                }
                driverServiceType = Type.GetType(driverServiceTypeName, true, true);
            }
            catch (Exception exception)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_DriverServiceNotFound, driverServiceTypeName), exception);
            }
            if (!typeof(DriverService).IsAssignableFrom(driverServiceType))
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_InvalidDriverService, driverServiceTypeName));
            }
            return driverServiceType;
        }

        /// <summary>
        /// With no setting, a trailing "Driver" in the driver's full name is replaced by "Options"
        /// and the result is looked up in the driver's assembly; for example,
        /// OpenQA.Selenium.Firefox.FirefoxDriver gives OpenQA.Selenium.Firefox.FirefoxOptions.
        /// </summary>
        private static Type GetDriverOptionsType(Type webDriverType)
        {
            var driverOptionsTypeName = GetAppSettingValue(WebDriverOptionsTypeAppSettingKey);
            Type driverOptionsType;
            try
            {
                if (string.IsNullOrEmpty(driverOptionsTypeName))
                {
                    driverOptionsTypeName = DriverOptionsTypeNameRegex.Replace(webDriverType.FullName ?? string.Empty, "Options");
                    // This early return skips the DriverOptions check below, which only applies to
                    // a type named in the config.
                    return webDriverType.Assembly.GetType(driverOptionsTypeName, true, true);
                }
                driverOptionsType = Type.GetType(driverOptionsTypeName, true, true);
            }
            catch (Exception exception)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_DriverOptionsNotFound, driverOptionsTypeName), exception);
            }
            if (!typeof(DriverOptions).IsAssignableFrom(driverOptionsType))
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_InvalidDriverOptions, driverOptionsTypeName));
            }
            return driverOptionsType;
        }

        /// <summary>
        /// Called once for each CreateWebDriver on a local driver, so every driver gets its own
        /// service. It calls the public static CreateDefaultService of the service type, then
        /// applies each Service.Properties setting by name.
        /// </summary>
        private static DriverService CreateDriverService(Type driverServiceType)
        {
            var driverServicePath = GetAppSettingValue(WebDriverServicePathAppSettingKey);
            Type[] arguments;
            object[] parameters;
            if (!string.IsNullOrEmpty(driverServicePath))
            {
                arguments = new[] {typeof(string), typeof(string)};
                // For example, "C:\drivers\chromedriver.exe" is passed as ("C:\drivers",
                // "chromedriver.exe").
                parameters = new object[] {Path.GetDirectoryName(driverServicePath), Path.GetFileName(driverServicePath)};
            }
            else
            {
                arguments = Type.EmptyTypes;
                parameters = null;
            }
            // The overload is chosen by the argument types above: (string, string) when a path is
            // set and the parameterless one otherwise.
            var methodInfo = driverServiceType.GetMethod("CreateDefaultService", BindingFlags.Static | BindingFlags.Public, null, arguments, null);
            if (methodInfo == null)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_CannotFindMethod, driverServiceType.FullName, "CreateDefaultService"));
            }
            DriverService driverService;
            try
            {
                // Reflection wraps a failure inside CreateDefaultService in an exception, and that
                // is rewrapped here with the type and method name.
                driverService = (DriverService)methodInfo.Invoke(null, parameters);
            }
            catch (Exception exception)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_CannotInvokeMethod, driverServiceType.FullName, "CreateDefaultService"), exception);
            }
            if (driverService == null)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_CannotCreateInstance, driverServiceType.FullName));
            }
            // Properties are set after the service exists and in configuration order; the first
            // failure stops the loop with the type, name and value in the message.
            foreach (var serviceProperty in GetAppSettingsEnumerable(WebDriverServicePropertiesPrefixAppSettingKey))
            {
                try
                {
                    MemberBinder.SetValue(driverService, serviceProperty.Key, serviceProperty.Value);
                }
                catch (Exception exception)
                {
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                        Resources.ConfigurationErrors_Selenium_CannotSetProperty, driverServiceType.FullName, serviceProperty.Key, serviceProperty.Value), exception);
                }
            }
            return driverService;
        }

        /// <summary>
        /// Builds an options instance through its public parameterless constructor and applies
        /// settings in a fixed order: properties, extra capabilities, preferences, then arguments.
        /// Steps whose method the options type lacks are skipped without error, so those settings
        /// are ignored for that browser.
        /// </summary>
        private static DriverOptions CreateDriverOptions(Type driverOptionsType)
        {
            var instanceConstructor = driverOptionsType.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (instanceConstructor == null)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_CannotFindConstructor, driverOptionsType.FullName));
            }
            DriverOptions driverOptions;
            try
            {
                driverOptions = (DriverOptions)instanceConstructor.Invoke(null);

            }
            catch (Exception exception)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_CannotInvokeConstructor, driverOptionsType.FullName), exception);
            }
            foreach (var driverOptionsProperty in GetAppSettingsEnumerable(WebDriverOptionsPropertiesPrefixAppSettingKey))
            {
                try
                {
                    MemberBinder.SetValue(driverOptions, driverOptionsProperty.Key, driverOptionsProperty.Value);
                }
                catch (Exception exception)
                {
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                        Resources.ConfigurationErrors_Selenium_CannotSetProperty, driverOptionsType.FullName, driverOptionsProperty.Key, driverOptionsProperty.Value), exception);
                }
            }
            // The presence of AddAdditionalOption gates the loop; values are added through it.
            var addAdditionalOptionMethod = driverOptions.GetType().GetMethod("AddAdditionalOption",
                BindingFlags.Instance | BindingFlags.Public, null, new[] {typeof(string), typeof(object)}, null);
            if (addAdditionalOptionMethod != null)
            {
                foreach (var driverOptionsCapability in GetAppSettingsEnumerable(WebDriverCapabilitiesPrefixAppSettingKey))
                {
                    // The options name their browser themselves; a remote driver's settings name it
                    // to choose the options.
                    if (string.Equals(driverOptionsCapability.Key, CapabilityType.BrowserName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    try
                    {
                        // NormalizeCapabilityValueFrom turns the string setting into the value
                        // that is stored. Only ArgumentException is converted to a configuration
                        // error here; other exceptions propagate unchanged.
                        driverOptions.AddAdditionalOption(driverOptionsCapability.Key,
                            SeleniumRemoteCapabilities.NormalizeCapabilityValueFrom(driverOptionsCapability.Key, driverOptionsCapability.Value));
                    }
                    catch (ArgumentException exception)
                    {
                        throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                            Resources.ConfigurationErrors_Selenium_CannotAddCapability, driverOptionsType.FullName, driverOptionsCapability.Key, driverOptionsCapability.Value), exception);
                    }
                }
            }
            // A (string, string) SetPreference is tried first, then a (string, object)
            // AddUserProfilePreference. Either way the value is passed as the setting's string.
            var setPreferenceMethod = driverOptions.GetType().GetMethod("SetPreference",
                BindingFlags.Instance | BindingFlags.Public, null, new[] {typeof(string), typeof(string)}, null);
            if (setPreferenceMethod == null)
            {
                setPreferenceMethod = driverOptions.GetType().GetMethod("AddUserProfilePreference",
                    BindingFlags.Instance | BindingFlags.Public, null, new[] {typeof(string), typeof(object)}, null);
            }
            if (setPreferenceMethod != null)
            {
                foreach (var driverOptionsPreference in GetAppSettingsEnumerable(WebDriverOptionsPreferencesPrefixAppSettingKey))
                {
                    try
                    {
                        // Invoke wraps exceptions from the target method, and any such failure is
                        // rewrapped with the preference name and value.
                        setPreferenceMethod.Invoke(driverOptions, new object[] { driverOptionsPreference.Key, driverOptionsPreference.Value });
                    }
                    catch (Exception exception)
                    {
                        throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                            Resources.ConfigurationErrors_Selenium_CannotSetPreference, driverOptionsType.FullName, driverOptionsPreference.Key, driverOptionsPreference.Value), exception);
                    }
                }
            }
            // Arguments are added in configuration order; only the value is passed, for example
            // "--headless".
            var addArgumentMethod = driverOptions.GetType().GetMethod("AddArgument",
                BindingFlags.Instance | BindingFlags.Public, null, new[] {typeof(string)}, null);
            if (addArgumentMethod != null)
            {
                foreach (var driverOptionsArgument in GetAppSettingsEnumerable(WebDriverOptionsArgumentsPrefixAppSettingKey))
                {
                    try
                    {
                        addArgumentMethod.Invoke(driverOptions, new object[] { driverOptionsArgument.Value });
                    }
                    catch (Exception exception)
                    {
                        throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                            Resources.ConfigurationErrors_Selenium_CannotAddArgument, driverOptionsType.FullName, driverOptionsArgument.Value), exception);
                    }
                }
            }
            return driverOptions;
        }

        /// <summary>
        /// Remote capabilities are built from the Capabilities settings alone, including
        /// browserName, which CreateDriverOptions skips.
        /// </summary>
        private static ICapabilities CreateCapabilities()
        {
            return SeleniumRemoteCapabilities.Create(GetAppSettingsEnumerable(WebDriverCapabilitiesPrefixAppSettingKey));
        }

        /// <summary>
        /// Resolves the browser type first from the driver's type hierarchy and then from the
        /// browserName capability; anything else yields Unknown.
        /// </summary>
        private static WebBrowserType DetectWebBrowserType(Type webDriverType, ICapabilities capabilities)
        {
            foreach (DictionaryEntry pair in WebDriverTypes)
            {
                // The configured type matches an entry that is the same type or a base of it.
                // Entries are tried in insertion order, and ChromiumDriver, the base of ChromeDriver
                // and EdgeDriver, sits last, so only other Chromium drivers resolve to Chromium.
                if (((Type)pair.Key).IsAssignableFrom(webDriverType))
                {
                    return (WebBrowserType)pair.Value;
                }
            }
            // A non-string browserName capability is treated like an absent one.
            var browserName = capabilities.GetCapability(CapabilityType.BrowserName) as string;
            if (!string.IsNullOrEmpty(browserName))
            {
                // The name regexes ignore case and surrounding spaces, so " google chrome " gives
                // Chrome, while "MicrosoftEdge" matches no entry and yields Unknown.
                foreach (DictionaryEntry pair in WebBrowserNameRegexes)
                {
                    if (((Regex)pair.Key).IsMatch(browserName))
                    {
                        return (WebBrowserType)pair.Value;
                    }
                }
            }
            return WebBrowserType.Unknown;
        }

        /// <summary>
        /// An absent or empty setting uses the default local hub address. A string that Uri cannot
        /// parse, such as a relative path, becomes a ConfigurationErrorsException that keeps the
        /// original exception.
        /// </summary>
        private static Uri GetWebDriverRemoteAddress()
        {
            var remoteAddressString = GetAppSettingValue(RemoteAddressAppSettingKey);
            if (string.IsNullOrEmpty(remoteAddressString))
            {
                return new Uri(RemoteAddressDefaultValue);
            }
            try
            {
                return new Uri(remoteAddressString);
            }
            catch (Exception exception)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture,
                    Resources.ConfigurationErrors_Selenium_InvalidRemoteAddress, remoteAddressString), exception);
            }
        }

        /// <summary>
        /// Negative input maps to TimeSpan.MinValue and anything else to milliseconds, so -1 gives
        /// MinValue and 1500 gives 1.5 seconds.
        /// </summary>
        private static TimeSpan ConvertToTimeSpanWithMinValue(int milliseconds)
        {
            return milliseconds < 0 ? TimeSpan.MinValue : TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// A null value leaves the driver's timeout untouched instead of resetting it.
        /// </summary>
        private static void SetTimeout(Action<TimeSpan> action, int? milliseconds)
        {
            if (milliseconds == null)
            {
                return;
            }
            action(ConvertToTimeSpanWithMinValue((int)milliseconds));
        }

        #endregion

        #region パブリック静的プロパティ

        /// <summary>
        /// Gets the web browser type.
        /// </summary>
        public static WebBrowserType WebBrowserType
        {
            get
            {
                return WebBrowserTypeValue;
            }
        }

        /// <summary>
        /// Gets the duration to wait (after clicking).
        /// </summary>
        public static int WaitAfterClick
        {
            // Never negative; the static constructor clamps the setting at zero.
            get
            {
                return WaitAfterClickValue;
            }
        }

        /// <summary>
        /// Gets the timeout value for the wait until.
        /// </summary>
        public static TimeSpan WaitUntilTimeout
        {
            // TimeSpan.MinValue when the setting was negative.
            get
            {
                return WaitUntilTimeoutValue;
            }
        }

        /// <summary>
        /// Gets the path to the screenshot.
        /// </summary>
        public static string ScreenshotPath
        {
            // Null when the screenshot setting is absent, and then Execute saves no screenshot.
            get
            {
                return ScreenshotPathValue;
            }
        }

        /// <summary>
        /// Gets the path to the page source.
        /// </summary>
        public static string PageSourcePath
        {
            get
            {
                return PageSourcePathValue;
            }
        }

        /// <summary>
        /// Gets an alternate mode in which the active element acquisition is different.
        /// </summary>
        public static bool ActiveElementAlternateMode
        {
            get
            {
                return ActiveElementAlternateModeValue;
            }
        }

        /// <summary>
        /// Gets a mandatory trim mode in the retrieval of element text.
        /// </summary>
        public static bool ElementTextForceTrim
        {
            get
            {
                return ElementTextForceTrimValue;
            }
        }

        #endregion

        #region パブリック静的メソッド

        /// <summary>
        /// Executes the specified action against the base URI.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="action">The <see cref="SeleniumWebDriverAction"/> to perform.</param>
        [SuppressMessage("ReSharper", "CatchAllClause", Justification = "OK.")]
        [SuppressMessage("ReSharper", "ThrowingSystemException", Justification = "OK.")]
        public static void Execute(Uri baseUri, SeleniumWebDriverAction action)
        {
            // The using block disposes the driver even when the action throws.
            using (var webDriver = CreateWebDriver())
            {
                Execute(webDriver, baseUri, action);
            }
        }

        /// <summary>
        /// Executes the specified action against the base URI.
        /// </summary>
        /// <param name="webDriver">The web driver.</param>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="action">The <see cref="SeleniumWebDriverAction"/> to perform.</param>
        [SuppressMessage("ReSharper", "ThrowingSystemException", Justification = "OK.")]
        [SuppressMessage("ReSharper", "CatchAllClause", Justification = "OK.")]
        public static void Execute(this SeleniumWebDriver webDriver, Uri baseUri, SeleniumWebDriverAction action)
        {
            // Initialize runs outside the try, so a failure there skips the diagnostics below.
            webDriver.Initialize(baseUri);
            try
            {
                // Any exception from the action leads to tracing, a screenshot and the page source
                // before it is rethrown.
                action(webDriver);
            }
            catch (Exception)
            {
                Trace.WriteLine(WebDriverDescription);
                if (!string.IsNullOrEmpty(ScreenshotPathValue))
                {
                    try
                    {
                        // A failed capture is only traced, so it cannot hide the action's
                        // exception.
                        var screenshot = webDriver.GetScreenshot();
                        screenshot.SaveAsFile(Utility.GetTestOutputFilePath(ScreenshotPathValue, "{0}.png"));
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, Resources.Log_Selenium_CannotTakeSnapshot, exception));
                    }
                }
                if (!string.IsNullOrEmpty(PageSourcePathValue))
                {
                    try
                    {
                        var pageSource = webDriver.PageSource;
                        // FileMode.Create overwrites an existing file at the computed path, and
                        // the writer uses the encoding detected from the page source text.
                        using (var stream = new FileStream(Utility.GetTestOutputFilePath(PageSourcePathValue, "{0}.html"), FileMode.Create, FileAccess.Write, FileShare.Read))
                        using (var writer = new StreamWriter(stream, Utility.DetectHtmlEncoding(pageSource)))
                        {
                            writer.Write(pageSource);
                        }
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, Resources.Log_Selenium_CannotSavePageSource, exception));
                    }
                }
                // A bare throw rethrows the action's original exception with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Creates the web driver.
        /// </summary>
        [SuppressMessage("ReSharper", "ExceptionNotDocumented", Justification = "OK.")]
        public static SeleniumWebDriver CreateWebDriver()
        {
            // Each call makes a new driver; the caller owns it and must dispose the returned
            // wrapper.
            WebDriver webDriver;
            if (WebDriverConstructor != null)
            {
                // Local driver: a new service, the shared options instance and the command
                // timeout, passed in the constructor's parameter order.
                webDriver = (WebDriver)WebDriverConstructor.Invoke(new object[] {
                    CreateDriverService(WebDriverServiceType),
                    WebDriverOptionsInstance,
                    TimeSpan.FromMilliseconds(CommandTimeoutValue)
                });
            }
            else
            {
                // Remote driver: capabilities come from the options chosen for the configured
                // browser name, not from the raw capabilities built at startup.
                webDriver = new RemoteWebDriver(RemoteAddress, WebDriverOptionsInstance.ToCapabilities(), TimeSpan.FromMilliseconds(CommandTimeoutValue));
            }
            // The timeouts object is only fetched when at least one timeout is configured; each
            // null value is then skipped individually.
            if (ImplicitlyTimeoutValue != null || PageLoadTimeoutValue != null || ScriptTimeoutValue != null)
            {
                var timeouts = webDriver.Manage().Timeouts();
                SetTimeout((timeSpan) => { timeouts.ImplicitWait = timeSpan; }, ImplicitlyTimeoutValue);
                SetTimeout((timeSpan) => { timeouts.PageLoad = timeSpan; }, PageLoadTimeoutValue);
                SetTimeout((timeSpan) => { timeouts.AsynchronousJavaScript = timeSpan; }, ScriptTimeoutValue);
            }
            return new SeleniumWebDriver(webDriver);
        }

        /// <summary>
        /// Sets the implicit wait to zero, but only when a nonzero implicit timeout was configured,
        /// since otherwise there is nothing to clear. ResetImplicitlyWait restores it afterwards.
        /// </summary>
        internal static void ClearImplicitlyWaitIfSet(IWebDriver webDriver)
        {
            if (ImplicitlyTimeoutValue == null || ImplicitlyTimeoutValue == 0)
            {
                return;
            }
            webDriver.Manage().Timeouts().ImplicitWait = TimeSpan.Zero;
        }

        /// <summary>
        /// Restores the configured implicit wait after ClearImplicitlyWaitIfSet. With no setting
        /// nothing changes, and a negative setting applies TimeSpan.MinValue.
        /// </summary>
        internal static void ResetImplicitlyWait(IWebDriver webDriver)
        {
            SetTimeout(timeSpan => { webDriver.Manage().Timeouts().ImplicitWait = timeSpan; }, ImplicitlyTimeoutValue);
        }

        #endregion
    }
}
