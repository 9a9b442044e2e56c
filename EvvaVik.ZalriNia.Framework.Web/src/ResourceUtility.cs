/*
 * Looks up ASP.NET resource values in one of three kinds of source: a global resource class, a
 * resource base name inside a named assembly, or the local resources of a page or control given by
 * virtual path. The first GetResourceObject parses a "location, key" string, falls back to a
 * default location, and then calls the second overload, which chooses the source from the form of
 * the location. The internal GetLocalResource helpers read a TemplateControl's own local
 * resources, either converting the value to a requested type or using it as a format string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Web.Properties;
namespace EvvaVik.ZalriNia.Framework.Web {
    public static class ResourceUtility {
        public static object GetResourceObject(string resourceKeyWithLocation, CultureInfo uiCulture, string defaultLocation) {
            # region Argument Assertion
            if (resourceKeyWithLocation == null) {
                throw new ArgumentNullException("resourceKeyWithLocation");
            }
            # endregion

            // Only the first comma splits, so later commas stay in the key: "Strings, Title" gives
            // location "Strings" and key "Title".
            int index = resourceKeyWithLocation.IndexOf(',');
            if (index != -1) {
                return GetResourceObject(resourceKeyWithLocation.Substring(0, index).Trim(),
                    resourceKeyWithLocation.Substring(index + 1).Trim(), uiCulture);
            }
            // Without a comma the whole string is the key; with no default location there is
            // nowhere to look, so the result is null, not an exception.
            if (String.IsNullOrEmpty(defaultLocation)) {
                return null;
            }
            return GetResourceObject(defaultLocation, resourceKeyWithLocation, uiCulture);
        }

        public static object GetResourceObject(string location, string resourceKey, CultureInfo uiCulture) {
            #region Argument Assertion
            if (location == null) {
                throw new ArgumentNullException("location");
            }
            if (resourceKey == null) {
                throw new ArgumentNullException("resourceKey");
            }
            #endregion

            // Anything not rooted with "~/" or "/" is a global or assembly resource; rooted
            // virtual paths fall through to the local-resource lookup.
            if (location.StartsWith("~/", StringComparison.Ordinal) == false && location.StartsWith("/", StringComparison.Ordinal) == false) {
                int index;
                // For "Asm!Base", the text before '!' is loaded as an assembly name and the text
                // after it is the ResourceManager base name. A new ResourceManager is built on
                // every call.
                if ((index = location.IndexOf('!')) != -1) {
                    return new ResourceManager(location.Substring(index + 1).TrimStart(),
                        Assembly.Load(location.Substring(0, index).TrimEnd())).GetObject(resourceKey, uiCulture);
                }
                return HttpContext.GetGlobalResourceObject(location, resourceKey, uiCulture);
            }
            try {
                // Compiling the path checks that the page or control exists and builds; an
                // HttpException here becomes a null result.
                BuildManager.GetCompiledType(location);
            } catch (HttpException) {
                return null;
            }
            // Mono takes only a rooted path here, so "~/" is made absolute as in GetLocalResource;
            // and it throws for a page without local resources, where a missing resource is null.
            try {
                return HttpContext.GetLocalResourceObject(VirtualPathUtility.ToAbsolute(location), resourceKey, uiCulture);
            } catch (MissingManifestResourceException) {
                return null;
            }
        }

        internal static T GetLocalResource<T>(TemplateControl template, string resourceKey) {
            return GetLocalResource<T>(template, resourceKey, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// A missing value gives default(T). A value already of type T is cast; otherwise the
        /// converter from TypeExtendedDescriptor is tried, and failing that the key and type are
        /// reported in an InvalidOperationException.
        /// </summary>
        internal static T GetLocalResource<T>(TemplateControl template, string resourceKey, CultureInfo uiCulture) {
            object obj = HttpContext.GetLocalResourceObject(VirtualPathUtility.ToAbsolute(template.AppRelativeVirtualPath), resourceKey, uiCulture);

            if (obj == null) {
                return default(T);
            }
            if (obj is T) {
                return (T)obj;
            }
            TypeConverter converter = TypeExtendedDescriptor.GetConverter(obj);
            if (converter.CanConvertTo(typeof(T))) {
                return (T)converter.ConvertTo(obj, typeof(T));
            }
            throw new InvalidOperationException(Utility.Format(Resources.InvalidOperation_ResourceUtility_InvalidResourceType, resourceKey, typeof(T).FullName));
        }

        internal static string GetLocalResource(TemplateControl template, string resourceKey, params object[] args) {
            // Two cultures are involved: CurrentCulture formats the arguments, while
            // CurrentUICulture selects the resource.
            return GetLocalResource(CultureInfo.CurrentCulture, template, resourceKey, CultureInfo.CurrentUICulture, args);
        }

        /// <summary>
        /// The value's ToString is the composite format: "{0} of {1}" with args 3 and 5 gives "3 of
        /// 5". A missing resource gives null, not an empty string.
        /// </summary>
        internal static string GetLocalResource(IFormatProvider provider, TemplateControl template, string resourceKey, CultureInfo uiCulture, params object[] args) {
            object obj = HttpContext.GetLocalResourceObject(VirtualPathUtility.ToAbsolute(template.AppRelativeVirtualPath), resourceKey, uiCulture);
            if (obj == null) {
                return null;
            }
            return String.Format(provider, obj.ToString(), args);
        }
    }
}
