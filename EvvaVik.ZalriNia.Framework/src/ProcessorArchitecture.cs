namespace EvvaVik.ZalriNia.Framework
{
    /// <summary>
    /// プロセッサのアーキテクチャを表す列挙型です。
    /// </summary>
    public enum ProcessorArchitecture
    {
        /// <summary>
        /// x86 を表します。
        /// </summary>
        X86 = 0,

        /// <summary>
        /// IA64 を表します。
        /// </summary>
        IA64 = 6,

        /// <summary>
        /// x64 を表します。
        /// </summary>
        X64 = 9,

        /// <summary>
        /// 不明なアーキテクチャを表します。
        /// </summary>
        Unknown = -1,
    }
}
