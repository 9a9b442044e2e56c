/*
 * Abstract base for test web servers. It resolves the target application's host, port, virtual
 * path, deploy path and logger redirect name, and builds the base URI that tests send requests to.
 * Most settings are looked up first in AppSettings, then in Utility.Configuration, and then fall
 * back to a default. Subclasses supply Request and Restart and release their resources in
 * Dispose(bool), which both Close and IDisposable.Dispose reach. Dump writes a response's status,
 * headers and text body to Trace so failed requests can be diagnosed.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using EvvaVik.ZalriNia.Framework.Test.Properties;
using EvvaVik.ZalriNia.Framework.Web.Hosting;

namespace EvvaVik.ZalriNia.Framework.Test
{
    public abstract class WebServer : IDisposable
    {
        private const string WebApplicationNameTestSettingKey = "UnitTest.WebApplication.Name";
        private const string WebApplicationHostTestOrAppSettingKey = "UnitTest.WebApplication.Host";
        private const string WebApplicationPortTestOrAppSettingKey = "UnitTest.WebApplication.Port";
        private const int WebApplicationPortSettingDefault = 80;
        private const string WebApplicationVirtualPathTestOrAppSettingKey = "UnitTest.WebApplication.VirtualPath";
        private const string WebApplicationVirtualPathSettingDefault = "/";
        private const string WebApplicationDeployPathAppSettingKey = "UnitTest.WebApplication.DeployPath";
        private const string WebApplicationLoggerRedirectNameTestOrAppSettingKey = "UnitTest.WebApplication.LoggerRedirectName";
        
        /// <summary>
        /// A configured deploy path is accepted only if this file exists directly inside it.
        /// </summary>
        private const string DeployPathCheckFile = "Web.config";

        private static readonly string ModuleDirectoryPath;
        private static readonly Regex BasePathRegex;

        /// <summary>
        /// Filled by BaseUri on first access, so later setting values or Port overrides no longer
        /// change the URI.
        /// </summary>
        private Uri baseUri;

        static WebServer()
        {
            // CodeBase is a file URI; LocalPath turns it into a file system path, whose directory
            // is kept.
            ModuleDirectoryPath = Path.GetDirectoryName(new Uri(typeof(WebServer).Module.Assembly.CodeBase).LocalPath);
            // Captures everything before the first folder whose name ends in "Test"; for
            // "C:\src\Web.Test\bin" the path group is "C:\src", for "/src/Web.Test/bin" it is "/src".
            BasePathRegex = new Regex(@"^(?<path>.*)[\\/][^\\/]+Test(?:[\\/]|$)", RegexOptions.Compiled);
        }

        public virtual Uri BaseUri
        {
            get
            {
                return this.baseUri ?? (this.baseUri = new Uri(
                    string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}{3}", Scheme, Host, Port, VirtualPath)));
            }
        }

        protected static string Scheme
        {
            get { return Uri.UriSchemeHttp; }
        }

        protected static string Host
        {
            get 
            { 
                // The ?? operator keeps an empty string from either source as a set value. Port
                // works differently: an empty value there falls back to the default.
                return ConfigurationManager.AppSettings[WebApplicationHostTestOrAppSettingKey]
                    ?? Utility.Configuration[WebApplicationHostTestOrAppSettingKey]
                    ?? IPAddress.Loopback.ToString(); 
            }
        }

        protected static string VirtualPath
        {
            get 
            { 
                // The value is placed right after the port in BaseUri, so it must begin with "/".
                return ConfigurationManager.AppSettings[WebApplicationVirtualPathTestOrAppSettingKey]
                    ?? Utility.Configuration[WebApplicationVirtualPathTestOrAppSettingKey]
                    ?? WebApplicationVirtualPathSettingDefault; 
            }
        }

        protected static string DeployPath
        {
            get
            {
                // Only AppSettings is consulted for this key, and an existing path is returned
                // exactly as configured.
                string settingValue = ConfigurationManager.AppSettings[WebApplicationDeployPathAppSettingKey];
                if (settingValue != null)
                {
                    if (!File.Exists(Path.Combine(settingValue, DeployPathCheckFile)))
                    {
                        throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ConfigurationErrors_WebServer_InvalidDeployPath, settingValue));
                    }

                    return settingValue;
                }

                // 暫定: テストプロジェクトではなく、対応する本体のプロジェクトに対してテストを行う。
                Match match = BasePathRegex.Match(ModuleDirectoryPath);
                // The path group is greedy, so the last folder ending in Test wins:
                // C:\a.Test\src\Web.Test\bin gives C:\a.Test\src. The match is case-sensitive and
                // needs at least one character before Test, so folders named just Test, or ending
                // in lowercase test, do not match.
                if (!match.Success)
                {
                    throw new ConfigurationErrorsException(Resources.ConfigurationErrors_WebServer_CannotResolveDeployPath);
                }

                string webApplicationName = Utility.Configuration[WebApplicationNameTestSettingKey];
                if (webApplicationName == null)
                {
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ConfigurationErrors_TestSettings_NotFound, WebApplicationNameTestSettingKey));
                }

                // For example, path C:\src with the name Web gives C:\src\Web. Unlike the
                // configured branch, this result is not checked for Web.config.
                return Path.Combine(match.Groups["path"].Value, webApplicationName);
            }
        }

        protected static string LoggerRedirectName
        {
            get
            {
                // Returns null when neither source has the key, and InMemoryWebServer then passes
                // no AppDomain data.
                return ConfigurationManager.AppSettings[WebApplicationLoggerRedirectNameTestOrAppSettingKey]
                    ?? Utility.Configuration[WebApplicationLoggerRedirectNameTestOrAppSettingKey];
            }
        }

        protected virtual int Port
        {
            get 
            {
                string settingValue = ConfigurationManager.AppSettings[WebApplicationPortTestOrAppSettingKey]
                    ?? Utility.Configuration[WebApplicationPortTestOrAppSettingKey];
                
                // A missing or empty value gives 80, and "8080" gives 8080. A value that
                // int.TryParse rejects throws with the key and the value.
                if (!string.IsNullOrEmpty(settingValue))
                {
                    int actualValue;
                    if (int.TryParse(settingValue, out actualValue))
                    {
                        return actualValue;
                    }

                    throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ConfigurationErrors_InvalidValue, WebApplicationPortTestOrAppSettingKey, settingValue));
                }

                return WebApplicationPortSettingDefault;
            }
        }

        /// <summary>
        /// GeneralWebServer's start check disposes the response it gets back from this method.
        /// </summary>
        public abstract HttpWebResponse Request(HttpWebRequest request);
        public abstract void Restart();

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification="OK, Call 'Dispose(true)'.")]
        public void Close()
        {
            // Dispose(true) is the single cleanup path. IDisposable.Dispose is implemented
            // explicitly and forwards here, so a using block behaves the same as Close.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "OK, Use 'Close'.")]
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification="OK, Call 'Close'.")]
        void IDisposable.Dispose()
        {
            this.Close();
        }

        protected static void Dump(WebResponse response)
        {
            Trace.WriteLine("--- Response ---");
            Trace.Indent();
            // The outer finally undoes Trace.Indent on every path, including the early return for
            // a missing stream. The inner catch writes any exception to Trace, so dumping never
            // throws to the caller.
            try
            {
                try
                {
                    HttpWebResponse httpWebResponse = response as HttpWebResponse;

                    Trace.WriteLine(response.ResponseUri);

                    if (httpWebResponse != null)
                    {
                        // Example output: HTTP/1.1 NotFound Not Found, because StatusCode prints
                        // by its enum name.
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "HTTP/{0}.{1} {2} {3}",
                            httpWebResponse.ProtocolVersion.Major, httpWebResponse.ProtocolVersion.Minor,
                            httpWebResponse.StatusCode, httpWebResponse.StatusDescription));
                    }

                    // A header key can carry several values; GetValues returns them separately,
                    // one key=value line each.
                    foreach (string key in response.Headers)
                    {
                        foreach (string value in response.Headers.GetValues(key))
                        {
                            Trace.WriteLine(key + "=" + value);
                        }
                    }

                    if (response.ContentLength != 0L && httpWebResponse != null 
                        && httpWebResponse.ContentType.StartsWith("text/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Trace.WriteLine(string.Empty);

                        string characterSet = httpWebResponse.CharacterSet;

                        Stream actualResponseStream = httpWebResponse.GetResponseStream();
                        if (actualResponseStream == null)
                        {
                            return;
                        }

                        // The declared charset chooses the encoding, and without one
                        // StreamReader's default applies. An unknown charset name makes
                        // GetEncoding throw, which the catch below traces. Disposing the reader
                        // also closes the response stream.
                        using (var reader = !string.IsNullOrEmpty(characterSet) ? new StreamReader(actualResponseStream, Encoding.GetEncoding(characterSet)) : new StreamReader(actualResponseStream))
                        {
                            Trace.WriteLine(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
            finally
            {
                Trace.Unindent();
            }
        }

        /// <summary>
        /// Empty here; overrides release their resources when disposing is true, and Close calls it
        /// with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
