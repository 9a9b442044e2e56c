namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    using System.Configuration;
    using EvvaVik.ZalriNia.Framework.Configuration;

    /// <summary>
    /// The URLs of the scripts and styles that the pages take from outside the library.
    /// </summary>
    public class ExternalResourceElement : ConfigurationElement {
        private const string JQueryScriptUrlElementName = "jQueryScriptUrl";
        private const string JQueryUIScriptUrlElementName = "jQueryUIScriptUrl";
        private const string JQueryBgiframeScriptUrlElementName = "jQueryBgiframeScriptUrl";
        private const string TinyMCEScriptUrlElementName = "tinyMCEScriptUrl";
        private const string JQueryUIStyleUrlElementName = "jQueryUIStyleUrl";

        public ExternalResourceElement() {
        }

        [ConfigurationProperty(JQueryScriptUrlElementName)]
        public UrlElementCollection JQueryScriptUrl {
            get { return (UrlElementCollection)base[JQueryScriptUrlElementName]; }
        }

        [ConfigurationProperty(JQueryUIScriptUrlElementName)]
        public UrlElementCollection JQueryUIScriptUrl {
            get { return (UrlElementCollection)base[JQueryUIScriptUrlElementName]; }
        }

        [ConfigurationProperty(JQueryBgiframeScriptUrlElementName)]
        public UrlElementCollection JQueryBgiframeScriptUrl {
            get { return (UrlElementCollection)base[JQueryBgiframeScriptUrlElementName]; }
        }

        [ConfigurationProperty(TinyMCEScriptUrlElementName)]
        public UrlElementCollection TinyMCEScriptUrl {
            get { return (UrlElementCollection)base[TinyMCEScriptUrlElementName]; }
        }

        [ConfigurationProperty(JQueryUIStyleUrlElementName)]
        public UrlElementCollection JQueryUIStyleUrl {
            get { return (UrlElementCollection)base[JQueryUIStyleUrlElementName]; }
        }
    }
}
