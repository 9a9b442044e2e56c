/*
 * Shared helpers for the web framework: culture-aware formatting, finding the current page and
 * resolving URLs, JSON error bodies, mapping exceptions to HTTP and service error statuses, web
 * resource URLs, culture parsing and condition filters. Several static fields are bound at type
 * load to non-public ASP.NET members found by reflection. Each such lookup may come back null, and
 * its caller then takes a simpler fallback path. GetWebResourceUrl first asks a resolver built
 * from WebManager.Configuration, then the current handler's site service, then the runtime's
 * resource loader. The culture helpers turn values such as "auto" into read-only CultureInfo
 * objects, taking the browser's first language when asked.
 */
using System.Globalization;
using System.IO;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;

using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.Json;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Modules;
using EvvaVik.ZalriNia.Framework.Web.Properties;

using HttpException = System.Web.HttpException;

using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Reflection;
using System.IO;

namespace EvvaVik.ZalriNia.Framework.Web
{
    static class Utility
    {
        private const string AutoCulture = "auto";
        /// <summary>
        /// Key into HttpContext.Items. When it holds true, ResolveResponseStatus reports
        /// Unauthorized whatever HTTP code the exception maps to.
        /// </summary>
        internal static readonly NamedObject NeedAuthorizationKey = new NamedObject("ZalriNiaFramework:NeedAuthorization");
        /// <summary>
        /// Null when the runtime has no matching non-public method; ResolveResponseStatus then uses
        /// its own fallback.
        /// </summary>
        private static readonly GetHttpCodeForExceptionDelegate GetHttpCodeForException = InitializeGetHttpCodeForException();
        /// <summary>
        /// Null when the non-public property is absent. The 500 branch of ResolveResponseStatus
        /// then skips the web event checks.
        /// </summary>
        private static readonly GetWebEventCodeDelegate GetWebEventCode = InitializeGetWebEventCode();
        /// <summary>
        /// Bound to the runtime's resource loader; when null, GetDefaultWebResourceUrl returns the
        /// resource name unchanged.
        /// </summary>
        private static readonly WebResourceUrlResolver DefaultWebResourceUrlResolver = InitializeDefaultWebResourceUrlResolver();
        /// <summary>
        /// Built from configuration once at type load, so configuration changes made later are not
        /// seen.
        /// </summary>
        private static readonly WebResourceUrlResolver CustomWebResourceUrlResolver = InitializeCustomWebResourceUrlResolver();
        /// <summary>
        /// Matches the handler segment together with its question mark, so a replacement keeps the
        /// query string that follows it.
        /// </summary>
        private static readonly Regex WebResourceUrlRegex = new Regex(@"/WebResource.axd\?", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        private static readonly CultureInfoResolver CreateReadOnlySpecificCultureInfo = InitializeCreateReadOnlySpecificCultureInfo();
        private static readonly CultureInfoResolver CreateReadOnlyCultureInfo = InitializeCreateReadOnlyCultureInfo();

        internal static string Format(string format, [Localizable(false)]params object[] args)
        {
            // Formats with the current culture, so numbers and dates follow the request's culture.
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        internal static bool IsOptionsMethod(HttpRequest request)
        {
            return string.Equals(request.HttpMethod, "OPTIONS", StringComparison.OrdinalIgnoreCase);
        }

        internal static Page GetCurrentPage()
        {
            HttpContext context = HttpContext.Current;
            // Null outside a request, or when the handler is not a Page, for example a plain
            // IHttpHandler.
            return context == null ? null : (context.CurrentHandler as Page);
        }

        internal static string ResolveClientUrl(string url)
        {
            if (url == null)
                return null;

            HttpContext context = HttpContext.Current;
            if (context == null)
                return url;

            IUrlResolutionService urlResolutionService = (context.CurrentHandler as IUrlResolutionService);
            // URLs pass through unchanged when there is no request or when the handler offers no
            // IUrlResolutionService.
            return urlResolutionService == null ? url : urlResolutionService.ResolveClientUrl(url);
        }

        /// <summary>
        /// A non-null message is first written through JsonWriter.WriteLiteral, so it reaches the
        /// template in JSON literal form; a null message is inserted as the bare token null.
        /// </summary>
        internal static string GetJsonServiceDefaultResponse(int statusCode, string statusMessage)
        {
            if (statusMessage != null)
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (JsonWriter jsonWriter = new JsonWriter(stringWriter))
                    {
                        jsonWriter.WriteLiteral(statusMessage);
                    }
                    statusMessage = stringWriter.ToString();
                }
            }

            // The resource template receives the status code as argument 0 and the message as
            // argument 1, formatted with the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, Resources.JsonService_DefaultResponse, statusCode, statusMessage ?? "null");
        }

