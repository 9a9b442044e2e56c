/*
 * Adds stylesheet links and inline style blocks to the page's server-side head, with each
 * request's entries deduplicated and ordered by priority. Public helpers and private entries end
 * in RegisterClientStyleUrl or RegisterClientStyleBlock. These wrap the style in an HtmlLink or
 * HtmlStyle control that carries a priority flag and pass it to RegisterClientStyle. That method
 * keeps the registered keys in a list stored in Page.Items and skips keys it has seen. Priority
 * controls go before the first header control that holds a link or lacks priority, and the others
 * go at the end of the header. page.Header must exist, so the head needs runat="server".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Handlers;
using EvvaVik.ZalriNia.Framework.Web.Properties;

[assembly: WebResource(EvvaVik.ZalriNia.Framework.Web.UI.StyleUtility.SpineditResourceName, "text/css")]
[assembly: WebResource(EvvaVik.ZalriNia.Framework.Web.UI.StyleUtility.ConfirmResourceName, "text/css")]

namespace EvvaVik.ZalriNia.Framework.Web.UI
{
    /// <summary>
    /// 客户端样式实用类。
    /// </summary>
    public static class StyleUtility
    {
        /// <summary>
        /// An object instance is used as the Page.Items key so no string key can collide with it.
        /// </summary>
        private static readonly object StyleRegisterKey = new object();

        /// <summary>
        /// The configured URLs are read when the entry is registered, not when the class is
        /// initialized.
        /// </summary>
        static readonly IStyleEntry JQueryUIEntry = new StyleIncludeEntry("EvvaVik.ZalriNia.Framework.Web.UI.JQueryUI", () => WebManager.Configuration.ExternalResource.JQueryUIStyleUrl);

        /// <summary>
        /// Embedded resource entries are keyed by resource name under the StyleUtility type and
        /// registered with priority.
        /// </summary>
        static readonly IStyleEntry JQuerySpineditEntry = new StyleResourceEntry(SpineditResourceName);

        static readonly IStyleEntry JQueryConfirmEntry = new StyleResourceEntry(ConfirmResourceName);

        /// <summary>
        /// The braces of the CSS rule are doubled because the text is a format string with {0} as
        /// its only placeholder. The icon's resource URL replaces it at registration.
        /// </summary>
        static readonly IStyleEntry JQueryConfirmImageEntry = new ImageStyleBlockEntry(".ui-confirm .ui-confirm-icon {{ background: url({0}) 50% 50% no-repeat; }}", ImageUtility.ConfirmIconResourceName);

        internal const string SpineditResourceName = "EvvaVik.ZalriNia.Framework.Web.Resources.Style.UISpinedit.css";

        internal const string ConfirmResourceName = "EvvaVik.ZalriNia.Framework.Web.Resources.Style.UIConfirm.css";

        /// <summary>
        /// Used by RegisterCompoundStaticFile to cut the path at a query string or fragment for a
        /// second lookup.
        /// </summary>
        static readonly char[] QueryStringStartChars = new char[] { '?', '#' };

        /// <summary>
        /// 注册JQueryUI样式引用。
        /// </summary>
        public static void RegisterJQueryUI()
        {
            RegisterClientStyleResource(JQueryUIEntry);
        }

        /// <summary>
        /// 注册JQuerySpinedit样式引用。
        /// </summary>
        public static void RegisterJQuerySpinedit()
        {
            // jQuery UI's stylesheet is registered before the plugin's, and both are priority
            // entries.
            RegisterClientStyleResource(JQueryUIEntry, JQuerySpineditEntry);
        }

        /// <summary>
        /// 注册JQueryConfirm样式引用。
        /// </summary>
        public static void RegisterJQueryConfirm()
        {
            RegisterClientStyleResource(JQueryUIEntry, JQueryConfirmEntry, JQueryConfirmImageEntry);
        }

        /// <summary>
        /// 向客户端注册样式资源。
        /// </summary>
        /// <param name="page">当前请求的页面。</param>
        /// <param name="type">资源所属的类型。</param>
        /// <param name="name">资源名称。</param>
        public static void RegisterClientStyleResource(System.Web.UI.Page page, Type type, string name)
        {
            // Without an explicit flag the style is a priority one.
            RegisterClientStyleResource(page, type, name, true);
        }

        /// <summary>
        /// 向客户端注册样式资源。
        /// </summary>
        /// <param name="page">当前请求的页面。</param>
        /// <param name="type">资源所属的类型。</param>
        /// <param name="name">资源名称。</param>
        /// <param name="priority">指示样式是否优先输出。</param>
        public static void RegisterClientStyleResource(System.Web.UI.Page page, Type type, string name, bool priority)
        {
            // The URL is the web resource URL of name inside type's assembly.
            RegisterClientStyleUrl(page, type, name, Utility.GetWebResourceUrl(type, name), priority);
        }

        /// <summary>
        /// 向客户端注册样式文件。
        /// </summary>
        /// <param name="page">当前请求的页面。</param>
        /// <param name="type">样式文件所属的类型。</param>
        /// <param name="key">键值，用于区分同一类型中的不同样式文件。</param>
        /// <param name="url">样式文件的统一资源定位器（URL）。</param>
        /// <param name="priority">指示样式是否优先输出。</param>
        public static void RegisterClientStyleUrl(System.Web.UI.Page page, Type type, string key, string url, bool priority)
        {
            HtmlLink link = new HtmlLink(priority);
            link.Attributes["href"] = page.ResolveClientUrl(url);
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            // The key is the type's assembly-qualified name, a tab, and the key; a null type gives
            // an empty name. The same key under another type counts as a different style.
            RegisterClientStyle(page, (type != null ? type.AssemblyQualifiedName : string.Empty) + '\t' + key, link, priority);
        }

        /// <summary>
        /// 向客户端注册样式块。
        /// </summary>
        /// <param name="page">当前请求的页面。</param>
        /// <param name="type">样式块所属的类型。</param>
        /// <param name="block">样式块。</param>
        public static void RegisterClientStyleBlock(System.Web.UI.Page page, Type type, string block)
        {
            RegisterClientStyleBlock(page, type, block, true);
        }

        /// <summary>
        /// 向客户端注册样式块。
        /// </summary>
        /// <param name="page">当前请求的页面。</param>
        /// <param name="type">样式块所属的类型。</param>
        /// <param name="block">样式块。</param>
        /// <param name="priority">指示样式是否优先输出。</param>
        public static void RegisterClientStyleBlock(System.Web.UI.Page page, Type type, string block, bool priority)
        {
            HtmlStyle style = new HtmlStyle(priority) { Content = block };
            // The whole block text is the key, so an identical block from the same type is added
            // once per request.
            RegisterClientStyle(page, (type != null ? type.AssemblyQualifiedName : string.Empty) + '\t' + block, style, priority);
        }
        
        /// <summary>
        /// 注册复合静态文件引用。
        /// </summary>
        /// <param name="page">当前请求的页面。</param>
        /// <param name="baseUrl">路径的基准网址。</param>
        /// <param name="path">复合静态文件的虚拟路径；或是指向该文件的网址。</param>
        /// <param name="priority">指示样式是否优先输出。</param>
        public static void RegisterCompoundStaticFile(System.Web.UI.Page page, string baseUrl, string path, bool priority)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (!CompoundStaticFileHandler.CompoundStaticFileIndividually)
            {
                // Mirrors ClientScriptUtility.RegisterCompoundStaticFile. baseUrl is prefixed by
                // plain concatenation, and the key is registered under StyleUtility.
                RegisterClientStyleUrl(page, typeof(StyleUtility), "CompoundStaticFile\t" + path, baseUrl != null ? baseUrl + path : path, priority);
                return;
            }

            CompoundStaticFileElement element = WebManager.Configuration.CompoundStaticFiles[path];
            if (element == null)
            {
                // Example: "site.css?v=3" is not configured, so "site.css" is tried. A '?' or '#'
                // at index 0 does not trigger the retry.
                int queryStringStart = path.IndexOfAny(QueryStringStartChars);
                if (queryStringStart > 0)
                {
                    element = WebManager.Configuration.CompoundStaticFiles[path.Substring(0, queryStringStart)];
                }
                if (element == null)
                {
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
                switch (resource.ResourceType)
                {
                    case ResourceType.AssemblyResource:
                        url = Utility.GetWebResourceUrl(resource.GetSomeoneTypeInAssembly(), resource.Name);
                        break;

                    case ResourceType.File:
                        url = resource.Path;
                        break;

                    default:
                        // Resource types other than assembly resources and files produce no link.
                        continue;
                }

                // The resource's string form in the key keeps each resource of one compound path
                // distinct.
                RegisterClientStyleUrl(page, typeof(StyleUtility), "CompoundStaticFile\t" + path + '\t' + resource, url, priority);
            }
        }

        static void RegisterClientStyleResource(params IStyleEntry[] entries)
        {
            // Reads the current handler directly. When it is not a page, warning 5204 is logged
            // and nothing is registered.
            System.Web.UI.Page page = HttpContext.Current.CurrentHandler as System.Web.UI.Page;
            if (page == null)
            {
                Logging.Page.Warning(LoggingTargets.File, 5204, Resources.Log_CurrentContextIsNotPage);
                return;
            }

            foreach (IStyleEntry entry in entries)
            {
                entry.Register(page);
            }
        }

        static void RegisterClientStyle(System.Web.UI.Page page, string key, Control control, bool priority)
        {
            List<string> registeredStyles;
            // Page.Items lives with the page instance, so duplicates are tracked per request.
            if (page.Items.Contains(StyleRegisterKey))
            {
                registeredStyles = (List<string>)page.Items[StyleRegisterKey];
                if (registeredStyles.Contains(key))
                {
                    return;
                }
            }
            else
            {
                // 如果当前集合中不包含已注册的样式，则创建一个新集合。
                page.Items[StyleRegisterKey] = registeredStyles = new List<string>();
            }

            int priorityIndex;
            if (priority)
            {
                // 如果是最高优先级，将它加入在全局样式的最前面。
                // 其顺序依次为：
                // 1.应用程序根目录下的Style.[主题].css；
                // 2.应用程序根目录下的Style.css；
                // 3.自动生成的样式块；
                // 4.文件加载顺序顺序（通过 @Page\@Control Style 标记执行）；
                // 5.编程顺序。
                // 
                // 所以，根据简单的加载策略，应当这样加载：
                // 1.用户定义的样式表Style.[主题].css；
                // 2.用户定义的样式表Style.css；
                // 3.根据控件初始化器指示自动加载；
                // 4.其他；
                // 
                // 所以，需要首先保证以前的高优先级样式已经加载，
                // 然后才能将当前高优先级样式加到以前高优先级样式
                // 和加载的低优先级样式的中间。
                priorityIndex = 0;
                // Counts leading header controls until one holds a link, found recursively, or one
                // is a non-priority HtmlBase. Example: [title, priority link P from here, markup
                // link L]. The title counts (1), P counts (2), and L stops the scan, so the new
                // control goes between P and L.
                foreach (Control c in page.Header.Controls)
                {
                    if (ContainsHtmlLink(c))
                    {
                        break;
                    }
                    HtmlBase htmlBase = c as HtmlBase;
                    if (htmlBase != null && !htmlBase.Priority)
                    {
                        break;
                    }
                    priorityIndex++;
                }
            }
            else
            {
                // 如果是低优先级，将它加载在最后面。
                priorityIndex = page.Header.Controls.Count;
            }

            // The key is recorded only when the control is actually inserted.
            registeredStyles.Add(key);
            page.Header.Controls.AddAt(priorityIndex, control);
        }

        static bool ContainsHtmlLink(Control control)
        {
            if (control == null)
            {
                return false;
            }
            // Matches the framework's HtmlLink and generic controls with a "link" tag name in any
            // case, then searches children. StyleUtility.HtmlLink is neither, so earlier priority
            // links from this class do not stop the scan.
            if (control is System.Web.UI.HtmlControls.HtmlLink)
            {
                return true;
            }
            HtmlGenericControl genericControl = control as HtmlGenericControl;
            if (genericControl != null && string.Equals(genericControl.TagName, "link", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            foreach (Control c in control.Controls)
            {
                if (ContainsHtmlLink(c))
                {
                    return true;
                }
            }
            return false;
        }

        #region 内嵌类

        /// <summary>
        /// 客户端样式输入项接口。
        /// </summary>
        private interface IStyleEntry
        {
            /// <summary>
            /// 将样式引用注册到客户端。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            void Register(System.Web.UI.Page page);
        }

        /// <summary>
        /// 客户端样式引用。
        /// </summary>
        private sealed class StyleIncludeEntry : IStyleEntry
        {
            readonly string key;

            /// <summary>
            /// Called on every Register, so the configured URLs are read per page, not once.
            /// </summary>
            readonly Func<UrlElementCollection> getUrlElements;

            internal StyleIncludeEntry(string key, Func<UrlElementCollection> getUrlElements)
            {
                this.key = key;
                this.getUrlElements = getUrlElements;
            }

            /// <summary>
            /// 将样式引用注册到客户端。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public void Register(System.Web.UI.Page page)
            {
                UrlElementCollection urlElements = getUrlElements();
                foreach (UrlElement urlElement in urlElements)
                {
                    // Keys use ':' between prefix and URL. The entry is always a priority one.
                    RegisterClientStyleUrl(page, typeof(StyleUtility), key + ':' + urlElement.Url, page.ResolveClientUrl(IO.IOUtility.CombinePath(urlElements.BaseUrl, urlElement.Url)), true);
                }
            }
        }

        /// <summary>
        /// 客户端样式资源。
        /// </summary>
        private sealed class StyleResourceEntry : IStyleEntry
        {
            /// <summary>
            /// 资源名称。
            /// </summary>
            readonly string name;

            internal StyleResourceEntry(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// 应用客户端样式资源。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public void Register(System.Web.UI.Page page)
            {
                // The resource name is the key under StyleUtility, and the URL comes from
                // StyleUtility's assembly.
                RegisterClientStyleUrl(page, typeof(StyleUtility), name, Utility.GetWebResourceUrl(typeof(StyleUtility), name), true);
            }
        }

        /// <summary>
        /// 客户端样式块。
        /// </summary>
        private class StyleBlockEntry : IStyleEntry
        {
            /// <summary>
            /// 获取客户端样式块内容。
            /// </summary>
            readonly string block;

            /// <summary>
            /// 初始化<see cref="StyleUtility.StyleBlockEntry"/>实例。
            /// </summary>
            /// <param name="block">块。</param>
            internal StyleBlockEntry(string block)
            {
                this.block = block;
            }

            /// <summary>
            /// 获取块。
            /// </summary>
            protected string Block
            {
                // Exposes the raw text to subclasses. ImageStyleBlockEntry uses it as a format
                // string.
                get { return block; }
            }

            /// <summary>
            /// 应用客户端样式块。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public virtual void Register(System.Web.UI.Page page)
            {
                // The block text is registered as it is, so it also serves as the dedup key.
                RegisterClientStyleBlock(page, typeof(StyleUtility), this.block, true);
            }
        }

        /// <summary>
        /// 内嵌图片的客户端样式块。
        /// </summary>
        private sealed class ImageStyleBlockEntry : StyleBlockEntry
        {
            /// <summary>
            /// 获取图片字段。
            /// </summary>
            readonly string image;

            internal ImageStyleBlockEntry(string block, string image)
                : base(block)
            {
                this.image = image;
            }

            /// <summary>
            /// 应用客户端样式块。
            /// </summary>
            /// <param name="page">当前请求的页面。</param>
            public override void Register(System.Web.UI.Page page)
            {
                // Fills {0} with the image's web resource URL from ImageUtility's assembly. The
                // formatted text becomes the key, so a different URL counts as a different block.
                RegisterClientStyleBlock(page, typeof(StyleUtility), string.Format(CultureInfo.InvariantCulture, Block, Utility.GetWebResourceUrl(typeof(ImageUtility), image)), true);
            }
        }

        /// <summary>
        /// 客户端HTML块。
        /// </summary>
        private class HtmlBase : HtmlContainerControl
        {
            /// <summary>
            /// 获取CSS优先级。
            /// </summary>
            private readonly bool priority;

            /// <summary>
            /// 初始化<see cref="EvvaVik.ZalriNia.Framework.Web.UI.StyleUtility.HtmlBase"/>实例。
            /// </summary>
            /// <param name="tag">HTML标记名称。</param>
            /// <param name="priority">指示是否优先输出。</param>
            protected HtmlBase(string tag, bool priority)
                : base(tag)
            {
                // Read by RegisterClientStyle's scan, where a false value marks where priority
                // styles end.
                this.priority = priority;
            }

            /// <summary>
            /// 获取样式的优先级。
            /// </summary>
            internal bool Priority
            {
                get { return priority; }
            }
        }

        /// <summary>
        /// 客户端HTML链接块。
        /// </summary>
        private sealed class HtmlLink : HtmlBase
        {
            /// <summary>
            /// 初始化<see cref="EvvaVik.ZalriNia.Framework.Web.UI.StyleUtility.HtmlLink"/>实例。
            /// </summary>
            /// <param name="priority">指示是否优先输出。</param>
            internal HtmlLink(bool priority)
                : base("link", priority)
            { }

            /// <summary>
            /// 将HTML控件内容呈现到指定的 <see cref="HtmlTextWriter"/>中。
            /// </summary>
            /// <param name="writer">要写入的 <see cref="HtmlTextWriter"/>的输出流。</param>
            protected override void Render(HtmlTextWriter writer)
            {
                // Written as a self-closing tag with its attributes only. No children and no end
                // tag are rendered.
                writer.WriteBeginTag(TagName);
                RenderAttributes(writer);
                writer.Write(" />");
            }
        }

        /// <summary>
        /// 客户端HTMLStyle块。
        /// </summary>
        private sealed class HtmlStyle : HtmlBase
        {
            private const string ContentKey = "Content";

            /// <summary>
            /// 初始化<see cref="EvvaVik.ZalriNia.Framework.Web.UI.StyleUtility.HtmlStyle"/>实例。
            /// </summary>
            /// <param name="priority">指示是否优先输出。</param>
            internal HtmlStyle(bool priority)
                : base("style", priority)
            { }

            /// <summary>
            /// 获取或设置样式风格标签之间的内容。
            /// </summary>
            [WebCategory("Appearance")]
            [DefaultValue("")]
            [Localizable(false)]
            [WebDescription("Description_Content")]
            public string Content
            {
                // Stored in view state; an unset value reads as an empty string.
                get { return (string)ViewState[ContentKey] ?? string.Empty; }
                set { ViewState[ContentKey] = value; }
            }

            /// <summary>
            /// 将HTML控件内容呈现到指定的 <see cref="HtmlTextWriter"/>中。
            /// </summary>
            /// <param name="writer">要写入的 <see cref="HtmlTextWriter"/>的输出流。</param>
            protected override void Render(HtmlTextWriter writer)
            {
                // The type attribute is added before the begin tag so it is written inside that
                // tag.
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
                writer.RenderBeginTag(HtmlTextWriterTag.Style);
                writer.Write(Content);
                writer.RenderEndTag();
            }
        }

        #endregion
    }
}
