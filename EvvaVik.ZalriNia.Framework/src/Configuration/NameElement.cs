namespace EvvaVik.ZalriNia.Framework.Configuration
{
    using System.Configuration;
    using System.Diagnostics;

    /// <summary>
    /// 包含 &lt;name&gt; 属性的配置节元素。
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class NameElement : AnonymouseParameterGenericConfigurationElement<string>
    {
        /// <summary>
        /// 表示名称的属性名称。
        /// </summary>
        private const string NameAttributeName = "name";

        /// <summary>
        /// 初始化 NameElement 类的新实例。
        /// </summary>
        public NameElement()
        {
        }

        /// <summary>
        /// 用指定的 字符串 初始化 NameElement 类的新实例。
        /// </summary>
        /// <param name="name">要作为初始化值的 字符串。 </param>
        public NameElement(string name)
        {
            // The value goes through the configuration indexer, so it lands in the same property
            // store that loading from XML fills.
            this.Name = name;
        }

        /// <summary>
        /// 获取或设置符合XML name 规则的名称。
        /// </summary>
        [ConfigurationProperty(NameAttributeName, IsRequired = true)]
        public string Name
        {
            get
            {
                // IsRequired means XML without a name attribute fails to load. The cast expects
                // the stored value to be a string.
                return (string)this[NameAttributeName];
            }
            set
            {
                this[NameAttributeName] = value;
            }
        }
    }
}