        internal static void ResolveResponseStatus(HttpContext context, Exception exception, out System.Net.HttpStatusCode httpStatusCode, out ServiceErrorStatus serviceErrorStatus, out string serviceErrorMessage)
        {
            // Mono lacks the private lookup: an HttpException then gives its own code.
            httpStatusCode = (System.Net.HttpStatusCode)(GetHttpCodeForException == null ? (exception is HttpException ? ((HttpException)exception).GetHttpCode() : 500) : GetHttpCodeForException(exception));
            // A missing item casts to null, which is not true. A stored value that is not a bool
            // would make this cast throw. In the Unauthorized case httpStatusCode keeps the code
            // it was given above.
            if ((bool?)context.Items[NeedAuthorizationKey] == true)
            {
                serviceErrorStatus = ServiceErrorStatus.Unauthorized;
                serviceErrorMessage = Resources.ServiceErrorStatus_HttpUnauthorized;
            }
            else
            {
                // The service status reuses the numeric HTTP code, so a 404 becomes the status
                // with value 404 and picks the NotFound message below.
                serviceErrorStatus = (ServiceErrorStatus)httpStatusCode;
                switch (httpStatusCode)
                {
                    case System.Net.HttpStatusCode.BadRequest:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpBadRequest;
                        break;
                    case System.Net.HttpStatusCode.Unauthorized:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpUnauthorized;
                        break;
                    case System.Net.HttpStatusCode.Forbidden:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpForbidden;
                        break;
                    case System.Net.HttpStatusCode.NotFound:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpNotFound;
                        break;
                    case System.Net.HttpStatusCode.MethodNotAllowed:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpMethodNotAllowed;
                        break;
                    case System.Net.HttpStatusCode.RequestTimeout:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpRequestTimeout;
                        break;
                    case System.Net.HttpStatusCode.RequestUriTooLong:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpRequestUriTooLong;
                        break;
                    case System.Net.HttpStatusCode.ServiceUnavailable:
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpServiceUnavailable;
                        break;
                    case System.Net.HttpStatusCode.InternalServerError:
                        // A 500 that comes from an HttpException is looked at more closely through
                        // its web event code: an aborted request gets its own status, and an
                        // oversized post is changed to 413 with a matching status and message.
                        if (GetWebEventCode != null)
                        {
                            HttpException httpException = (exception as HttpException);
                            if (httpException != null)
                            {
                                switch (GetWebEventCode(httpException))
                                {
                                    case System.Web.Management.WebEventCodes.RuntimeErrorRequestAbort:
                                        serviceErrorStatus = ServiceErrorStatus.RuntimeErrorRequestAbort;
                                        serviceErrorMessage = Resources.ServiceErrorStatus_RuntimeErrorRequestAbort;
                                        return;
                                    case System.Web.Management.WebEventCodes.RuntimeErrorPostTooLarge:
                                        httpStatusCode = System.Net.HttpStatusCode.RequestEntityTooLarge;
                                        serviceErrorStatus = ServiceErrorStatus.RequestEntityTooLarge;
                                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpRequestEntityTooLarge;
                                        return;
                                }
                            }
                        }
                        // The check never fires here because the status already equals
                        // InternalServerError; the shared shape with the default branch keeps it
                        // harmless.
                        if (serviceErrorStatus < ServiceErrorStatus.BadRequest)
                            serviceErrorStatus = ServiceErrorStatus.InternalServerError;
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpInternalServerError;
                        break;
                    default:
                        // Codes below 400 are not errors to a service client, so for example a 302
                        // gets the InternalServerError status and message while httpStatusCode
                        // stays 302. Unlisted codes of 400 and above keep their own numeric status
                        // but get the generic message.
                        if (serviceErrorStatus < ServiceErrorStatus.BadRequest)
                            serviceErrorStatus = ServiceErrorStatus.InternalServerError;
                        serviceErrorMessage = Resources.ServiceErrorStatus_HttpInternalServerError;
                        break;
                }
            }
        }

