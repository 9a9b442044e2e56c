namespace EvvaVik.ZalriNia.Framework.ComponentModel
{
    /// <summary>
    /// 値の指定に関するオプションを表す列挙型です。
    /// </summary>
    public enum ValueSpecificationOption
    {
        /// <summary>
        /// 値の指定を許可します。
        /// </summary>
        Allowed = 0,

        /// <summary>
        /// 値の指定を必須とします。
        /// </summary>
        Required = 1,

        /// <summary>
        /// 値の指定を許可しません。
        /// </summary>
        NotAllowed = 2,
    }
}
