namespace EvvaVik.ZalriNia.Framework.Xml
{
    using System;

    /// <summary>
    /// Xml Bean を表す属性クラスです。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class XmlBeanAttribute : Attribute
    {
        /// <summary>
        /// This holds null until it is set. Readers see the empty string instead.
        /// </summary>
        private string xmlNodeMember;

        /// <summary>
        /// XmlBeanAttribute の新しいインスタンスを初期化します。
        /// </summary>
        public XmlBeanAttribute() : base()
        {
        }

        /// <summary>
        /// Xml Bean の参照元となる Xml Node 情報を保持するフィールドあるいはプロパティの名前を、取得あるいは設定します。
        /// </summary>
        /// <remarks>
        /// ここで指定するフィールドあるいはプロパティは、<see cref="XmlNodeBase"/> 型でなければなりません。
        /// </remarks>
        /// <value>
        /// Xml Bean の参照元となる Xml Node 情報を保持するフィールドあるいはプロパティの名前。
        /// </value>
        public string XmlNodeMember
        {
            // This never returns null, so callers test for an empty string to mean "not
            // specified".
            get { return this.xmlNodeMember ?? string.Empty; }
            set { this.xmlNodeMember = value; }
        }
    }
}