        internal static string GetWebResourceUrl(Type resourceType, string resourceName)
        {
            // Both arguments are required, and an empty resourceName throws ArgumentNullException
            // as well.
            if (resourceType == null)
                throw new ArgumentNullException("resourceType");

            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException("resourceName");

            if (CustomWebResourceUrlResolver != null)
            {
                string resourceUrl = CustomWebResourceUrlResolver(resourceType, resourceName);
                // A null from the custom resolver means no match, so the default path is tried
                // next.
                if (resourceUrl != null)
                    return resourceUrl;
            }

            return GetDefaultWebResourceUrl(resourceType, resourceName);
        }

        internal static bool EqualsCulture(CultureInfo cultureInfo, string cultureName)
        {
            // True when either side is missing, when the full names match, or when the name equals
            // the two-letter language code; ignores case. For example, en-US matches both "EN-us"
            // and "en", but not "en-GB".
            return
                cultureInfo == null
                || string.IsNullOrEmpty(cultureName)
                || string.Equals(cultureInfo.Name, cultureName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(cultureInfo.TwoLetterISOLanguageName, cultureName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null for null. "auto" gives the browser's first language. A value starting with
        /// "auto" followed by one separator character and a name gives the browser language, or
        /// else that name, for example "auto:fr-FR" gives fr-FR when the request has no language.
        /// The fallback name always goes through CreateReadOnlyCultureInfo, whatever specific says.
        /// Errors from the fallback give null, but errors from a plain name propagate to the
        /// caller.
        /// </summary>
        internal static CultureInfo ConvertToCultureInfo(HttpContext context, string value, bool specific)
        {
            if (value == null)
                return null;
            if (string.Equals(value, AutoCulture, StringComparison.OrdinalIgnoreCase))
                return CultureFromUserLanguages(context, specific);
            if (value.StartsWith(AutoCulture, StringComparison.OrdinalIgnoreCase))
            {
                CultureInfo cultureInfo = CultureFromUserLanguages(context, specific);
                if (cultureInfo != null)
                    return cultureInfo;
                try
                {
                    return CreateReadOnlyCultureInfo(value.Substring(5));
                }
                catch
                {
                    return null;
                }
            }

            return CreateReadOnlyCultureInfo(value);
        }

        internal static void RestoreCultures(Thread thread, CultureInfo prevCulture, CultureInfo prevUICulture)
        {
            // object.Equals also treats two nulls as equal; the thread's cultures are set again
            // only when one of them differs.
            if (object.Equals(prevCulture, thread.CurrentCulture) && object.Equals(prevUICulture, thread.CurrentUICulture))
                return;
            SetCulture(thread, prevCulture, prevUICulture);
        }

        /// <summary>
        /// Sets both cultures together: CurrentCulture affects formatting, CurrentUICulture affects
        /// resource lookup.
        /// </summary>
        internal static void SetCulture(Thread thread, CultureInfo culture, CultureInfo uiCulture)
        {
            thread.CurrentCulture = culture;
            thread.CurrentUICulture = uiCulture;
        }

        internal static CultureInfo GetReadOnlyCultureInfo(string name, bool specific)
        {
            // With specific set, a neutral name such as "fr" is turned into a specific culture
            // before the read-only instance is returned.
            return specific ? CreateReadOnlySpecificCultureInfo(name) : CreateReadOnlyCultureInfo(name);
        }

        internal static bool HasValidConditionFilters(StringFilterElementCollection filters)
        {
            // Null or empty collections count as having no valid filter.
            if (filters == null || filters.Count == 0)
                return false;
            // Scans from the last filter to the first and stops at the first one whose condition
            // holds.
            for (int i = filters.Count - 1; i >= 0; i--)
            {
                if (filters[i].ValidateCondition())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the input collection itself when every condition holds, null when none holds or
        /// the input is null or empty, and otherwise a new collection of the passing filters in
        /// their original order. A copy is made only when the first failing filter is met. Trace
        /// for [A passes, B fails, C passes]: at B the copy starts with A; at C it adds C, giving
        /// {A, C}.
        /// </summary>
        internal static StringFilterElementCollection GetValidConditionFilters(StringFilterElementCollection filters)
        {
            if (filters == null || filters.Count == 0)
                return null;
            StringFilterElementCollection rs = null;
            for (int i = 0, e = filters.Count; i < e; i++)
            {
                StringFilterElement filterElement = filters[i];
                if (filterElement.ValidateCondition())
                {
                    if (rs != null)
                        rs.Add(filterElement);
                }
                else if (rs == null)
                {
                    rs = new StringFilterElementCollection();
                    for (int j = 0; j < i; j++)
                        rs.Add(filters[j]);
                }
            }

            return rs == null ? filters : (rs.Count == 0 ? null : rs);
        }

        private static GetHttpCodeForExceptionDelegate InitializeGetHttpCodeForException()
        {
            // Looks for the non-public static HttpException.GetHttpCodeForException(Exception).
            // With throwOnBindFailure set to false, a signature mismatch also yields null instead
            // of an exception.
            MethodInfo methodInfo = typeof(HttpException).GetMethod("GetHttpCodeForException", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Exception) }, null);
            return methodInfo == null ? null : (GetHttpCodeForExceptionDelegate)Delegate.CreateDelegate(typeof(GetHttpCodeForExceptionDelegate), methodInfo, false);
        }

        private static GetWebEventCodeDelegate InitializeGetWebEventCode()
        {
            // The property must be a non-public instance property of type int without index
            // parameters; its non-public getter is bound as an open delegate that takes the
            // exception.
            PropertyInfo propertyInfo = typeof(HttpException).GetProperty("WebEventCode", BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(int), new Type[0], null);
            if (propertyInfo == null)
                return null;
            MethodInfo methodInfo = propertyInfo.GetGetMethod(true);
            return methodInfo == null ? null : (GetWebEventCodeDelegate)Delegate.CreateDelegate(typeof(GetWebEventCodeDelegate), methodInfo, false);
        }

        private static string GetDefaultWebResourceUrl(Type resourceType, string resourceName)
        {
            // The first choice is an IResourceUrlGenerator offered by the site of the current
            // handler, when the handler is a sited IComponent.
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                IComponent component = context.CurrentHandler as IComponent;
                if (component != null)
                {
                    ISite site = component.Site;
                    if (site != null)
                    {
                        IResourceUrlGenerator urlGenerator = site.GetService(typeof(IResourceUrlGenerator)) as IResourceUrlGenerator;
                        if (urlGenerator != null)
                            return urlGenerator.GetResourceUrl(resourceType, resourceName);
                    }
                }
            }

            // When no loader method was found, the resource name itself is returned as the URL.
            return DefaultWebResourceUrlResolver == null ? resourceName : DefaultWebResourceUrlResolver(resourceType, resourceName);
        }

        private static WebResourceUrlResolver InitializeDefaultWebResourceUrlResolver()
        {
            // Tries the non-public static GetWebResourceUrl(Type, string) first and falls back to
            // GetResourceUrl.
            MethodInfo methodInfo = typeof(System.Web.Handlers.AssemblyResourceLoader).GetMethod("GetWebResourceUrl", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Type), typeof(string) }, null)
                // Mono names the same method GetResourceUrl.
                ?? typeof(System.Web.Handlers.AssemblyResourceLoader).GetMethod("GetResourceUrl", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Type), typeof(string) }, null);
            return methodInfo == null ? null : (WebResourceUrlResolver)Delegate.CreateDelegate(typeof(WebResourceUrlResolver), methodInfo);
        }

        /// <summary>
        /// A configured resolver name wins: it is bound by reflection to a static method of any
        /// visibility. Without it, the URL filters from the same section are used; with neither,
        /// there is no custom resolver.
        /// </summary>
        private static WebResourceUrlResolver InitializeCustomWebResourceUrlResolver()
        {
            WebSection section = WebManager.Configuration;
            string typedResolver = section.WebResourceUrlResolver;
            if (!string.IsNullOrEmpty(typedResolver))
                return (WebResourceUrlResolver)Reflection.ReflectionUtility.CreateDelegate(typeof(WebResourceUrlResolver), typedResolver, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            StringFilterElementCollection filters = section.WebResourceUrlFilters;
            if (filters == null || filters.Count == 0)
                return null;
            // The key is the resource name, a comma and space, then the assembly's simple name.
            // Filters are tested in order until one matches. From that one on, every filter, the
            // matching one included, rewrites the key without further testing. For [F1 no match,
            // F2 match, F3], the key is rewritten by F2 and then by F3.
            return delegate(Type resourceType, string resourceName)
                    {
                        bool matched = false;
                        string name = resourceName + ", " + resourceType.Assembly.GetName().Name;
                        foreach (StringFilterElement filterElement in filters)
                        {
                            if (!matched)
                            {
                                matched = filterElement.IsMatch(name);
                                if (!matched)
                                    continue;
                            }
                            name = filterElement.Replace(name, VariableStringUtility.DefaultResolver, null, null);
                        }

                        // No filter matched, so null is returned and GetWebResourceUrl falls back
                        // to the default URL.
                        if (!matched)
                            return null;
                        string orgUrl = GetDefaultWebResourceUrl(resourceType, resourceName);
                        // Only URLs that point at the WebResource.axd handler are rewritten;
                        // others, such as those from a site's URL generator, are returned as they
                        // are.
                        if (!WebResourceUrlRegex.IsMatch(orgUrl))
                            return orgUrl;
                        // The handler segment is replaced by the rewritten key plus a question
                        // mark, and the original query string is kept. Dollar signs are doubled so
                        // that Regex.Replace inserts them literally instead of reading them as
                        // group references.
                        return ResolveClientUrl(WebResourceUrlRegex.Replace(orgUrl, name.Replace("$", "$$") + "?"));
                    };
        }

        private static CultureInfo CultureFromUserLanguages(HttpContext context, bool specific)
        {
            try
            {
                // Missing request or languages give null. An empty language array makes the index
                // throw, and the catch below turns that into null as well.
                if (context == null || context.Request == null || context.Request.UserLanguages == null || context.Request.UserLanguages[0] == null)
                    return null;
                string userLanguage = context.Request.UserLanguages[0];
                // Drops any quality suffix, so "de-DE;q=0.8" becomes "de-DE".
                int semicolonIndex = userLanguage.IndexOf(';');
                if (semicolonIndex != -1)
                    userLanguage = userLanguage.Substring(0, semicolonIndex);
                return GetReadOnlyCultureInfo(userLanguage, specific);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Signature of the non-public HttpException lookup that maps an exception to an HTTP
        /// status code.
        /// </summary>
        private delegate int GetHttpCodeForExceptionDelegate(Exception e);

        /// <summary>
        /// Takes the exception as its first argument so that an instance property getter can be
        /// bound as an open delegate.
        /// </summary>
        private delegate int GetWebEventCodeDelegate(HttpException e);

        private delegate CultureInfo CultureInfoResolver(string name);

        /// <summary>
        /// When the runtime method is missing, the fallback builds the specific culture and then
        /// fetches the cached read-only instance by its name.
        /// </summary>
        private static CultureInfoResolver InitializeCreateReadOnlySpecificCultureInfo()
        {
            MethodInfo methodInfo = typeof(HttpServerUtility).GetMethod("CreateReadOnlySpecificCultureInfo", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);
            // Mono lacks the method: the specific culture is looked up read-only directly.
            return methodInfo == null ? (name => CultureInfo.GetCultureInfo(CultureInfo.CreateSpecificCulture(name).Name)) : (CultureInfoResolver)Delegate.CreateDelegate(typeof(CultureInfoResolver), methodInfo);
        }

        /// <summary>
        /// When the runtime method is missing, CultureInfo.GetCultureInfo is bound directly, which
        /// also returns cached read-only cultures.
        /// </summary>
        private static CultureInfoResolver InitializeCreateReadOnlyCultureInfo()
        {
            MethodInfo methodInfo = typeof(HttpServerUtility).GetMethod("CreateReadOnlyCultureInfo", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);
            // Mono lacks the method: CultureInfo.GetCultureInfo gives the same read-only culture.
            return methodInfo == null ? new CultureInfoResolver(CultureInfo.GetCultureInfo) : (CultureInfoResolver)Delegate.CreateDelegate(typeof(CultureInfoResolver), methodInfo);
        }
    }
}
