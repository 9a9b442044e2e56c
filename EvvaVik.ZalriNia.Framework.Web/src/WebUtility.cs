/*
 * Static helpers for ASP.NET pages: HTML encoding, extending the script timeout, looking up page
 * titles, applying output-cache profiles, finding controls and building query-string URLs.
 * GetPageTitle normalizes the URL and checks a dictionary keyed by culture under a reader lock. On
 * a miss, ResolvePageTitle compiles the page and reads its title outside the lock, and the result
 * is stored under a writer lock. Some members reach private framework members by reflection:
 * Page._titleToBeSet and HttpException.WebEventCode. When those members are not found, the helpers
 * return an empty string or -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Web.Management;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Text;
using EvvaVik.ZalriNia.Framework.Threading;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using EvvaVik.ZalriNia.Framework.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web
{
	public static class WebUtility
	{
		/// <summary>
		/// Used when the app setting is absent, empty or not an integer.
		/// </summary>
		private const int TitleCacheLockTimeoutDefault = 30000;
		private const string LockTimeoutSettingName = "EvvaVik.ZalriNia.Framework.Web.Title.LockTimeout";
		/// <summary>
		/// Matches an ordinary space or a no-break space (U+00A0). Each one is replaced by a single
		/// &amp;nbsp;.
		/// </summary>
		private static readonly Regex SpaceCharsRegex = new Regex(@"[ \u00A0]", RegexOptions.Compiled);
		/// <summary>
		/// Matches a newline together with any carriage returns before it, so "\n", "\r\n" and
		/// "\r\r\n" each become one break tag. A lone "\r" is not matched.
		/// </summary>
		private static readonly Regex LineEndRegex = new Regex(@"[\r]*[\n]", RegexOptions.Compiled);
		/// <summary>
		/// Matches the last dot and everything after it to the end. For example, "dir/page.aspx"
		/// becomes "dir/page" and "archive.tar.gz" becomes "archive.tar".
		/// </summary>
		private static readonly Regex PathExtensionRegex = new Regex(@"\.[^.]*$", RegexOptions.Compiled);
		/// <summary>
		/// GetPageTitle treats a null here as no title support and returns an empty string.
		/// </summary>
		private static readonly FieldInfo TitleFieldInfo = MemberFinder.GetField(typeof(System.Web.UI.Page), "_titleToBeSet", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, typeof(string));
		/// <summary>
		/// Must stay above TitleCacheLock, because static field initializers run in textual order
		/// and the lock is created with this value.
		/// </summary>
		private static readonly int TitleCacheLockTimeout = InitializeTitleCacheLockTimeout();
		/// <summary>
		/// Keys have the form "culture/uiCulture/url". Entries are added only under TitleCacheLock
		/// and stay until ClearTitleCache empties the whole dictionary.
		/// </summary>
		private static readonly IDictionary<string, string> TitleCache = new Dictionary<string, string>();
		private static readonly IReaderWriterLock TitleCacheLock = ThreadingUtility.CreateReaderWriterLock(typeof(WebUtility) + ".Title", TitleCacheLockTimeout, TitleCacheLockTimeout, false);
		private static readonly PropertyInfo HttpExceptionWebEventCodePropertyInfo = typeof(HttpException).GetProperty("WebEventCode", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, typeof(int), Type.EmptyTypes, null);
		/// <summary>
		/// Matches "default." or "index." plus a word extension, in any case, at the start or after
		/// a slash, and keeps the slash. For example, "/shop/Default.aspx?x=1" becomes "/shop/?x=1"
		/// and "index.html" becomes "". "mydefault.aspx" is left alone.
		/// </summary>
		private static readonly Regex DefaultPageNameRegex = new Regex(@"(?<previous>/|^)(?:default|index)\.(\w*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Vary lists in cache profiles are separated by semicolons.
		/// </summary>
		private static readonly char[] VarySeparatorChars = new char[] { ';' };

		/// <summary>
		/// Formats the given IP address.
		/// </summary>
		/// <param name="address">The IP address.</param>
		/// <returns>The formatted string of the IP address.</returns>
		public static string Format(IPAddress address)
		{
			// A null address gives an empty string rather than an exception.
			if (address == null) {
				return string.Empty;
			}
			// IPv6 addresses are bracketed, for example "[::1]", so that a port can be appended
			// without ambiguity.
			if (address.AddressFamily == AddressFamily.InterNetworkV6) {
				return "[" + address + "]";
			}
			return address.ToString();
		}

		// Miscellaneous

		public static string HtmlEncode(object value, bool targetSpecialChars, bool targetSpace, bool targetBreak)
		{
			// DBNull is treated like null, so database values can be passed straight in.
			if (value == null || value == DBNull.Value) return null;
			return HtmlEncode(value.ToString(), targetSpecialChars, targetSpace, targetBreak);
		}

		public static string HtmlEncode(string value, bool targetSpecialChars, bool targetSpace, bool targetBreak)
		{
			if (value == null) return null;
			// Special characters are encoded first; otherwise the &nbsp; and break tags inserted
			// afterwards would themselves be escaped.
			if (targetSpecialChars) value = HttpUtility.HtmlEncode(value);
			if (targetSpace) value = SpaceCharsRegex.Replace(value, "&nbsp;");
			if (targetBreak) value = LineEndRegex.Replace(value, GetBrTag(null));
			return value;
		}

		public static void HtmlEncode(string value, bool targetSpecialChars, bool targetSpace, bool targetBreak, TextWriter output)
		{
			if (output == null) throw new ArgumentNullException("output");
			if (value == null) return;

			// When no spaces or breaks need replacing, the text is written straight to the output
			// without building intermediate strings.
			if (!targetSpace && !targetBreak) {
				if (targetSpecialChars) {
					HttpUtility.HtmlEncode(value, output);
				}
				else {
					output.Write(value);
				}
				return;
			}
			if (targetSpecialChars) value = HttpUtility.HtmlEncode(value);
			if (targetSpace) value = SpaceCharsRegex.Replace(value, "&nbsp;");
			// Passing the writer lets an Html32TextWriter receive "<BR>" instead of "<br />".
			if (targetBreak) value = LineEndRegex.Replace(value, GetBrTag(output));
			output.Write(value);
		}

		public static bool RenewRequestTimeout(int remainingTime, int extendedTime)
		{
			HttpContext context = HttpContext.Current;
			if (context == null) {
				throw new HttpException(Properties.Resources.Http_ServerNotAvailable);
			}
			return RenewRequestTimeout(context, remainingTime, extendedTime);
		}

		public static bool RenewRequestTimeout(HttpContext context, int remainingTime, int extendedTime)
		{
			if (context == null) {
				throw new ArgumentNullException("context");
			}
			// remainingTime may be zero, which extends only once the timeout has been reached.
			// extendedTime must be positive.
			if (remainingTime < 0) {
				throw new ArgumentOutOfRangeException("remainingTime", remainingTime, Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
			}
			if (extendedTime <= 0) {
				throw new ArgumentOutOfRangeException("extendedTime", extendedTime, Properties.Resources.ArgumentOutOfRange_NeedPosNum);
			}
			DateTime timestamp = context.Timestamp;
			int timeout = context.Server.ScriptTimeout;
			DateTime current = DateTime.Now;
			double elapse = current.Subtract(timestamp).TotalSeconds;
			// Extends only when the seconds left are at most remainingTime. For example, with
			// ScriptTimeout 90 and 70 s elapsed, 20 s are left: remainingTime 10 returns false,
			// while remainingTime 30 sets the timeout to max(90, 70) + extendedTime.
			if (timeout - elapse > remainingTime) {
				return false;
			}
			// Math.Max counts the extension from the elapsed time when the request has already run
			// past the timeout. Math.Min caps the double at int.MaxValue before the cast.
			context.Server.ScriptTimeout = (int)Math.Min(Math.Max(timeout, elapse) + extendedTime, int.MaxValue);
			return true;
		}

		public static string GetWebResourceUrl(Type type, string resourceName)
		{
			return Utility.GetWebResourceUrl(type, resourceName);
		}

		public static string GetPageTitle(string url)
		{
			HttpContext context = HttpContext.Current;
			if (context == null) {
				throw new HttpException(Properties.Resources.Http_ServerNotAvailable);
			}
			return GetPageTitle(context, url);
		}

		public static string GetPageTitle(HttpContext context, string url)
		{
			if (context == null) {
				throw new ArgumentNullException("context");
			}

			if (url == null) {
				throw new ArgumentNullException("url");
			}

			if (TitleFieldInfo == null) {
				return string.Empty;
			}

			// URLs with a scheme are never resolved and give an empty title.
			if (url.IndexOf("://", StringComparison.Ordinal) != -1) {
				return string.Empty;
			}

			// A site-rooted path is accepted only when the application sits at the site root.
			if (url.StartsWith("/", StringComparison.Ordinal) && context.Request.ApplicationPath != "/") {
				return string.Empty;
			}

			// Relative URLs are resolved against the folder of the executing page. For example,
			// "item.aspx" requested from "~/shop/list.aspx" becomes "~/shop/item.aspx".
			if (!(url.StartsWith("~/", StringComparison.Ordinal) || url.StartsWith("/", StringComparison.Ordinal))) {
				string execution = context.Request.AppRelativeCurrentExecutionFilePath;
				int index = execution.LastIndexOf('/');
				if (index != -1) {
					url = execution.Substring(0, index + 1) + url;
				}
			}

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
			// Both cultures are part of the key because resolving the page under a different
			// culture may produce a different, localized title.
			string key = culture.Name + "/" + uiCulture.Name + "/" + url;
			string value;
			using (TitleCacheLock.AcquireReaderLock()) {
				if (TitleCache.TryGetValue(key, out value)) {
					return value;
				}
			}
			// Resolved outside any lock so that slow page compilation does not block readers. Two
			// threads may resolve the same key at once; only the first stored value is kept.
			value = ResolvePageTitle(url);
			using (TitleCacheLock.AcquireWriterLock()) {
				if (!TitleCache.ContainsKey(key)) {
					TitleCache.Add(key, value);
				}
			}
			return value;
		}

		/// <summary>
		/// Empties the title dictionary under the writer lock, so every title is resolved again on
		/// its next lookup.
		/// </summary>
		public static void ClearTitleCache()
		{
			using (TitleCacheLock.AcquireWriterLock()) {
				TitleCache.Clear();
			}
		}

		public static CultureInfo GetCultureInfo(string name, bool specific)
		{
			return Utility.GetReadOnlyCultureInfo(name, specific);
		}

		public static string RemoveDefaultPageName(string value)
		{
			if (value == null) {
				return null;
			}
			return DefaultPageNameRegex.Replace(value, "${previous}");
		}

		public static string CreateUrl(string url, IDictionary parameters)
		{
			if (url == null) {
				throw new ArgumentNullException("url");
			}
			if (parameters == null || parameters.Count == 0) {
				return url;
			}
			return CreateUrlImpl(url, parameters);
		}




		/// <summary>
		/// Sets cache-control information in the HTTP header.
		/// </summary>
		/// <param name="response">The HTTP response to be set the cache-control information.</param>
		/// <param name="cacheProfileName">The name of the cache profile to obtain the cache policy from.</param>
		public static void SetupCachePolicy(HttpResponse response, string cacheProfileName)
		{
			SetupCachePolicy(response, cacheProfileName, null, null);
		}

		/// <summary>
		/// Sets cache-control information in the HTTP header.
		/// </summary>
		/// <param name="response">The HTTP response to be set the cache-control information.</param>
		/// <param name="cacheProfileName">The name of the cache profile to obtain the cache policy from.</param>
		/// <param name="lastModified">The time stamp that is used as the value of last modification time.</param>
		/// <param name="etag">The ETag that is used as the value of the HTTP header.</param>
		public static void SetupCachePolicy(
			HttpResponse response, string cacheProfileName, DateTime? lastModified, string etag)
		{
			// A null or empty profile name leaves the response untouched.
			if (string.IsNullOrEmpty(cacheProfileName)) {
				return;
			}
			// Read here, not at type initialization: on Mono the first WebConfigurationManager read
			// replaces the configuration system of the domain, which outside ASP.NET (the
			// self-hosted server) loses the domain's own configuration file.
			if (!((OutputCacheSection)WebConfigurationManager.GetSection("system.web/caching/outputCache")).EnableOutputCache) {
				return;
			}
			// A profile name that is missing from configuration raises an HttpException rather
			// than being ignored.
			OutputCacheProfile profile = ((OutputCacheSettingsSection)WebConfigurationManager.GetSection("system.web/caching/outputCacheSettings")).OutputCacheProfiles[cacheProfileName];
			if (profile == null) {
				throw new HttpException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Http_CacheProfileNotFound, cacheProfileName));
			}

			OutputCacheLocation location = profile.Location;
			int duration = profile.Duration;
			bool noStore = profile.NoStore;
			string varyByContentEncoding = TextUtility.GetNotEmpty(profile.VaryByContentEncoding);
			string varyByHeader = TextUtility.GetNotEmpty(profile.VaryByHeader);
			string varyByCustom = TextUtility.GetNotEmpty(profile.VaryByCustom);
			string varyByParam = TextUtility.GetNotEmpty(profile.VaryByParam);
			string varyByControl = TextUtility.GetNotEmpty(profile.VaryByControl);
			// "none" means no variation. It is cleared here, but the checks below read the raw
			// profile values, so "none" still counts as specified.
			if (string.Equals(varyByParam, "none", StringComparison.OrdinalIgnoreCase)) {
				varyByParam = null;
			}
			if (string.Equals(varyByControl, "none", StringComparison.OrdinalIgnoreCase)) {
				varyByControl = null;
			}

			// The location is not specified in the profile
			if (location == (OutputCacheLocation)(-1)) {
				location = OutputCacheLocation.Any;
			}
			// Duration and varyByParam or varyByControl are required only when caching is enabled
			// and the location is not None. A duration of -1 means it was not set.
			if (location != OutputCacheLocation.None && profile.Enabled) {
				if (profile.Duration == -1) {
					throw new HttpException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Http_MissingOutputCacheAttr, "duration"));
				}
				if (profile.VaryByParam == null && profile.VaryByControl == null) {
					throw new HttpException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Http_MissingOutputCacheAttr, "varyByParam"));
				}
			}

			HttpCachePolicy cachePolicy = response.Cache;
			if (noStore) {
				cachePolicy.SetNoStore();
			}
			HttpCacheability cacheability;
			// Downstream stays Public for proxies but switches off caching on this server.
			switch (location) {
				case OutputCacheLocation.Any:
					cacheability = HttpCacheability.Public;
					break;
				case OutputCacheLocation.Client:
					cacheability = HttpCacheability.Private;
					break;
				case OutputCacheLocation.Downstream:
					cacheability = HttpCacheability.Public;
					cachePolicy.SetNoServerCaching();
					break;
				case OutputCacheLocation.Server:
					cacheability = HttpCacheability.Server;
					break;
				case OutputCacheLocation.None:
					cacheability = HttpCacheability.NoCache;
					break;
				case OutputCacheLocation.ServerAndClient:
					cacheability = HttpCacheability.ServerAndPrivate;
					break;
				default:
					throw new HttpException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Http_InvalidCacheSettingsLocation, location));
			}
			cachePolicy.SetCacheability(cacheability);
			// None sets only NoCache: no expiry, validators or vary rules are applied.
			if (location == OutputCacheLocation.None) {
				return;
			}
			// Expiry and max-age both come from the duration in seconds, so 60 gives Expires = now
			// + 60 s and max-age = 60.
			cachePolicy.SetExpires(DateTime.Now.AddSeconds(duration));
			cachePolicy.SetMaxAge(new TimeSpan(0, 0, duration));
			cachePolicy.SetValidUntilExpires(true);
			if (lastModified != null) {
				cachePolicy.SetLastModified(lastModified.Value);
			}
			if (!string.IsNullOrEmpty(etag)) {
				cachePolicy.SetETag(etag);
			}
			// Client caching stops here, so no vary rules are added.
			if (location == OutputCacheLocation.Client) {
				return;
			}

			if (varyByContentEncoding != null) {
				foreach (string value in varyByContentEncoding.Split(VarySeparatorChars)) {
					cachePolicy.VaryByContentEncodings[value.Trim()] = true;
				}
			}
			if (varyByHeader != null) {
				foreach (string value in varyByHeader.Split(VarySeparatorChars)) {
					cachePolicy.VaryByHeaders[value.Trim()] = true;
				}
			}
			// Downstream stops after content-encoding and header vary rules, since there is no
			// server cache to vary custom strings or parameters.
			if (location == OutputCacheLocation.Downstream) {
				return;
			}

			if (varyByCustom != null) {
				cachePolicy.SetVaryByCustom(varyByCustom);
			}
			// With neither parameters nor controls listed, every query parameter is ignored when
			// picking a cached copy.
			if (string.IsNullOrEmpty(varyByParam) && string.IsNullOrEmpty(varyByControl)) {
				cachePolicy.VaryByParams.IgnoreParams = true;
				return;
			}
			if (!string.IsNullOrEmpty(varyByParam)) {
				foreach (string value in varyByParam.Split(VarySeparatorChars)) {
					cachePolicy.VaryByParams[value.Trim()] = true;
				}
			}
			// Control IDs are added to VaryByParams as parameter names.
			if (!string.IsNullOrEmpty(varyByControl)) {
				foreach (string value in varyByControl.Split(VarySeparatorChars)) {
					cachePolicy.VaryByParams[value.Trim()] = true;
				}
			}
		}

		/// <summary>
		/// Each Parameter is cloned through ICloneable, so changing the copy does not affect the
		/// source. A null source gives null.
		/// </summary>
		internal static ParameterCollection DeepClone(ParameterCollection source)
		{
			if (source == null) {
				return null;
			}
			ParameterCollection destination = new ParameterCollection();
			foreach (Parameter parameter in source) {
				destination.Add((Parameter)((ICloneable)parameter).Clone());
			}
			return destination;
		}

		internal static T FindControl<T>(Control control, string id) where T : Control
		{
			return FindControl<T>(control, id, true);
		}

		/// <summary>
		/// Two failure cases: no control with that ID, or a control of the wrong type. Each one
		/// throws, or returns null when throwsOnError is false.
		/// </summary>
		internal static T FindControl<T>(Control control, string id, bool throwsOnError) where T : Control
		{
			Control referredControl = FindControlById(control, id);
			if (referredControl == null) {
				if (throwsOnError) {
					throw new InvalidOperationException(Utility.Format(EvvaVik.ZalriNia.Framework.Web.Properties.Resources.InvalidOperation_CouldNotFindControl, id, control.ID));
				}
				return default(T);
			}
			T typedControl = referredControl as T;
			if (typedControl == null) {
				if (throwsOnError) {
					throw new InvalidOperationException(Utility.Format(EvvaVik.ZalriNia.Framework.Web.Properties.Resources.InvalidOperation_ControlIdIsInvalidControl, typeof(T).Name, id, control.ID));
				}
				return default(T);
			}
			return typedControl;
		}

		internal static string RemoveFileExtension(string value)
		{
			if (string.IsNullOrEmpty(value)) {
				return value;
			}
			return PathExtensionRegex.Replace(value, string.Empty);
		}

		/// <summary>
		/// Reading Form can throw when the POST body is too large. In that case the Content-Length
		/// is logged and a configured redirect is issued. The original exception is then rethrown,
		/// so callers still see the failure.
		/// </summary>
		internal static NameValueCollection GetFormSafe(HttpContext context, ILogger logger)
		{
			try {
				return context.Request.Form;
			}
			catch (HttpException exception) {
				if (GetWebEventCodesFromHttpException(exception) == WebEventCodes.RuntimeErrorPostTooLarge) {
					logger.Warning(LoggingTargets.System, -100, EvvaVik.ZalriNia.Framework.Web.Properties.Resources.Log_Web_WebUtility_PostTooLarge, context.Request.Headers["Content-Length"]);
					string redirectUrl = WebManager.Configuration.PostTooLargeRedirectUrl;
					if (!string.IsNullOrEmpty(redirectUrl)) {
						context.Response.Redirect(redirectUrl);
					}
				}
				throw;
			}
		}

		/// <summary>
		/// The URL is resolved relative to the control first, and parameter values are evaluated
		/// against the context and control.
		/// </summary>
		internal static string CreateUrl(HttpContext context, System.Web.UI.Control control, string url, ParameterCollection parameters)
		{
			url = control.ResolveClientUrl(url);
			if (parameters == null || parameters.Count == 0) {
				return url;
			}
			return CreateUrlImpl(url, parameters.GetValues(context, control));
		}

		/// <summary>
		/// Walks up the parents: any disabled WebControl ancestor makes the control disabled.
		/// Ancestors that are not WebControls are skipped.
		/// </summary>
		internal static bool IsEnabled(Control control)
		{
			Control current = control;
			while (current != null) {
				WebControl wc = current as WebControl;
				if (wc != null && !wc.Enabled) {
					return false;
				}
				current = current.Parent;
			}
			return true;
		}

		internal static Type GetPageType(Type type)
		{
			// ASP.NET compiles pages into classes in the "ASP" namespace that derive from the
			// code-behind class, so the base type is returned.
			if (type.Namespace == "ASP") {
				return type.BaseType;
			}
			return type;
		}

		internal static ILogger GetPageLogger()
		{
			EvvaVik.ZalriNia.Framework.Web.UI.Page page = EvvaVik.ZalriNia.Framework.Web.UI.Page.Current;
			// Falls back to the general page logger when no current page exists.
			if (page == null) {
				return Logging.Page;
			}
			return page.Logger;
		}

		private static int InitializeTitleCacheLockTimeout()
		{
			string value = ConfigurationLoader.AppSettings[LockTimeoutSettingName];
			if (string.IsNullOrEmpty(value)) {
				return TitleCacheLockTimeoutDefault;
			}
			int timeout;
			if (!int.TryParse(value, out timeout)) {
				return TitleCacheLockTimeoutDefault;
			}
			return timeout;
		}

		private static string ResolvePageTitle(string url)
		{
			// A folder URL gets Default.aspx appended, so "~/shop/" becomes "~/shop/Default.aspx".
			if (url.EndsWith("/", StringComparison.Ordinal)) {
				url += "Default.aspx";
			}
			try {
				// Compiles the page and creates an instance. It runs the generated
				// __BuildControlTree so that markup assignments such as the title are applied,
				// then reads the private title field.
				Type type = BuildManager.GetCompiledType(url);
				using (System.Web.UI.Page page = InstanceCreator.Invoke<System.Web.UI.Page>(type)) {
					MethodInfo buildTreeMethod = MemberFinder.GetMethod(type, "__BuildControlTree", BindingFlags.NonPublic | BindingFlags.Instance, typeof(void), type);
					if (buildTreeMethod != null) {
						buildTreeMethod.Invoke(page, new object[] { page });
						string title = (string)TitleFieldInfo.GetValue(page);
						if (title != null) {
							return title;
						}
					}
				}
				// Fallback when no tree builder is found or the field is still null. A null result
				// becomes an empty string.
				return ControlInitializer.GetPropertyValue(type, "Title") ?? string.Empty;
			}
			catch (ArgumentException) {
				// Target file is not local, and the same directory of the file 
				// tracked, for example Default.aspx, is not the same as the 
				// executing file. 
			}
			catch (HttpException) {
				// The file tracked by the passed VirtualPath does not exist
			}
			return string.Empty;
		}

		private static string GetBrTag(TextWriter writer)
		{
			if (writer is Html32TextWriter) {
				return "<BR>";
			}
			return "<br />";
		}

		private static int GetWebEventCodesFromHttpException(HttpException ex)
		{
			if (HttpExceptionWebEventCodePropertyInfo == null) {
				return -1;
			}
			try {
				return (int)HttpExceptionWebEventCodePropertyInfo.GetValue(ex, null);
			}
			catch (ThreadAbortException) {
				throw;
			}
			catch {
			}
			return -1;
		}

		private static Control FindControlById(Control control, string id)
		{
			System.Web.UI.Page page = control.Page;
			// For the page itself the search is direct. Otherwise each naming container is
			// searched in turn, innermost first, until the page has been searched.
			if (control == page) {
				return control.FindControl(id);
			}
			do {
				control = control.NamingContainer;
				// A control outside any page hierarchy reaches a null container and gives null.
				if (control == null) {
					return null;
				}
				Control found;
					if ((found = control.FindControl(id)) != null) {
					return found;
				}
			} while (control != page);
			return null;
		}

		private static string CreateUrlImpl(string url, IDictionary parameters)
		{
			string anchor = null;
			// The fragment is split off and appended again after the new parameters. For example,
			// "a.aspx?x=1#top" with {y: "b c"} gives "a.aspx?x=1&y=b+c#top".
			int index = url.IndexOf('#');
			if (index != -1) {
				anchor = url.Substring(index);
				url = url.Substring(0, index);
			}
			StringBuilder builder = new StringBuilder(url);
			// Uses '&' when the URL already has a query and '?' otherwise. After the first
			// parameter is appended, '&' is always used.
			char query = url.IndexOf('?') != -1 ? '&' : '?';
			foreach (DictionaryEntry parameter in parameters) {
				// Parameters with null values are skipped entirely. A null key is encoded as an
				// empty name.
				if (parameter.Value != null) {
					builder.Append(query);
					builder.Append(HttpUtility.UrlEncode(((parameter.Key ?? string.Empty)).ToString()));
					builder.Append('=');
					builder.Append(HttpUtility.UrlEncode(parameter.Value.ToString()));
					query = '&';
				}
			}
			builder.Append(anchor);
			return builder.ToString();
		}
	}
}
