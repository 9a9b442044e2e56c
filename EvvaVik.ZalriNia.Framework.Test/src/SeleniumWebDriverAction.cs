namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// <see cref="SeleniumWebDriverManager.Execute(System.Uri, SeleniumWebDriverAction)"/> で実行する操作を表します。
    /// </summary>
    /// <param name="webDriver">操作に使うWebDriver</param>
    public delegate void SeleniumWebDriverAction(SeleniumWebDriver webDriver);
}
