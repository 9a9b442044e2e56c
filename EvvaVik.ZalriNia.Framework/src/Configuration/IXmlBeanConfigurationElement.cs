namespace EvvaVik.ZalriNia.Framework.Configuration
{
    /// <summary>
    /// Xml Bean による構成要素を表すインターフェースです。
    /// </summary>
    public interface IXmlBeanConfigurationElement
    {
        /// <summary>
        /// 構成要素が読み取り専用かどうかを取得します。
        /// </summary>
        /// <returns>読み取り専用の場合は true。</returns>
        bool IsReadOnly();
    }
}
