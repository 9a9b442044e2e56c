/*
 * Forwards Write and WriteLine to another listener that is chosen on first use. The target is the
 * TraceListener stored in the AppDomain data slot named by the appDomainDataName attribute.
 * Failing that, it is the shared listener named by fallbackListenerName, obtained from
 * DiagnosticsUtility. Failing that, it is a listener that discards everything. The choice is made
 * once under a lock and kept for the listener's lifetime.
 */
using System;
using System.Diagnostics;
using System.Security;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// 別のトレースリスナにトレースを送るトレースリスナを表します。
    /// </summary>
    public class CascadingTraceListener : TraceListener
    {
        /// <summary>
        /// These are attribute names read from configuration; TraceListener.Attributes only accepts
        /// names that GetSupportedAttributes returns.
        /// </summary>
        private const string AppDomainDataNameAttributeName = "appDomainDataName";
        private const string FallbackListenerNameAttributeName = "fallbackListenerName";
        private static readonly string[] SupportedAttributes = new[]
        {
            AppDomainDataNameAttributeName,
            FallbackListenerNameAttributeName
        };
        /// <summary>
        /// volatile so that the unlocked read in EnsureTargetListener sees a target published by
        /// another thread.
        /// </summary>
        private volatile TraceListener targetListener;
        private readonly object syncRoot = new object();

        /// <summary>
        /// 新規にインスタンスを初期化します。
        /// </summary>
        public CascadingTraceListener()
            : this(null)
        {
        }

        /// <summary>
        /// 指定した名前をもつ新規にインスタンスを初期化します。
        /// </summary>
        /// <param name="name">トレースリスナの名前</param>
        public CascadingTraceListener(string name)
            : base(name)
        {
        }

        /// <summary>
        /// 指定した文字列を送り先のリスナに送ります。
        /// </summary>
        /// <param name="message">送りたい文字列</param>
        public override void Write(string message)
        {
            EnsureTargetListener().Write(message);
        }

        /// <summary>
        /// 指定した文字列を、別のリスナに行を変えて送ります。
        /// </summary>
        /// <param name="message">送りたい文字列</param>
        public override void WriteLine(string message)
        {
            EnsureTargetListener().WriteLine(message);
        }

        /// <inheritdoc/>
        [SecurityCritical]
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this object alive indefinitely when it is reached across
            // AppDomains.
            return null;
        }

        /// <inheritdoc/>
        protected override string[] GetSupportedAttributes()
        {
            // Returns a copy, so callers cannot alter the shared array.
            return (string[])SupportedAttributes.Clone();
        }

        private TraceListener EnsureTargetListener()
        {
            if (targetListener != null)
            {
                return targetListener;
            }

            lock (syncRoot)
            {
                // Checked again under the lock so that only one thread resolves the target. Once
                // set, it is never re-resolved, so later changes to the AppDomain data are not
                // seen.
                return targetListener = targetListener ?? GetTargetListener();
            }
        }

        private TraceListener GetTargetListener()
        {
            string appDomainDataName = Attributes[AppDomainDataNameAttributeName];
            if (!string.IsNullOrEmpty(appDomainDataName))
            {
                // A slot holding something other than a TraceListener falls through to the
                // fallback.
                TraceListener traceListener = AppDomain.CurrentDomain.GetData(appDomainDataName) as TraceListener;
                if (traceListener != null)
                {
                    return traceListener;
                }
            }

            string fallbackListenerName = Attributes[FallbackListenerNameAttributeName];
            // If there is no fallback name, or no listener comes back, writes are discarded.
            return (!string.IsNullOrEmpty(fallbackListenerName) ? DiagnosticsUtility.GetSharedListener(fallbackListenerName) : null)
                ?? new NullTraceListener(); 
        }

        /// <summary>
        ///何もできないトレースリスナを表します。
        /// </summary>
        private sealed class NullTraceListener : TraceListener
        {
            /// <inheritdoc/>
            public override void Write(string message)
            {
            }

            /// <inheritdoc/>
            public override void WriteLine(string message)
            {
            }
        }
    }
}
