#define CODE_ANALYSIS

namespace EvvaVik.ZalriNia.Framework.Threading
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// 包含 <see cref="System.Threading.ReaderWriterLockSlim"/> 的包裝器類別。
    /// </summary>
    /// <remarks>
    /// <para>
    /// 類別 <see cref="ReaderWriterLockSlimWrapper"/> 提供了類 <see cref="System.Threading.ReaderWriterLockSlim"/> 的增強封裝：
    /// <list type="number">
    ///     <item>
    ///         <description>自動化處理進入和離開讀取/寫入模式。</description>
    ///     </item>
    ///     <item>
    ///         <description>啟用超時配置，以避免發生死結。</description>
    ///     </item>
    /// </list>
    /// </para>
    /// </remarks>
    public sealed class ReaderWriterLockSlimWrapper : IReaderWriterLock
    {
        private readonly ReaderWriterLockSlim readerWriterLockSlim;
        private readonly string name;
        private readonly int readLockTimeout;
        private readonly int writeLockTimeout;
        private readonly ReaderLockReleaser readerLockReleaser;
        private readonly WriterLockReleaser writerLockReleaser;
        private readonly UpgradeableReaderLockReleaser upgradeableReaderLockReleaser;

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        public ReaderWriterLockSlimWrapper(string name)
            : this(name, LockRecursionPolicy.NoRecursion, -1, -1, true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(string name, bool safeRelease)
            : this(name, LockRecursionPolicy.NoRecursion, -1, -1, safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="recursionPolicy">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(string name, LockRecursionPolicy recursionPolicy)
            : this(name, recursionPolicy, -1, -1, true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="recursionPolicy">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(string name, LockRecursionPolicy recursionPolicy, bool safeRelease)
            : this(name, recursionPolicy, -1, -1, safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="supportedRecursion">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(string name, SupportedRecursion supportedRecursion)
            : this(name, (LockRecursionPolicy)supportedRecursion, -1, -1, true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="supportedRecursion">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(string name, SupportedRecursion supportedRecursion, bool safeRelease)
            : this(name, (LockRecursionPolicy)supportedRecursion, -1, -1, safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name, int readLockTimeout, int writeLockTimeout)
            : this(name, LockRecursionPolicy.NoRecursion, readLockTimeout, writeLockTimeout, true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="recursionPolicy">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name, LockRecursionPolicy recursionPolicy, int readLockTimeout, int writeLockTimeout)
            : this(name, recursionPolicy, readLockTimeout, writeLockTimeout, true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="supportedRecursion">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name, SupportedRecursion supportedRecursion, int readLockTimeout, int writeLockTimeout)
            : this(name, (LockRecursionPolicy)supportedRecursion, readLockTimeout, writeLockTimeout, true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            int readLockTimeout,
            int writeLockTimeout,
            bool safeRelease)
            : this(name, LockRecursionPolicy.NoRecursion, readLockTimeout, writeLockTimeout, safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="recursionPolicy">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            LockRecursionPolicy recursionPolicy,
            int readLockTimeout,
            int writeLockTimeout,
            bool safeRelease)
        {
            // The name is kept only for the LockTimeoutException message; the timeouts are stored
            // in milliseconds, where -1 means wait forever as ReaderWriterLockSlim defines it.
            this.name = name;
            this.readLockTimeout = readLockTimeout;
            this.writeLockTimeout = writeLockTimeout;

            // 配置 ReaderWriterLockSlim 並初始化狀態
            this.readerWriterLockSlim = new ReaderWriterLockSlim(recursionPolicy);

            // 建立快取的回應物件複本
            if (safeRelease)
            {
                // With safeRelease the cached releasers stay null, so every acquire allocates a
                // fresh releaser that turns inert after its first Dispose; a second Dispose on
                // that object then never exits the lock twice.
                return;
            }

            // Without safeRelease one releaser per lock kind is shared by every acquisition on
            // every thread; each Dispose exits the lock again, so disposing the same returned
            // object twice releases someone else's hold or throws SynchronizationLockException.
            this.readerLockReleaser = new ReaderLockReleaser(this.readerWriterLockSlim, false);
            this.writerLockReleaser = new WriterLockReleaser(this.readerWriterLockSlim, false);
            this.upgradeableReaderLockReleaser = new UpgradeableReaderLockReleaser(this.readerWriterLockSlim, false);
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="supportedRecursion">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="System.Threading.LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            SupportedRecursion supportedRecursion,
            int readLockTimeout,
            int writeLockTimeout,
            bool safeRelease)
            : this(
            name, (LockRecursionPolicy)supportedRecursion, readLockTimeout, writeLockTimeout, safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            TimeSpan readLockTimeout,
            TimeSpan writeLockTimeout)
            : this(name, LockRecursionPolicy.NoRecursion,
                ConvertTimeSpan(readLockTimeout, "readLockTimeout"),
                ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"),
                true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="recursionPolicy">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            LockRecursionPolicy recursionPolicy,
            TimeSpan readLockTimeout,
            TimeSpan writeLockTimeout)
            : this(
                name, recursionPolicy, ConvertTimeSpan(readLockTimeout, "readLockTimeout"),
                ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="supportedRecursion">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="System.Threading.LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            SupportedRecursion supportedRecursion,
            TimeSpan readLockTimeout,
            TimeSpan writeLockTimeout)
            : this(
                name, (LockRecursionPolicy)supportedRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"),
                ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), true)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            TimeSpan readLockTimeout,
            TimeSpan writeLockTimeout,
            bool safeRelease)
            : this(
                name, LockRecursionPolicy.NoRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"),
                ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="recursionPolicy">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            LockRecursionPolicy recursionPolicy,
            TimeSpan readLockTimeout,
            TimeSpan writeLockTimeout,
            bool safeRelease)
            : this(
                name, recursionPolicy, ConvertTimeSpan(readLockTimeout, "readLockTimeout"),
                ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), safeRelease)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ReaderWriterLockSlimWrapper"/> 類別的新執行個體。
        /// </summary>
        /// <param name="name">
        /// <see cref="ReaderWriterLockSlimWrapper"/> 的文字識別名稱。
        /// <para>名稱會出現在等候超時要求 <see cref="LockTimeoutException"/> 中。</para>
        /// </param>
        /// <param name="supportedRecursion">
        /// 二進位值，會指出是否支援遞迴，若有支援，則擷取遞迴的支持水準。 
        /// <para>這些值可以擷取，而且這些屬性適用於 <see cref="LockRecursionPolicy"/> 類別之內的 <see langword="const"/>。
        /// </para>
        /// </param>
        /// <param name="readLockTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="writeLockTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/>
        /// 的例外錯誤，則可以避免死結。
        /// </param>
        /// <param name="safeRelease">
        /// <para>平常 <see cref="IDisposable"/> 的回應物件會重複使用，以減少 GC 的影響。
        /// </para>
        /// <para>但是若要防止回應物件被呼叫多次時，請設定 <paramref name="safeRelease"/> 為 true，但是這會令 GC 稍微增加工作。
        /// </para>
        /// </param>
        public ReaderWriterLockSlimWrapper(
            string name,
            SupportedRecursion supportedRecursion,
            TimeSpan readLockTimeout,
            TimeSpan writeLockTimeout,
            bool safeRelease)
            : this(
                name, (LockRecursionPolicy)supportedRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"),
                ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), safeRelease)
        {
        }

        /// <summary>
        /// 取得布林值，其指出目前的執行緒是否持有讀取端鎖定。
        /// </summary>
        /// <returns>
        /// 如果目前的執行緒持有讀取端鎖定時即為 <see langword="true"/> (Visual Basic 的 True)，否則為 <see langword="false"/>
        /// (Visual Basic 的 False)。
        /// </returns>
        /// <seealso cref="M:EvvaVik.ZalriNia.Framework.Threading.ReaderWriterLockSlimWrapper.AcquireReaderLock"/>
        /// <seealso cref="M:EvvaVik.ZalriNia.Framework.Threading.ReaderWriterLockSlimWrapper.AcquireUpgradeableReaderLock"/>
        public bool IsReaderLockHeld
        {
            // Reports only the calling thread's state, and an upgradeable read does not count as a
            // read lock here.
            get { return this.readerWriterLockSlim.IsReadLockHeld; }
        }

        /// <summary>
        /// 取得布林值，其指出目前的執行緒是否持有寫入端鎖定。
        /// </summary>
        /// <returns>
        /// 如果目前的執行緒持有寫入端鎖定，則為 <see langword="true"/> (Visual Basic 的 True)，否則為 <see langword="false"/>
        /// (Visual Basic 的 False)。
        /// </returns>
        /// <seealso cref="M:EvvaVik.ZalriNia.Framework.Threading.ReaderWriterLockSlimWrapper.AcquireWriterLock"/>
        /// <seealso cref="M:EvvaVik.ZalriNia.Framework.Threading.ReaderWriterLockSlimWrapper.AcquireUpgradeableReaderLock"/>
        public bool IsWriterLockHeld
        {
            get { return this.readerWriterLockSlim.IsWriteLockHeld; }
        }

        /// <summary>
        /// 取得值，指出支援遞迴的等級。
        /// </summary>
        /// <returns>
        /// 遞迴支持等級。
        /// </returns>
        /// <seealso cref="System.Threading.LockRecursionPolicy"/>
        public SupportedRecursion SupportedRecursion
        {
            // The cast relies on SupportedRecursion sharing the underlying values of
            // LockRecursionPolicy; the constructors cast the same way in reverse.
            get { return (SupportedRecursion)this.readerWriterLockSlim.RecursionPolicy; }
        }

        /// <summary>
        /// 轉換成 <see cref="ReaderWriterLockSlim"/> 的顯式轉類別。
        /// </summary>
        /// <param name="value">用來初始化新執行個體的執行個體。</param>
        /// <returns>被轉類別的實體。</returns>
        public static explicit operator ReaderWriterLockSlim(ReaderWriterLockSlimWrapper value)
        {
            // Null maps to null rather than throwing, so the cast can be applied to an unassigned
            // wrapper.
            if (value == null)
            {
                return null;
            }

            return value.ToReaderWriterLockSlim();
        }

        /// <summary>
        /// 轉換成 <see cref="ReaderWriterLockSlim"/>。
        /// </summary>
        /// <returns>傳回轉類別的實體。</returns>
        public ReaderWriterLockSlim ToReaderWriterLockSlim()
        {
            // Exposes the inner lock itself; entering or exiting it directly bypasses the timeouts
            // and the releaser bookkeeping.
            return this.readerWriterLockSlim;
        }

        /// <summary>
        /// 建立讀取端的鎖定。
        /// </summary>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireReaderLock()
        {
            // Uses the timeout fixed at construction; the default constructors pass -1, so these
            // overloads can block indefinitely.
            return this.AcquireReaderLock(this.readLockTimeout);
        }

        /// <summary>
        /// 建立指定執行時間內的讀取端鎖定。
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/> 的例外錯誤。
        /// </param>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireReaderLock(int millisecondsTimeout)
        {
            // 嘗試取得讀取端鎖定
            if (!this.readerWriterLockSlim.TryEnterReadLock(millisecondsTimeout))
            {
                // 超過鎖定等候時間
                throw new LockTimeoutException(this.name);
            }

            // 取得讀取端的解除鎖定回應物件
            return this.GetReaderLockReleaser();
        }

        /// <summary>
        /// 建立指定執行時間內的讀取端鎖定。
        /// </summary>
        /// <param name="timeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/> 的例外錯誤。
        /// </param>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireReaderLock(TimeSpan timeout)
        {
            // 嘗試取得讀取端鎖定
            if (!this.readerWriterLockSlim.TryEnterReadLock(timeout))
            {
                // 超過鎖定等候時間
                throw new LockTimeoutException(this.name);
            }

            // 取得讀取端的解除鎖定回應物件
            return this.GetReaderLockReleaser();
        }

        /// <summary>
        /// 建立寫入端的鎖定。
        /// </summary>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireWriterLock()
        {
            // Uses the write timeout fixed at construction, -1 unless a constructor supplied
            // another value.
            return this.AcquireWriterLock(this.writeLockTimeout);
        }

        /// <summary>
        /// 建立指定執行時間內的寫入端鎖定。
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/> 的例外錯誤。
        /// </param>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireWriterLock(int millisecondsTimeout)
        {
            // 嘗試取得寫入端鎖定
            if (!this.readerWriterLockSlim.TryEnterWriteLock(millisecondsTimeout))
            {
                // 超過鎖定等候時間
                throw new LockTimeoutException(this.name);
            }

            // 取得寫入端的解除鎖定回應物件
            return this.GetWriterLockReleaser();
        }

        /// <summary>
        /// 建立指定執行時間內的寫入端鎖定。
        /// </summary>
        /// <param name="timeout">
        /// 寫入端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/> 的例外錯誤。
        /// </param>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireWriterLock(TimeSpan timeout)
        {
            // 嘗試取得寫入端鎖定
            if (!this.readerWriterLockSlim.TryEnterWriteLock(timeout))
            {
                // 超過鎖定等候時間
                throw new LockTimeoutException(this.name);
            }

            // 取得寫入端的解除鎖定回應物件
            return this.GetWriterLockReleaser();
        }

        /// <summary>
        /// 建立內定逾時時間下的讀取端鎖定。
        /// </summary>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireUpgradeableReaderLock()
        {
            // The upgradeable lock shares the read timeout; there is no separate upgradeable
            // timeout field.
            return this.AcquireUpgradeableReaderLock(this.readLockTimeout);
        }

        /// <summary>
        /// 建立指定執行時間內的讀取端鎖定。
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/> 的例外錯誤。
        /// </param>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireUpgradeableReaderLock(int millisecondsTimeout)
        {
            // 嘗試取得讀取端鎖定
            if (!this.readerWriterLockSlim.TryEnterUpgradeableReadLock(millisecondsTimeout))
            {
                // 超過鎖定等候時間
                throw new LockTimeoutException(this.name);
            }

            // 取得讀取端的解除鎖定回應物件
            return this.GetUpgradeableReaderLockReleaser();
        }

        /// <summary>
        /// 建立指定逾時時間的讀取端鎖定。
        /// </summary>
        /// <param name="timeout">
        /// 讀取端等候鎖定的時間，若在這個時間內無法成功，會進入 <see cref="LockTimeoutException"/> 的例外錯誤。
        /// </param>
        /// <returns>用於解除鎖定的物件。</returns>
        public IDisposable AcquireUpgradeableReaderLock(TimeSpan timeout)
        {
            // 嘗試取得讀取端鎖定
            if (!this.readerWriterLockSlim.TryEnterUpgradeableReadLock(timeout))
            {
                // 超過鎖定等候時間
                throw new LockTimeoutException(this.name);
            }

            // 取得讀取端的解除鎖定回應物件
            return this.GetUpgradeableReaderLockReleaser();
        }

        /// <summary>
        /// Runs inside constructor chaining, before any field is set, so it must stay static and
        /// throw with the caller's parameter name.
        /// </summary>
        private static int ConvertTimeSpan(TimeSpan value, string paramName)
        {
            // TotalMilliseconds is truncated toward zero, so 1.9 ms becomes 1 and -0.5 ms becomes
            // 0; only -1 (infinite) and 0 through int.MaxValue pass, matching what TryEnter*Lock
            // accepts.
            long milliseconds = (long)value.TotalMilliseconds;
            // A TimeSpan of -2 ms or 25 days (about 2,160,000,000 ms, above int.MaxValue) is
            // rejected here, at construction, rather than later on the first acquire.
            if (milliseconds < -1L || milliseconds > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(paramName, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
            }
            return (int)milliseconds;
        }

        /// <summary>
        /// Returns the shared instance when one was cached (safeRelease false), otherwise a new
        /// one-shot releaser.
        /// </summary>
        private IDisposable GetReaderLockReleaser()
        {
            // 取得是否有已建立的回應物件
            if (readerLockReleaser != null)
            {
                return this.readerLockReleaser;
            }

            // 建立新的回應物件實體
            return new ReaderLockReleaser(this.readerWriterLockSlim, true);
        }

        /// <summary>
        /// Same choice as for readers: a shared instance without safeRelease, a fresh one-shot
        /// releaser with it.
        /// </summary>
        private IDisposable GetWriterLockReleaser()
        {
            // 取得是否有已建立的回應物件
            if (writerLockReleaser != null)
            {
                return this.writerLockReleaser;
            }

            // 建立新的回應物件實體
            return new WriterLockReleaser(this.readerWriterLockSlim, true);
        }

        /// <summary>
        /// Same choice as for readers: a shared instance without safeRelease, a fresh one-shot
        /// releaser with it.
        /// </summary>
        private IDisposable GetUpgradeableReaderLockReleaser()
        {
            // 取得是否有已建立的回應物件
            if (upgradeableReaderLockReleaser != null)
            {
                return this.upgradeableReaderLockReleaser;
            }

            // 建立新的回應物件實體
            return new UpgradeableReaderLockReleaser(this.readerWriterLockSlim, true);
        }

        /// <summary>
        /// Base for the disposable handles returned by the acquire methods; each subclass exits
        /// exactly the lock kind it was created for.
        /// </summary>
        private abstract class LockReleaser : IDisposable
        {
            private readonly bool safeMode;
            private ReaderWriterLockSlim readerWriterLockSlim;

            [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
                Justification = "OK, Do not need finalize.")]
            protected LockReleaser(ReaderWriterLockSlim readerWriterLockSlim, bool safeMode)
            {
                this.readerWriterLockSlim = readerWriterLockSlim;
                this.safeMode = safeMode;
                // The type has no finalizer, so this call only satisfies the analyzer; an
                // undisposed releaser leaves the lock held on that thread.
                GC.SuppressFinalize(this);
            }

            [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
                Justification = "OK, Do not need finalize.")]
            public void Dispose()
            {
                // 檢查是否已解除
                if (this.readerWriterLockSlim == null)
                {
                    return;
                }

                // The lock is released before the target is cleared, so if the exit throws, as it
                // does when the current thread holds no such lock, the releaser keeps its target.
                this.Release(this.readerWriterLockSlim);

                // Shared releasers keep their target so they can be reused for the next
                // acquisition; only per-call releasers clear it.
                if (!this.safeMode)
                {
                    return;
                }

                this.readerWriterLockSlim = null;
            }

            protected abstract void Release(ReaderWriterLockSlim releaseTarget);
        }

        private sealed class ReaderLockReleaser : LockReleaser
        {
            internal ReaderLockReleaser(ReaderWriterLockSlim readerWriterLockSlim, bool safeMode)
                : base(readerWriterLockSlim, safeMode)
            {
            }

            protected override void Release(ReaderWriterLockSlim releaseTarget)
            {
                // Must be disposed on the thread that acquired the read lock, as
                // ReaderWriterLockSlim tracks ownership per thread.
                releaseTarget.ExitReadLock();
            }
        }

        private sealed class WriterLockReleaser : LockReleaser
        {
            internal WriterLockReleaser(ReaderWriterLockSlim readerWriterLockSlim, bool safeMode)
                : base(readerWriterLockSlim, safeMode)
            {
            }

            protected override void Release(ReaderWriterLockSlim releaseTarget)
            {
                // Must run on the thread that entered the write lock, or ReaderWriterLockSlim
                // throws.
                releaseTarget.ExitWriteLock();
            }
        }

        private sealed class UpgradeableReaderLockReleaser : LockReleaser
        {
            internal UpgradeableReaderLockReleaser(ReaderWriterLockSlim readerWriterLockSlim, bool safeMode)
                : base(readerWriterLockSlim, safeMode)
            {
            }

            protected override void Release(ReaderWriterLockSlim releaseTarget)
            {
                // Exits only the upgradeable read; a write lock entered while it is held must be
                // disposed first.
                releaseTarget.ExitUpgradeableReadLock();
            }
        }
    }
}
