using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI {
	/// <summary>
	/// 委任 <see cref="HtmlTextWriter"/> 类型的请求，允许带固定条件的属性输出。
	/// </summary>
	public class HtmlTextWriterWrapper {
		/// <summary>
		/// Every instance method renders through this writer, and the client-id overloads register
		/// through the manager; both are required and never null after construction.
		/// </summary>
		private readonly HtmlTextWriter writer;
		readonly ClientScriptManager manager;
		/// <summary>
		/// 初始化 <see cref="HtmlTextWriterWrapper"/> 类型的新实例。
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="manager"></param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="manager"/> 为空引用。</exception>
		public HtmlTextWriterWrapper(HtmlTextWriter writer, ClientScriptManager manager) {
			// Failing here keeps later render calls from throwing far from the cause.
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			if (manager == null) {
				throw new ArgumentNullException("manager");
			}
			this.writer = writer;
			this.manager = manager;
		}

		/// <summary>
		/// 向当前 <see cref="HtmlTextWriter"/>写入内容。
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		/// <param name="encoding"></param>
		/// <param name="keepSpace"></param>
		/// <param name="keepBreak"></param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 为空引用。</exception>
		public static void Write(HtmlTextWriter writer, string value, bool encoding, bool keepSpace, bool keepBreak) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			// Null and empty text write nothing, so callers may pass optional content without
			// checking it first.
			if (string.IsNullOrEmpty(value)) {
				return;
			}
			// The flags go straight to the project's own encoder, so their meaning is defined
			// there and not here.
			WebUtility.HtmlEncode(value, encoding, keepSpace, keepBreak, writer);
		}
		/// <overloads>
		/// 控制 <see cref="HtmlTextWriter"/> 的相关行为。
		/// </overloads>
		/// <summary>
		/// 控制 <see cref="HtmlTextWriter"/> 的相关行为。
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 为空引用。</exception>
		public static void AddAttribute(HtmlTextWriter writer, HtmlTextWriterAttribute key, string value) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			// An empty value is skipped rather than rendered as an empty attribute, so an unset
			// property leaves no trace in the markup.
			if (string.IsNullOrEmpty(value)) {
				return;
			}
			writer.AddAttribute(key, value);
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <exception cref="ArgumentNullException"><paramref name="manager"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public static void AddAttribute(ClientScriptManager manager, string clientId, string name, string value) {
			if (manager == null) {
				throw new ArgumentNullException("manager");
			}
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			// Null becomes empty so the expando is still registered; unlike the writer overloads,
			// this path never skips.
			if (value == null) {
				value = string.Empty;
			}

			manager.RegisterExpandoAttribute(clientId, name, value);
		}

		/// <summary>
		/// 允许在 <see cref="HtmlTextWriter"/> 中影响最终内容输出的属性值。
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 为空引用。</exception>
		public static void AddAttribute(HtmlTextWriter writer, HtmlTextWriterAttribute key, //
			bool value, bool condition) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			if (!condition) {
				return;
			}
			// Lowercased so the markup gets "true"/"false" rather than the .NET spelling
			// "True"/"False".
			writer.AddAttribute(key, value.ToString().ToLowerInvariant());
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="manager"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public static void AddAttribute(ClientScriptManager manager, string clientId, string name, //
			bool value, bool condition) {
			if (manager == null) {
				throw new ArgumentNullException("manager");
			}
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// When the condition is false an empty value is still registered instead of skipping,
			// which differs from the writer overload above.
			manager.RegisterExpandoAttribute(clientId, name, condition
				? value.ToString().ToLowerInvariant() : string.Empty);
		}

		/// <summary>
		/// 允许在 <see cref="HtmlTextWriter"/> 中影响最终内容输出的属性值。
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 为空引用。</exception>
		public static void AddAttribute(HtmlTextWriter writer, HtmlTextWriterAttribute key, //
			int value, bool condition) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			// 参考资料:
			// http://msdn.microsoft.com/en-us/library/system.web.ui.htmltextwriter.addattribute.aspx
			if (!condition) {
				return;
			}
			// Invariant culture keeps digits and the minus sign independent of the request
			// culture, for example -5 stays "-5".
			writer.AddAttribute(key, value.ToString(CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="manager"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public static void AddAttribute(ClientScriptManager manager, string clientId, string name, //
			int value, bool condition) {
			if (manager == null) {
				throw new ArgumentNullException("manager");
			}
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			manager.RegisterExpandoAttribute(clientId, name, condition
				? value.ToString(CultureInfo.InvariantCulture) : string.Empty);
		}

		/// <summary>
		/// 允许在 <see cref="HtmlTextWriter"/> 中影响最终内容输出的属性值。
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> 为空引用。</exception>
		public static void AddAttribute(HtmlTextWriter writer, HtmlTextWriterAttribute key, //
			Enum value, bool condition) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			if (!condition) {
				return;
			}
			// Enum names are lowercased, so a member named Hidden is written as "hidden"; a null
			// value throws here.
			writer.AddAttribute(key, value.ToString().ToLowerInvariant());
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="manager"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public static void AddAttribute(ClientScriptManager manager, string clientId, string name, //
			Enum value, bool condition) {
			if (manager == null) {
				throw new ArgumentNullException("manager");
			}
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// Same rule as the bool and int forms: a false condition still registers the expando,
			// with an empty value.
			manager.RegisterExpandoAttribute(clientId, name, condition
				? value.ToString().ToLowerInvariant() : string.Empty);
		}
		/// <summary>
		/// 呈现指定的属性到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="attributes"></param>
		public void RenderAttributeCollection(AttributeCollection attributes) {
			// A null collection is ignored so controls without attributes can be passed directly.
			if (attributes == null) {
				return;
			}
			// The attributes are queued on the writer and only appear on the next begin tag, so
			// this must come before RenderBeginTag.
			attributes.AddAttributes(writer);
		}

		/// <summary>
		/// 向 <see cref="HtmlTextWriter"/> 对象写入指定的起始 <see cref="HtmlTextWriter"/> 标记。
		/// </summary>
		/// <param name="tagKey">要写入的 HTML 标记。</param>
		public void RenderBeginTag(HtmlTextWriterTag tagKey) {
			// Consumes every attribute and style queued since the previous tag.
			writer.RenderBeginTag(tagKey);
		}
		/// <summary>
		/// 向 <see cref="HtmlTextWriter"/> 对象写入指定的结束 <see cref="HtmlTextWriter"/> 标记。
		/// </summary>
		public void RenderEndTag() {
			writer.RenderEndTag();
		}
		/// <summary>
		/// 生成 <see cref="WebControl"/> 及其内容的服务器控件输出，并将其存储在指定的 <see cref="HtmlTextWriter"/> 对象中。
		/// </summary>
		/// <param name="control"></param>
		public void RenderControl(Control control) {
			// A null control renders nothing rather than throwing.
			if (control == null) {
				return;
			}
			control.RenderControl(writer);
		}
		/// <overloads>
		/// 控制 <see cref="HtmlTextWriter"/> 的相关行为。
		/// </overloads>
		/// <summary>
		/// 控制 <see cref="HtmlTextWriter"/> 的相关行为。
		/// </summary>
		/// <param name="value"></param>
		/// <param name="encoding"></param>
		/// <param name="keepSpace"></param>
		/// <param name="keepBreak"></param>
		public void Write(string value, bool encoding, bool keepSpace, bool keepBreak) {
			if (string.IsNullOrEmpty(value)) {
				return;
			}
			WebUtility.HtmlEncode(value, encoding, keepSpace, keepBreak, writer);
		}
		/// <summary>
		/// 控制 <see cref="HtmlTextWriter"/> 的相关行为。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddAttribute(HtmlTextWriterAttribute key, string value) {
			// Same empty-value rule as the static overload: nothing is queued for null or empty.
			if (string.IsNullOrEmpty(value)) {
				return;
			}
			writer.AddAttribute(key, value);
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <exception cref="ArgumentNullException"><paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public void AddAttribute(string clientId, string name, string value) {
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// Null is turned into empty so the expando is always registered.
			if (value == null) {
				value = string.Empty;
			}

			manager.RegisterExpandoAttribute(clientId, name, value);
		}

		/// <summary>
		/// 允许在 <see cref="HtmlTextWriter"/> 中影响最终内容输出的属性值。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		public void AddAttribute(HtmlTextWriterAttribute key, bool value, bool condition) {
			// 参考资料:
			// http://msdn.microsoft.com/en-us/library/system.web.ui.htmltextwriter.addattribute.aspx
			if (!condition) {
				return;
			}
			writer.AddAttribute(key, value.ToString().ToLowerInvariant());
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public void AddAttribute(string clientId, string name, bool value, bool condition) {
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// A false condition registers an empty value rather than skipping.
			manager.RegisterExpandoAttribute(clientId, name, condition
				? value.ToString().ToLowerInvariant() : string.Empty);
		}

		/// <summary>
		/// 允许在 <see cref="HtmlTextWriter"/> 中影响最终内容输出的属性值。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		public void AddAttribute(HtmlTextWriterAttribute key, int value, bool condition) {
			// 参考资料:
			// http://msdn.microsoft.com/en-us/library/system.web.ui.htmltextwriter.addattribute.aspx
			if (!condition) {
				return;
			}
			// Invariant formatting keeps the number the same under any request culture.
			writer.AddAttribute(key, value.ToString(CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public void AddAttribute(string clientId, string name, int value, bool condition) {
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// A false condition registers an empty value rather than skipping.
			manager.RegisterExpandoAttribute(clientId, name, condition
				? value.ToString(CultureInfo.InvariantCulture) : string.Empty);
		}

		/// <summary>
		/// 允许在 <see cref="HtmlTextWriter"/> 中影响最终内容输出的属性值。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		public void AddAttribute(HtmlTextWriterAttribute key, Enum value, bool condition) {
			// 参考资料:
			// http://msdn.microsoft.com/en-us/library/system.web.ui.htmltextwriter.addattribute.aspx
			if (!condition) {
				return;
			}
			// Lowercases the enum name; a null value throws.
			writer.AddAttribute(key, value.ToString().ToLowerInvariant());
		}
		/// <summary>
		/// 向 <paramref name="clientId"/> 对应的页面元素增加一个属性。
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="condition"></param>
		/// <exception cref="ArgumentNullException"><paramref name="clientId"/> 为空引用。
		/// <para>-或-</para>
		/// <paramref name="name"/> 为空引用。</exception>
		public void AddAttribute(string clientId, string name, Enum value, bool condition) {
			if (clientId == null) {
				throw new ArgumentNullException("clientId");
			}
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// A false condition registers an empty value rather than skipping.
			manager.RegisterExpandoAttribute(clientId, name, condition
				? value.ToString().ToLowerInvariant() : string.Empty);
		}

		/// <summary>
		/// 呈现指定的样式到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="value"></param>
		public void AddStyleAttribute(Style value) {
			// A null style adds nothing.
			if (value == null) {
				return;
			}
			value.AddAttributesToRender(writer);
		}
		/// <summary>
		/// 呈现指定的样式到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddStyleAttribute(HtmlTextWriterStyle key, System.Drawing.Color value) {
			// Color.Empty means unset, so no style is written.
			if (value == System.Drawing.Color.Empty) {
				return;
			}
			// Known colors keep their name, such as "Red".
			if (value.IsNamedColor) {
				writer.AddStyleAttribute(key, value.Name);
			}
			else {
				// An unnamed color's Name is eight hex digits of ARGB; dropping the first two
				// removes alpha, so "ff336699" becomes "#336699".
				writer.AddStyleAttribute(key, "#" + value.Name.Substring(2));
			}
		}
		/// <summary>
		/// 呈现指定的样式到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddStyleAttribute(HtmlTextWriterStyle key, Unit value) {
			// Unit.Empty means unset, so no style is written.
			if (value == Unit.Empty) {
				return;
			}
			writer.AddStyleAttribute(key, value.ToString());
		}
		/// <summary>
		/// 呈现指定的样式到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddStyleAttribute(HtmlTextWriterStyle key, string value) {
			if (string.IsNullOrEmpty(value)) {
				return;
			}
			writer.AddStyleAttribute(key, value);
		}
		/// <summary>
		/// 呈现指定的样式到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddStyleAttribute(HtmlTextWriterStyle key, BorderStyle value) {
			// NotSet is the unset value, so nothing is written.
			if (value == BorderStyle.NotSet) {
				return;
			}
			writer.AddStyleAttribute(key, value.ToString());
		}
		/// <summary>
		/// 呈现指定的样式到 <see cref="HtmlTextWriter"/>。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddStyleAttribute(HtmlTextWriterStyle key, TextAlign value) {
			// Left is treated as the default and skipped; every other value is written lowercased,
			// for example "right".
			if (value == TextAlign.Left) {
				return;
			}
			writer.AddStyleAttribute(key, value.ToString().ToLowerInvariant());
		}
	}
}
