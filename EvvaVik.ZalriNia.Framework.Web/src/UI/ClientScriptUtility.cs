/*
 * Adds script references and inline script blocks to the page that is handling the current
 * request, and builds small pieces of JavaScript text. Each public Register method passes a fixed
 * list of entries to a private helper. The lists are in dependency order: jQuery first, then
 * jQuery UI and bgiframe, then the plugin. The helper finds the current page and calls Register on
 * each entry, or logs a warning and registers nothing when the handler is not a page. There are
 * three kinds of entry: lists of configured URLs, web resources embedded in the assembly and
 * declared by the attributes above, and one inline script block. The internal helpers reach
 * private members of Page and ClientScriptManager through reflection, and the lookups are kept in
 * static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Handlers;
using EvvaVik.ZalriNia.Framework.Web.Properties;

[assembly: WebResource(EvvaVik.ZalriNia.Framework.Web.UI.ClientScriptUtility.SpineditResourceName, "text/javascript")]
[assembly: WebResource(EvvaVik.ZalriNia.Framework.Web.UI.ClientScriptUtility.InlineFrameDialogResourceName, "text/javascript")]
[assembly: WebResource(EvvaVik.ZalriNia.Framework.Web.UI.ClientScriptUtility.ConfirmResourceName, "text/javascript")]

namespace EvvaVik.ZalriNia.Framework.Web.UI
{
    /// <summary>
    /// 客户端脚本实用类。
    /// </summary>
    public static class ClientScriptUtility
    {
        /// <summary>
        /// Resolved once, when the class is initialized, by asking for a non-public instance method
        /// of Page that returns void. RegisterWebFormsScript below invokes it on a given page with
        /// an empty argument array.
        /// </summary>
        static readonly MethodInfo RegisterWebFormsScriptMethodInfo = MemberFinder.GetMethod(typeof(System.Web.UI.Page), "RegisterWebFormsScript", BindingFlags.Instance | BindingFlags.NonPublic, typeof(void));

        /// <summary>
        /// Same lookup for the Page method that RegisterPostBackScript invokes.
        /// </summary>
        static readonly MethodInfo RegisterPostBackScriptMethodInfo = MemberFinder.GetMethod(typeof(System.Web.UI.Page), "RegisterPostBackScript", BindingFlags.Instance | BindingFlags.NonPublic, typeof(void));

        /// <summary>
        /// Same lookup for the Page method that RegisterFocusScript invokes.
        /// </summary>
        static readonly MethodInfo RegisterFocusScriptMethodInfo = MemberFinder.GetMethod(typeof(System.Web.UI.Page), "RegisterFocusScript", BindingFlags.Instance | BindingFlags.NonPublic, typeof(void));

        /// <summary>
        /// Private ListDictionary of ClientScriptManager that holds expando attributes per client
        /// ID. RemoveExpandoAttribute returns without doing anything when this lookup is null.
        /// </summary>
        static readonly FieldInfo ClientScriptManagerRegisteredControlsWithExpandoAttributesFieldInfo = MemberFinder.GetField(typeof(ClientScriptManager), "_registeredControlsWithExpandoAttributes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, typeof(System.Collections.Specialized.ListDictionary));

        /// <summary>
        /// Keys carry the full namespace so they do not collide with scripts that pages register
        /// under short keys. The configured URLs are read when an entry is registered, so the
        /// configuration is not touched by the other helpers of this class.
        /// </summary>
        static readonly IScriptEntry JQueryEntry = new ScriptIncludeEntry("EvvaVik.ZalriNia.Framework.Web.UI.JQuery", () => WebManager.Configuration.ExternalResource.JQueryScriptUrl);

        /// <summary>
        /// The key is a prefix: ScriptIncludeEntry.Register appends '.' and each URL, so every
        /// configured URL gets its own include.
        /// </summary>
        static readonly IScriptEntry JQueryUIEntry = new ScriptIncludeEntry("EvvaVik.ZalriNia.Framework.Web.UI.JQueryUI", () => WebManager.Configuration.ExternalResource.JQueryUIScriptUrl);

        static readonly IScriptEntry JQueryBgiframeEntry = new ScriptIncludeEntry("EvvaVik.ZalriNia.Framework.Web.UI.JQueryBgiframe", () => WebManager.Configuration.ExternalResource.JQueryBgiframeScriptUrl);

        /// <summary>
        /// Embedded resource entries are registered under the ClientScriptUtility type with the
        /// resource name as key. ClientScriptManager ignores a type and key pair it already holds,
        /// so repeated calls emit the tag once.
        /// </summary>
        static readonly IScriptEntry JQuerySpineditEntry = new ScriptResourceEntry(SpineditResourceName);

        static readonly IScriptEntry JQueryIFrameDialogEntry = new ScriptResourceEntry(InlineFrameDialogResourceName);

        static readonly IScriptEntry JQueryConfirmEntry = new ScriptResourceEntry(ConfirmResourceName);

        /// <summary>
        /// These names feed both the WebResource attributes at the top of the file and the resource
        /// entries, so each must match the embedded resource's manifest name exactly.
        /// </summary>
        internal const string SpineditResourceName = "EvvaVik.ZalriNia.Framework.Web.Resources.Script.UISpinedit.js";

        internal const string InlineFrameDialogResourceName = "EvvaVik.ZalriNia.Framework.Web.Resources.Script.UIIFrameDialog.js";

        internal const string ConfirmResourceName = "EvvaVik.ZalriNia.Framework.Web.Resources.Script.UIConfirm.js";

        /// <summary>
        /// Must equal the function name declared inside the FireEventEntry block, because
        /// FireEventReference emits calls to this name.
        /// </summary>
        private const string FireEventFunctionName = "__EvvaVik_ZalriNia_Framework_Web_UI_ClientScriptUtility_FireEvent";

        static readonly IScriptEntry TinyMCEEntry = new ScriptIncludeEntry("TinyMCE", () => WebManager.Configuration.ExternalResource.TinyMCEScriptUrl);

        /// <summary>
        /// On the client this reads element["on" + name]. If that is a function, it takes the
        /// source text between its first '{' and last '}'. It then runs that text as a new function
        /// whose only parameter, event, is a fake event object with zero, false or undefined
        /// fields. The handler body therefore runs without its original closure scope.
        /// </summary>
        static readonly IScriptEntry FireEventEntry = new ScriptBlockEntry("EvvaVik.ZalriNia.Framework.Web.UI.FireEvent", @"function __EvvaVik_ZalriNia_Framework_Web_UI_ClientScriptUtility_FireEvent(element, name) {
    var f;
    eval('f = element.on' + name + ';');
    if (typeof(f) != 'function') {
        return;
    }
    f = f.toString();
    f = f.substring(f.indexOf('{') + 1, f.lastIndexOf('}'));
    var e = new Object();
    e.type = name;
    e.srcElement = e.target = element;
    e.keyCode = void(0);
    e.button = void(0);
    e.altKey = e.ctrlKey = e.shiftKey = false;
    e.which = e.modifiers = 0;
    e.clientX = e.clientY = 0;
    e.offsetX = e.offsetY = 0;
    e.screenX = e.screenY = 0;
    e.x = e. y = e.pageX  = e.pageY = 0;
    e.width = e.height = 0;
    e.layerX = e.layerY = 0;
    (new Function('event', f))(e);
}
");

        /// <summary>
        /// '?' starts a query string and '#' a fragment. RegisterCompoundStaticFile cuts the path
        /// at the first of these for a second configuration lookup.
        /// </summary>
        static readonly char[] QueryStringStartChars = new char[] { '?', '#' };

        /// <summary>
        /// 协议前缀。
        /// </summary>
        public const string JavaScriptPrefix = "javascript:";

        /// <summary>
        /// 注册JQuery脚本引用。
        /// </summary>
        public static void RegisterJQuery()
        {
            // When the current handler is not a page, this and every Register method below log
            // warning 5203 and register nothing.
            RegisterClientScriptInclude(JQueryEntry);
        }

        /// <summary>
        /// 注册JQueryUI脚本引用。
        /// </summary>
        public static void RegisterJQueryUI()
        {
            // jQuery is listed before jQuery UI so its tag comes first. Include keys repeat across
            // these methods and ClientScriptManager skips keys already registered, so calling
            // several of them on one page still emits jQuery once.
            RegisterClientScriptInclude(JQueryEntry, JQueryUIEntry);
        }

        /// <summary>
        /// 注册JQueryBgiframe脚本引用。
        /// </summary>
        public static void RegisterJQueryBgiframe()
        {
            RegisterClientScriptInclude(JQueryEntry, JQueryBgiframeEntry);
        }

        /// <summary>
        /// 注册JQuerySpinedit脚本引用。
        /// </summary>
        public static void RegisterJQuerySpinedit()
        {
            RegisterClientScriptInclude(JQueryEntry, JQueryUIEntry, JQuerySpineditEntry);
        }

        /// <summary>
        /// 注册JQueryIFrameDialog脚本引用。
        /// </summary>
        public static void RegisterJQueryIFrameDialog()
        {
            // The dialog plugin is preceded by jQuery, jQuery UI and bgiframe, in that order.
            RegisterClientScriptInclude(JQueryEntry, JQueryUIEntry, JQueryBgiframeEntry, JQueryIFrameDialogEntry);
        }

        /// <summary>
        /// 注册JQueryConfirm脚本引用。
        /// </summary>
        public static void RegisterJQueryConfirm()
        {
            RegisterClientScriptInclude(JQueryEntry, JQueryUIEntry, JQueryBgiframeEntry, JQueryConfirmEntry);
        }

        /// <summary>
        /// 注册TinyMCE脚本应用。
        /// </summary>
        public static void RegisterTinyMCE()
        {
            // Unlike the other include entries, this one uses the short key "TinyMCE" as its
            // prefix.
            RegisterClientScriptInclude(TinyMCEEntry);
        }

        /// <summary>
        /// 注册FireEvent函数脚本块。
        /// </summary>
        public static void RegisterFireEvent()
        {
            // Goes through the same helper as the includes, which takes any IScriptEntry, but this
            // entry emits an inline block. Scripts produced by FireEventReference need this call
            // on the same page.
            RegisterClientScriptInclude(FireEventEntry);
        }

        /// <summary>
        /// 注册复合静态文件引用。
        /// </summary>
        /// <param name="baseUrl">路径的基准网址。</param>
        /// <param name="path">复合静态文件的虚拟路径；或是指向该文件的网址。</param>
        public static void RegisterCompoundStaticFile(string baseUrl, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // When compound files are not served one by one, a single include points at the
            // compound path itself. baseUrl is joined by plain string concatenation with no
            // separator added: "~/static/" and "site.js" give "~/static/site.js". A null baseUrl
            // leaves the path as it is.
            if (!CompoundStaticFileHandler.CompoundStaticFileIndividually)
            {
                RegisterClientScriptInclude("CompoundStaticFile\t" + path, baseUrl != null ? baseUrl + path : path);
                return;
            }

            // Otherwise the configured compound entry is expanded and each of its resources is
            // registered separately.
            CompoundStaticFileElement element = WebManager.Configuration.CompoundStaticFiles[path];
            if (element == null)
            {
                // Retry without the query string or fragment: "site.js?v=3" is not found, so
                // "site.js" is looked up. Because the test is > 0, a path that begins with '?' or
                // '#' is never cut to an empty key.
                int queryStringStart = path.IndexOfAny(QueryStringStartChars);
                if (queryStringStart > 0)
                {
                    element = WebManager.Configuration.CompoundStaticFiles[path.Substring(0, queryStringStart)];
                }
                if (element == null)
                {
                    // A path matching no configured entry, with or without its suffix, is
                    // rejected.
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_CompoundStaticFileNotFound, path), "path");
                }
            }

            foreach (ResourceElement resource in element.Resources)
            {
                if (!resource.CanInclude())
                {
                    continue;
                }

                string url;
                // Only assembly resources and files produce a URL. Any other resource type is
                // skipped.
                switch (resource.ResourceType)
                {
                    case ResourceType.AssemblyResource:
                        url = Utility.GetWebResourceUrl(resource.GetSomeoneTypeInAssembly(), resource.Name);
                        break;

                    case ResourceType.File:
                        url = resource.Path;
                        break;

                    default:
                        continue;
                }

                // The key joins the compound path and the resource's string form with tabs, so
                // each resource of a compound file is registered once per page.
                RegisterClientScriptInclude("CompoundStaticFile\t" + path + '\t' + resource, url);
            }
        }

        /// <summary>
        /// 获取触发元素事件脚本引用。
        /// </summary>
        /// <param name="element">元素的客户端ID，该元素用于触发事件。</param>
        /// <param name="eventName">事件名称。</param>
        /// <returns>触发元素事件脚本引用。</returns>
        public static string FireEventReference(string element, string eventName)
        {
            // element is inserted unquoted, so it must be a JavaScript expression that yields the
            // element; only the event name is quoted and escaped. Example: ("this", "change")
            // gives __EvvaVik_ZalriNia_Framework_Web_UI_ClientScriptUtility_FireEvent(this,
            // 'change').
            return string.Format(CultureInfo.InvariantCulture, "{0}({1}, '{2}')", FireEventFunctionName, element, EscapeStringForSingleQuotes(eventName));
        }

        /// <summary>
        /// 转义字符串块中的字符。
        /// </summary>
        /// <param name="value">脚本字符串块。</param>
        /// <returns>已转义该转义字符的字符串块。</returns>
        public static string EscapeStringForSingleQuotes(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Backslashes are doubled first. Otherwise the backslashes added for quotes and line
            // breaks would be doubled again. Example: it's becomes it\'s, and a CR LF pair becomes
            // \r\n as text.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// 生成脚本文本。
        /// </summary>
        /// <param name="value">字符串。</param>
        /// <returns>脚本文本。</returns>
        public static string CreateStringLiteral(string value)
        {
            if (value == null)
            {
                // A null value becomes the JavaScript null literal rather than the quoted string
                // 'null'.
                return "null";
            }
            return "'" + EscapeStringForSingleQuotes(value) + "'";
        }

        /// <summary>
        /// 确保脚本行以分号结尾。
        /// </summary>
        /// <param name="script">脚本行。</param>
        /// <returns></returns>
        public static string EnsureEndWithSemiColon(string script)
        {
            // Null and empty input come back unchanged. Only the last character is checked, so
            // "a(); " (with a trailing space) gets another ';'.
            if (!string.IsNullOrEmpty(script) && script[script.Length - 1] != ';')
            {
                return script + ';';
            }
            return script;
        }

        /// <summary>
        /// 组合两个脚本。
        /// </summary>
        /// <param name="firstScript">前一脚本。</param>
        /// <param name="secondScript">后一脚本。</param>
        /// <param name="requiresJavaScriptProtocol">指示生成脚本是否要求&quot;javascript:&quot;协议名称的值。</param>
        /// <returns>组合后的脚本。</returns>
        public static string MergeScript(string firstScript, string secondScript, bool requiresJavaScriptProtocol)
        {
            string script;
            // When either script is null or empty, the other is used as it is. Only when both are
            // present is the second stripped of a leading "javascript:" and appended after a ';'.
            if (string.IsNullOrEmpty(firstScript)) script = secondScript;
            else if (string.IsNullOrEmpty(secondScript)) script = firstScript;
            else
            {
                // TrimStart(null) trims leading white space.
                secondScript = secondScript.TrimStart(null);
                if (secondScript.StartsWith(JavaScriptPrefix, StringComparison.Ordinal)) secondScript = secondScript.Substring(JavaScriptPrefix.Length);
                script = EnsureEndWithSemiColon(firstScript) + secondScript;
            }
            // Both inputs were empty and the second was null.
            if (script == null) return null;
            script = script.TrimStart(null);
            // Example: ("javascript:a()", "javascript:b()", false). The second becomes "b()", the
            // merge is "javascript:a();b()", and this branch returns "a();b()". With true,
            // "javascript:a();b()" is returned unchanged.
            if (script.StartsWith(JavaScriptPrefix, StringComparison.Ordinal))
            {
                if (!requiresJavaScriptProtocol) return script.Substring(JavaScriptPrefix.Length);
                return script;
            }
            if (!requiresJavaScriptProtocol) return script;
            // The prefix is added only when the merged script does not already start with it.
            return JavaScriptPrefix + script;
        }

        internal static void RegisterWebFormsScript(System.Web.UI.Page page)
        {
            // Calls the private Page method resolved above on the given page.
            RegisterWebFormsScriptMethodInfo.Invoke(page, EmptyArray<object>.Instance);
        }

        internal static void RegisterPostBackScript(System.Web.UI.Page page)
        {
            RegisterPostBackScriptMethodInfo.Invoke(page, EmptyArray<object>.Instance);
        }

        internal static void RegisterFocusScript(System.Web.UI.Page page)
        {
            RegisterFocusScriptMethodInfo.Invoke(page, EmptyArray<object>.Instance);
        }

        /// <summary>
        /// Removes one expando attribute recorded for a client ID. It returns quietly when the
        /// field was not found, when the manager has no dictionary yet, or when the ID has no
        /// attributes.
        /// </summary>
        internal static void RemoveExpandoAttribute(ClientScriptManager manager, string clientId, string attributeName)
        {
            if (ClientScriptManagerRegisteredControlsWithExpandoAttributesFieldInfo == null)
            {
                return;
            }
            var registeredControlsWithExpandoAttributes = ClientScriptManagerRegisteredControlsWithExpandoAttributesFieldInfo.GetValue(manager) as System.Collections.Specialized.ListDictionary;
            if (registeredControlsWithExpandoAttributes == null)
            {
                return;
            }
            var expandoAttributes = registeredControlsWithExpandoAttributes[clientId] as System.Collections.Specialized.ListDictionary;
            if (expandoAttributes == null)
            {
                return;
            }
            // ListDictionary.Remove does nothing when the attribute name is absent.
            expandoAttributes.Remove(attributeName);
        }

        internal static string GetJQueryHoverScriptBlock(string clientId)
        {
            // Braces are doubled because of string.Format; {0} is the only placeholder. clientId
            // goes into the '#' selector without escaping. The class ui-state-hover is added on
            // mouse enter unless the element's disabled property is set, and removed on leave.
            return string.Format(@"jQuery(document).ready(function($) {{
    $('#{0}').hover(
        function(){{
            var $this = $(this);
            if (!$this.prop('disabled')) {{
                $this.addClass('ui-state-hover');
            }}
        }},
        function(){{
            $(this).removeClass('ui-state-hover');
        }});
}});
", clientId);
        }

        /// <summary>
        /// Worked out from the first configured TinyMCE URL that has a non-empty query string;
        /// null when none has one.
        /// </summary>
        internal static string GetTinyMCESuffix()
        {
            // Example: "tiny_mce.js?v=2" yields "v=2". A URL that ends in a bare '?' is passed
            // over.
            return GetUrlSuffix(WebManager.Configuration.ExternalResource.TinyMCEScriptUrl);
        }

        static void RegisterClientScriptInclude(params IScriptEntry[] entries)
        {
            // Shared by every public Register method. Warning 5203 is logged when the current
            // handler is not a page.
            var page = Utility.GetCurrentPage();
            if (page == null)
            {
                Logging.Page.Warning(LoggingTargets.File, 5203, Resources.Log_CurrentContextIsNotPage);
                return;
            }

            foreach (var entry in entries)
            {
                entry.Register(page);
            }
        }

        static void RegisterClientScriptInclude(string key, string url)
        {
            var page = Utility.GetCurrentPage();
            if (page == null)
            {
                Logging.Page.Warning(LoggingTargets.File, 5203, Resources.Log_CurrentContextIsNotPage);
                return;
            }
            // This overload keys the include under the page's own type, separate from the keys
            // used by ScriptResourceEntry.
            page.ClientScript.RegisterClientScriptInclude(key, page.ResolveClientUrl(url));
        }

        static string GetUrlSuffix(IEnumerable<UrlElement> urlElements)
        {
            foreach (var urlElement in urlElements)
            {
                // An index of -1 means there is no '?'. Index + 1 equal to the length means the
                // '?' is the last character, leaving an empty suffix.
                int index = urlElement.Url.IndexOf('?');
                if (index != -1 && urlElement.Url.Length != index + 1)
                {
                    return urlElement.Url.Substring(index + 1);
                }
            }
            return null;
        }

        #region 内嵌类

        /// <summary>
        /// 客户端脚本输入项接口。
        /// </summary>
        private interface IScriptEntry
        {
            /// <summary>
            /// 将脚本引用注册到客户端。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            void Register(System.Web.UI.Page page);
        }

        /// <summary>
        /// 客户端脚本引用。
        /// </summary>
        private sealed class ScriptIncludeEntry : IScriptEntry
        {
            /// <summary>
            /// Prefix of the include key. Each configured URL is appended to it after a '.'.
            /// </summary>
            readonly string key;

            /// <summary>
            /// Called on every Register, so the URL list is read from configuration when the page
            /// registers it, not when this class is initialized.
            /// </summary>
            readonly Func<UrlElementCollection> getUrlElements;

            internal ScriptIncludeEntry(string key, Func<UrlElementCollection> getUrlElements)
            {
                this.key = key;
                this.getUrlElements = getUrlElements;
            }

            /// <summary>
            /// 将脚本引用注册到客户端。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public void Register(System.Web.UI.Page page)
            {
                UrlElementCollection urlElements = getUrlElements();
                foreach (UrlElement urlElement in urlElements)
                {
                    // Each URL is combined with the collection's BaseUrl and then resolved for the
                    // client, so '~' paths become client-relative.
                    page.ClientScript.RegisterClientScriptInclude(key + '.' + urlElement.Url, page.ResolveClientUrl(IO.IOUtility.CombinePath(urlElements.BaseUrl, urlElement.Url)));
                }
            }
        }

        /// <summary>
        /// 客户端脚本块。
        /// </summary>
        private sealed class ScriptBlockEntry : IScriptEntry
        {
            /// <summary>
            /// 获取注册客户端脚本块的唯一键。
            /// </summary>
            readonly string key;

            /// <summary>
            /// 获取客户端脚本块内容。
            /// </summary>
            readonly string block;

            /// <summary>
            /// 初始化<see cref="ClientScriptUtility.ScriptBlockEntry"/>实例。
            /// </summary>
            /// <param name="key">注册客户端脚本块的唯一键。</param>
            /// <param name="block">客户端脚本块内容。</param>
            internal ScriptBlockEntry(string key, string block)
            {
                this.key = key;
                this.block = block;
            }

            /// <summary>
            /// 应用客户端脚本块。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public void Register(System.Web.UI.Page page)
            {
                // The value true makes ClientScriptManager wrap the block in script tags. Keying
                // by type and key means a second call on the same page adds nothing.
                page.ClientScript.RegisterClientScriptBlock(typeof(ClientScriptUtility), this.key, this.block, true);
            }
        }

        /// <summary>
        /// 客户端脚本资源。
        /// </summary>
        private sealed class ScriptResourceEntry : IScriptEntry
        {
            /// <summary>
            /// 资源名称。
            /// </summary>
            readonly string name;

            internal ScriptResourceEntry(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// 应用客户端脚本资源。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public void Register(System.Web.UI.Page page)
            {
                // The resource URL is taken from the assembly of ClientScriptUtility, which
                // declares the WebResource attributes above.
                page.ClientScript.RegisterClientScriptInclude(typeof(ClientScriptUtility), name, Utility.GetWebResourceUrl(typeof(ClientScriptUtility), name));
            }
        }

        #endregion
    }
}
