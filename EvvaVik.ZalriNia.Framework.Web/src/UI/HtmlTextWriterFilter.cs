/*
 * Wraps an HtmlTextWriter in a subclass that silently drops chosen attributes, style properties or
 * exact written strings. CreateWriter picks the subclass that matches the given writer (XHTML,
 * HTML 3.2 or plain) and passes the original writer in as the TextWriter that receives the output.
 * Each nested class keeps three name sets built by CreateMap. Attribute and style filtering lasts
 * only until the first RenderBeginTag or DisableFilter call, so it affects just the attributes
 * buffered for the first element. Value filtering in Write(String) stays on for the wrapper's
 * whole life.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
namespace EvvaVik.ZalriNia.Framework.Web.UI {
    public static class HtmlTextWriterFilter {
        /// <summary>
        /// Used when the source writer is an XhtmlTextWriter, so the wrapper keeps XHTML rendering.
        /// </summary>
        private sealed class FilteredXhtmlTextWriter : XhtmlTextWriter, IHtmlTextWriterFilter {
            /// <summary>
            /// These dictionaries serve as sets: every value is null and only the keys matter.
            /// Lookups use the default case-sensitive comparer.
            /// </summary>
            private readonly IDictionary<string, object> attributeFilter;
            private readonly IDictionary<string, object> styleFilter;
            private readonly IDictionary<string, object> valueFilter;
            /// <summary>
            /// Starts true; the first RenderBeginTag or DisableFilter sets it false, and nothing
            /// sets it true again.
            /// </summary>
            private Boolean filterEnabled;

            /// <summary>
            /// Names are stored exactly as given, so they must match the spelling the writer
            /// produces; "Class" will not filter "class".
            /// </summary>
            internal FilteredXhtmlTextWriter(TextWriter writer, IEnumerable<string> ignoreAttributes, IEnumerable<string> ignoreStyles, IEnumerable<string> ignoreValues)
                : base(writer) {
                this.filterEnabled = true;
                this.attributeFilter = CreateMap(ignoreAttributes);
                this.styleFilter = CreateMap(ignoreStyles);
                this.valueFilter = CreateMap(ignoreValues); ;
            }

            /// <summary>
            /// The enum keys are turned into names with this writer's own GetAttributeName and
            /// GetStyleName, so they equal the names computed later in IsIgnoreAttribute(key) and
            /// IsIgnoreStyle(key).
            /// </summary>
            internal FilteredXhtmlTextWriter(TextWriter writer, IEnumerable<HtmlTextWriterAttribute> ignoreAttributes, IEnumerable<HtmlTextWriterStyle> ignoreStyles, IEnumerable<string> ignoreValues)
                : base(writer) {
                this.filterEnabled = true;
                this.attributeFilter = CreateMap(ignoreAttributes, this.GetAttributeName);
                this.styleFilter = CreateMap(ignoreStyles, this.GetStyleName);
                this.valueFilter = CreateMap(ignoreValues); ;
            }

            /// <summary>
            /// The class is private, so outside HtmlTextWriterFilter this is reachable only through
            /// IHtmlTextWriterFilter. It switches off attribute and style filtering before any tag
            /// is rendered.
            /// </summary>
            public void DisableFilter() {
                this.filterEnabled = false;
            }

            /// <summary>
            /// A filtered attribute never reaches the base writer's pending list, so it is absent
            /// from the tag when RenderBeginTag writes it.
            /// </summary>
            public override void AddAttribute(HtmlTextWriterAttribute key, String value) {
                if (this.filterEnabled && this.IsIgnoreAttribute(key)) {
                    return;
                }
                base.AddAttribute(key, value);
            }

            public override void AddAttribute(String name, String value) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value);
            }

            public override void AddAttribute(HtmlTextWriterAttribute key, String value, Boolean encode) {
                if (this.filterEnabled && this.IsIgnoreAttribute(key)) {
                    return;
                }
                base.AddAttribute(key, value, encode);
            }

            public override void AddAttribute(String name, String value, Boolean encode) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value, encode);
            }

            /// <summary>
            /// Enum style keys are compared by their CSS name, e.g.
            /// HtmlTextWriterStyle.BackgroundColor as "background-color".
            /// </summary>
            public override void AddStyleAttribute(HtmlTextWriterStyle key, String value) {
                if (this.filterEnabled && this.IsIgnoreStyle(key)) {
                    return;
                }
                base.AddStyleAttribute(key, value);
            }

            public override void AddStyleAttribute(String name, String value) {
                if (this.filterEnabled && this.IsIgnoreStyle(name)) {
                    return;
                }
                base.AddStyleAttribute(name, value);
            }

            /// <summary>
            /// The base call writes the attributes collected so far on this first tag. Clearing the
            /// flag first means attributes added for every later element pass unfiltered.
            /// </summary>
            public override void RenderBeginTag(String tagName) {
                if (this.filterEnabled) {
                    this.filterEnabled = false;
                }
                base.RenderBeginTag(tagName);
            }

            public override void RenderBeginTag(HtmlTextWriterTag tagKey) {
                if (this.filterEnabled) {
                    this.filterEnabled = false;
                }
                base.RenderBeginTag(tagKey);
            }

            /// <summary>
            /// Not gated by filterEnabled. A string is dropped only when it equals a listed value
            /// exactly; substrings and other Write overloads are not checked here.
            /// </summary>
            public override void Write(String s) {
                if (this.IsIgnoreValue(s)) {
                    return;
                }
                base.Write(s);
            }

            /// <summary>
            /// This overload receives the name directly, so it is checked by name and not through
            /// the enum key.
            /// </summary>
            protected override void AddAttribute(String name, String value, HtmlTextWriterAttribute key) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value, key);
            }

            protected override void AddStyleAttribute(String name, String value, HtmlTextWriterStyle key) {
                if (this.filterEnabled && this.IsIgnoreStyle(name)) {
                    return;
                }
                base.AddStyleAttribute(name, value, key);
            }

            private Boolean IsIgnoreAttribute(String name) {
                return this.attributeFilter.ContainsKey(name);
            }

            /// <summary>
            /// Both the enum and string forms end up as one name lookup, so a name listed in either
            /// form matches either kind of call.
            /// </summary>
            private Boolean IsIgnoreAttribute(HtmlTextWriterAttribute key) {
                return this.IsIgnoreAttribute(this.GetAttributeName(key));
            }

            private Boolean IsIgnoreStyle(String name) {
                return this.styleFilter.ContainsKey(name);
            }

            private Boolean IsIgnoreStyle(HtmlTextWriterStyle key) {
                return this.IsIgnoreStyle(this.GetStyleName(key));
            }

            private Boolean IsIgnoreValue(String value) {
                // The null check is needed because Dictionary.ContainsKey throws on a null key; a
                // null string goes on to the base writer.
                return value != null && this.valueFilter.ContainsKey(value);
            }
        }

        /// <summary>
        /// Same filtering as the XHTML wrapper, chosen when the source writer is an
        /// Html32TextWriter so that its rendering mode is kept.
        /// </summary>
        private sealed class FilteredHtml32TextWriter : Html32TextWriter, IHtmlTextWriterFilter {
            private readonly IDictionary<string, object> attributeFilter;
            private readonly IDictionary<string, object> styleFilter;
            private readonly IDictionary<string, object> valueFilter;
            /// <summary>
            /// Same one-way switch: true until the first rendered tag or DisableFilter.
            /// </summary>
            private Boolean filterEnabled;

            internal FilteredHtml32TextWriter(TextWriter writer, IEnumerable<string> ignoreAttributes, IEnumerable<string> ignoreStyles, IEnumerable<string> ignoreValues)
                : base(writer) {
                this.filterEnabled = true;
                this.attributeFilter = CreateMap(ignoreAttributes);
                this.styleFilter = CreateMap(ignoreStyles);
                this.valueFilter = CreateMap(ignoreValues); ;
            }

            /// <summary>
            /// Enum keys are mapped to names through this instance so that they compare equal to
            /// later lookups.
            /// </summary>
            internal FilteredHtml32TextWriter(TextWriter writer, IEnumerable<HtmlTextWriterAttribute> ignoreAttributes, IEnumerable<HtmlTextWriterStyle> ignoreStyles, IEnumerable<string> ignoreValues)
                : base(writer) {
                this.filterEnabled = true;
                this.attributeFilter = CreateMap(ignoreAttributes, this.GetAttributeName);
                this.styleFilter = CreateMap(ignoreStyles, this.GetStyleName);
                this.valueFilter = CreateMap(ignoreValues); ;
            }

            public void DisableFilter() {
                this.filterEnabled = false;
            }

            public override void AddAttribute(HtmlTextWriterAttribute key, String value) {
                if (this.filterEnabled && this.IsIgnoreAttribute(key)) {
                    return;
                }
                base.AddAttribute(key, value);
            }

            public override void AddAttribute(String name, String value) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value);
            }

            public override void AddAttribute(HtmlTextWriterAttribute key, String value, Boolean encode) {
                if (this.filterEnabled && this.IsIgnoreAttribute(key)) {
                    return;
                }
                base.AddAttribute(key, value, encode);
            }

            public override void AddAttribute(String name, String value, Boolean encode) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value, encode);
            }

            public override void AddStyleAttribute(HtmlTextWriterStyle key, String value) {
                if (this.filterEnabled && this.IsIgnoreStyle(key)) {
                    return;
                }
                base.AddStyleAttribute(key, value);
            }

            public override void AddStyleAttribute(String name, String value) {
                if (this.filterEnabled && this.IsIgnoreStyle(name)) {
                    return;
                }
                base.AddStyleAttribute(name, value);
            }

            /// <summary>
            /// Ends attribute filtering at the first element, as in the XHTML wrapper.
            /// </summary>
            public override void RenderBeginTag(String tagName) {
                if (this.filterEnabled) {
                    this.filterEnabled = false;
                }
                base.RenderBeginTag(tagName);
            }

            public override void RenderBeginTag(HtmlTextWriterTag tagKey) {
                if (this.filterEnabled) {
                    this.filterEnabled = false;
                }
                base.RenderBeginTag(tagKey);
            }

            /// <summary>
            /// Exact, case-sensitive match only; the whole string is skipped when it matches.
            /// </summary>
            public override void Write(String s) {
                if (this.IsIgnoreValue(s)) {
                    return;
                }
                base.Write(s);
            }

            protected override void AddAttribute(String name, String value, HtmlTextWriterAttribute key) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value, key);
            }

            protected override void AddStyleAttribute(String name, String value, HtmlTextWriterStyle key) {
                if (this.filterEnabled && this.IsIgnoreStyle(name)) {
                    return;
                }
                base.AddStyleAttribute(name, value, key);
            }

            private Boolean IsIgnoreAttribute(String name) {
                return this.attributeFilter.ContainsKey(name);
            }

            private Boolean IsIgnoreAttribute(HtmlTextWriterAttribute key) {
                return this.IsIgnoreAttribute(this.GetAttributeName(key));
            }

            private Boolean IsIgnoreStyle(String name) {
                return this.styleFilter.ContainsKey(name);
            }

            private Boolean IsIgnoreStyle(HtmlTextWriterStyle key) {
                return this.IsIgnoreStyle(this.GetStyleName(key));
            }

            /// <summary>
            /// A null value is never treated as ignored.
            /// </summary>
            private Boolean IsIgnoreValue(String value) {
                return value != null && this.valueFilter.ContainsKey(value);
            }
        }

        /// <summary>
        /// Fallback for any other HtmlTextWriter, including subclasses that are neither XHTML nor
        /// HTML 3.2. The wrapper's own markup comes from HtmlTextWriter's implementation, not from
        /// that subclass's.
        /// </summary>
        private sealed class FilteredHtmlTextWriter : HtmlTextWriter, IHtmlTextWriterFilter {
            private readonly IDictionary<string, object> attributeFilter;
            private readonly IDictionary<string, object> styleFilter;
            private readonly IDictionary<string, object> valueFilter;
            /// <summary>
            /// True until the first RenderBeginTag or DisableFilter, then false for good.
            /// </summary>
            private Boolean filterEnabled;

            internal FilteredHtmlTextWriter(TextWriter writer, IEnumerable<string> ignoreAttributes, IEnumerable<string> ignoreStyles, IEnumerable<string> ignoreValues)
                : base(writer) {
                this.filterEnabled = true;
                this.attributeFilter = CreateMap(ignoreAttributes);
                this.styleFilter = CreateMap(ignoreStyles);
                this.valueFilter = CreateMap(ignoreValues); ;
            }

            internal FilteredHtmlTextWriter(TextWriter writer, IEnumerable<HtmlTextWriterAttribute> ignoreAttributes, IEnumerable<HtmlTextWriterStyle> ignoreStyles, IEnumerable<string> ignoreValues)
                : base(writer) {
                this.filterEnabled = true;
                // The unqualified GetAttributeName and GetStyleName are the same inherited
                // instance methods the other wrappers reach through "this".
                this.attributeFilter = CreateMap(ignoreAttributes, GetAttributeName);
                this.styleFilter = CreateMap(ignoreStyles, GetStyleName);
                this.valueFilter = CreateMap(ignoreValues); ;
            }

            public void DisableFilter() {
                this.filterEnabled = false;
            }

            public override void AddAttribute(HtmlTextWriterAttribute key, String value) {
                if (this.filterEnabled && this.IsIgnoreAttribute(key)) {
                    return;
                }
                base.AddAttribute(key, value);
            }

            public override void AddAttribute(String name, String value) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value);
            }

            public override void AddAttribute(HtmlTextWriterAttribute key, String value, Boolean encode) {
                if (this.filterEnabled && this.IsIgnoreAttribute(key)) {
                    return;
                }
                base.AddAttribute(key, value, encode);
            }

            public override void AddAttribute(String name, String value, Boolean encode) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value, encode);
            }

            public override void AddStyleAttribute(HtmlTextWriterStyle key, String value) {
                if (this.filterEnabled && this.IsIgnoreStyle(key)) {
                    return;
                }
                base.AddStyleAttribute(key, value);
            }

            public override void AddStyleAttribute(String name, String value) {
                if (this.filterEnabled && this.IsIgnoreStyle(name)) {
                    return;
                }
                base.AddStyleAttribute(name, value);
            }

            /// <summary>
            /// After this, attributes for later elements are no longer filtered.
            /// </summary>
            public override void RenderBeginTag(String tagName) {
                if (this.filterEnabled) {
                    this.filterEnabled = false;
                }
                base.RenderBeginTag(tagName);
            }

            public override void RenderBeginTag(HtmlTextWriterTag tagKey) {
                if (this.filterEnabled) {
                    this.filterEnabled = false;
                }
                base.RenderBeginTag(tagKey);
            }

            /// <summary>
            /// Value filtering here ignores filterEnabled and applies for the wrapper's whole life.
            /// </summary>
            public override void Write(String s) {
                if (this.IsIgnoreValue(s)) {
                    return;
                }
                base.Write(s);
            }

            protected override void AddAttribute(String name, String value, HtmlTextWriterAttribute key) {
                if (this.filterEnabled && this.IsIgnoreAttribute(name)) {
                    return;
                }
                base.AddAttribute(name, value, key);
            }

            protected override void AddStyleAttribute(String name, String value, HtmlTextWriterStyle key) {
                if (this.filterEnabled && this.IsIgnoreStyle(name)) {
                    return;
                }
                base.AddStyleAttribute(name, value, key);
            }

            private Boolean IsIgnoreAttribute(String name) {
                return this.attributeFilter.ContainsKey(name);
            }

            private Boolean IsIgnoreAttribute(HtmlTextWriterAttribute key) {
                return this.IsIgnoreAttribute(this.GetAttributeName(key));
            }

            private Boolean IsIgnoreStyle(String name) {
                return this.styleFilter.ContainsKey(name);
            }

            private Boolean IsIgnoreStyle(HtmlTextWriterStyle key) {
                return this.IsIgnoreStyle(this.GetStyleName(key));
            }

            /// <summary>
            /// Guards ContainsKey against a null key.
            /// </summary>
            private Boolean IsIgnoreValue(String value) {
                return value != null && this.valueFilter.ContainsKey(value);
            }
        }

        /// <summary>
        /// These signatures match HtmlTextWriter's GetAttributeName and GetStyleName, so the
        /// inherited methods can be passed to CreateMap as method groups.
        /// </summary>
        private delegate String GetAttributeNameDelegate(HtmlTextWriterAttribute attrKey);
        private delegate String GetStyleNameDelegate(HtmlTextWriterStyle styleKey);

        /// <summary>
        /// With no value list, the value set is empty and Write(String) passes everything through.
        /// The plain HtmlTextWriter case comes last because both special writer types also derive
        /// from HtmlTextWriter.
        /// </summary>
        public static HtmlTextWriter CreateWriter(HtmlTextWriter writer, IEnumerable<String> ignoreAttributes, IEnumerable<String> ignoreStyles) {
            if (writer is XhtmlTextWriter) {
                return new FilteredXhtmlTextWriter(writer, ignoreAttributes, ignoreStyles, null);
            }
            if (writer is Html32TextWriter) {
                return new FilteredHtml32TextWriter(writer, ignoreAttributes, ignoreStyles, null);
            }
            return new FilteredHtmlTextWriter(writer, ignoreAttributes, ignoreStyles, null);
        }

        /// <summary>
        /// Same choice of wrapper, but the enum keys are turned into names inside the wrapper's
        /// constructor.
        /// </summary>
        public static HtmlTextWriter CreateWriter(HtmlTextWriter writer, IEnumerable<HtmlTextWriterAttribute> ignoreAttributes, IEnumerable<HtmlTextWriterStyle> ignoreStyles) {
            if (writer is XhtmlTextWriter) {
                return new FilteredXhtmlTextWriter(writer, ignoreAttributes, ignoreStyles, null);
            }
            if (writer is Html32TextWriter) {
                return new FilteredHtml32TextWriter(writer, ignoreAttributes, ignoreStyles, null);
            }
            return new FilteredHtmlTextWriter(writer, ignoreAttributes, ignoreStyles, null);
        }

        /// <summary>
        /// The casts select the string-name constructor; a bare null would be ambiguous between the
        /// string and enum overloads. With no attribute or style lists, only values are filtered.
        /// </summary>
        public static HtmlTextWriter CreateWriter(HtmlTextWriter writer, IEnumerable<String> values) {
            if (writer is XhtmlTextWriter) {
                return new FilteredXhtmlTextWriter(writer, (IEnumerable<String>)null, (IEnumerable<String>)null, values);
            }
            if (writer is Html32TextWriter) {
                return new FilteredHtml32TextWriter(writer, (IEnumerable<String>)null, (IEnumerable<String>)null, values);
            }
            return new FilteredHtmlTextWriter(writer, (IEnumerable<String>)null, (IEnumerable<String>)null, values);
        }

        /// <summary>
        /// A null list gives an empty set. Duplicates collapse through the indexer, and a null name
        /// in the list makes Dictionary throw.
        /// </summary>
        private static IDictionary<String, object> CreateMap(IEnumerable<string> names) {
            var map = new Dictionary<String, object>();
            if (names != null) {
                foreach (String name in names) {
                    map[name] = null;
                }
            }
            return map;
        }

        /// <summary>
        /// Each key's name comes from the delegate, so two enum keys that map to the same name
        /// leave a single entry.
        /// </summary>
        private static IDictionary<String, object> CreateMap(IEnumerable<HtmlTextWriterAttribute> attrKeys, GetAttributeNameDelegate getAttributeName) {
            var map = new Dictionary<String, object>();
            if (attrKeys != null) {
                foreach (HtmlTextWriterAttribute attrKey in attrKeys) {
                    map[getAttributeName(attrKey)] = null;
                }
            }
            return map;
        }

        /// <summary>
        /// Works like the attribute map, with style keys turned into CSS property names.
        /// </summary>
        private static IDictionary<String, object> CreateMap(IEnumerable<HtmlTextWriterStyle> styleKeys, GetStyleNameDelegate getStyleName) {
            var map = new Dictionary<String, object>();
            if (styleKeys != null) {
                foreach (HtmlTextWriterStyle styleKey in styleKeys) {
                    map[getStyleName(styleKey)] = null;
                }
            }
            return map;
        }
    }
}
