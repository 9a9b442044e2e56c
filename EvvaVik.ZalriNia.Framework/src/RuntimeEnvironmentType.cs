namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// 実行環境の種類を表す列挙型です。
    /// </summary>
    public enum RuntimeEnvironmentType
    {
        /// <summary>
        /// コンソールアプリケーションを表します。
        /// </summary>
        Console = 0,

        /// <summary>
        /// ウィンドウアプリケーションを表します。
        /// </summary>
        Window = 1,

        /// <summary>
        /// Web アプリケーションを表します。
        /// </summary>
        Web = 2,

        /// <summary>
        /// デザイナを表します。
        /// </summary>
        Designer = 3,
    }
}
