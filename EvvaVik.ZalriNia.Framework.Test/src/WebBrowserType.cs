namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Selenium WebDriverが操作するWebブラウザーの種類を表します。
    /// </summary>
    public enum WebBrowserType
    {
        /// <summary>
        /// 不明なWebブラウザー
        /// </summary>
        Unknown,

        /// <summary>
        /// Internet Explorer
        /// </summary>
        InternetExplorer,

        /// <summary>
        /// Firefox
        /// </summary>
        Firefox,

        /// <summary>
        /// Google Chrome
        /// </summary>
        Chrome,

        /// <summary>
        /// Chromium
        /// </summary>
        Chromium,

        /// <summary>
        /// Safari
        /// </summary>
        Safari,

        /// <summary>
        /// Microsoft Edge
        /// </summary>
        Edge
    }
}
