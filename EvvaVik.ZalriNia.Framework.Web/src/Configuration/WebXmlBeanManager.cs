/*
 * Caches one T element per file path on top of ObjectCacheManager and keeps each entry tied to its
 * file through IOManager.FileStateMonitor. Create registers every newly built path with the
 * monitor. When the monitor reports a state other than Unknown, Exist or Changed,
 * FileStateChangeHandler replaces the entry under the writer lock: it disposes the old element and
 * builds a new one without registering again. Dispose clears the cache, unregisters every path and
 * disposes the elements. Failures in registering, unregistering or disposing are logged as
 * warnings 5121–5123 when a logger exists and are otherwise swallowed; ThreadAbortException is
 * always rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Configuration {
    /// <summary>
    /// 表示支持基于文件监控缓存的 Web 应用程序 XML bean 元素对象管理器。
    /// </summary>
    /// <typeparam name="T">bean 元素对象的类型。</typeparam>
    public class WebXmlBeanManager<T> : ObjectCacheManager<string,T>, IDisposable where T : IXmlBeanConfigurationElement {
        /// <summary>
        /// Null when the single-argument constructor is used; failures are then swallowed without
        /// any log.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Set before any cleanup, so a second Dispose call returns at once.
        /// </summary>
        private bool alreadyDisposed;

        /// <summary>
        /// 初始化 <see cref="WebXmlBeanManager{T}"/> 类的新实例。
        /// </summary>
        /// <param name="objectCreateHandler">用于创建和返回缓存对象的对象创建方法。</param>
        public WebXmlBeanManager(Resolver<string, T> objectCreateHandler) : base(objectCreateHandler) { }

        /// <summary>
        /// 初始化 <see cref="WebXmlBeanManager{T}"/> 类的新实例。
        /// </summary>
        /// <param name="name">用于区分不同 <see cref="WebXmlBeanManager{T}"/> 实例的名称。</param>
        /// <param name="objectCreateHandler">用于创建和返回缓存对象的对象创建方法。</param>
        /// <param name="logger">用于写入日志消息的日志记录器。</param>
        public WebXmlBeanManager(string name, Resolver<string, T> objectCreateHandler, ILogger logger) : base(name, objectCreateHandler) {
            this.logger = logger;
        }

        /// <summary>
        /// 初始化 <see cref="WebXmlBeanManager{T}"/> 类的新实例。
        /// </summary>
        /// <param name="name">用于区分不同 <see cref="WebXmlBeanManager{T}"/> 实例的名称。</param>
        /// <param name="objectCreateHandler">用于创建和返回缓存对象的对象创建方法。</param>
        /// <param name="readLockTimeout">以毫秒为单位的读取锁定的超时值。</param>
        /// <param name="writeLockTimeout">以毫秒为单位的写入锁定的超时值。</param>
        /// <param name="logger">用于写入日志消息的日志记录器。</param>
        public WebXmlBeanManager(string name, Resolver<string, T> objectCreateHandler, int readLockTimeout, int writeLockTimeout, ILogger logger) : base(name, objectCreateHandler, readLockTimeout, writeLockTimeout) {
            this.logger = logger;
        }

        #region IDisposable

        /// <summary>
        /// 释放由当前实例使用的所有资源。
        /// </summary>
        /// <remarks>
        /// 此方法调用 <see cref="Dispose(bool)"/>，并传递为 <c>true</c>。
        /// </remarks>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// 释放由当前实例占用的非托管资源，还可以释放托管资源。
        /// </summary>
        /// <param name="disposing">若为 <c>true</c>，则同时释放托管资源和非托管资源；若为 <c>false</c>，则仅释放非托管资源。</param>
        protected virtual void Dispose(bool disposing) {
            // Only managed cleanup exists, so a call with disposing false does nothing.
            if (!disposing || alreadyDisposed) {
                return;
            }
            alreadyDisposed = true;

            IDictionary<string, T> backup;
            using (SyncRoot.AcquireWriterLock()) {
                // A snapshot is taken first so the loop can still visit every entry after
                // Cache.Clear empties the live dictionary.
                backup = new Dictionary<string, T>(Cache);

                Cache.Clear();
                foreach (KeyValuePair<string, T> pair in backup) {
                    try {
                        // Unregisters the same handler delegate that Create registered. If this
                        // fails, the failure is logged and the element is still disposed below.
                        IOManager.FileStateMonitor.Unregister(pair.Key, FileStateChangeHandler);
                    }
                    catch (ThreadAbortException) {
                        // Rethrown explicitly so the general catch below does not log and swallow
                        // thread aborts.
                        throw;
                    }
                    catch (Exception ex) {
                        if (logger != null) logger.Warning(LoggingTargets.Textual, 5122,
                            Utility.Format(Resources.Log_Web_WebXmlBeanManager_CatchIOExceptionAtMonitorUnregister, pair.Key), ex);
                    }
                    DisposeElement(pair.Key, pair.Value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Every element the base cache builds through this override is registered for file
        /// monitoring.
        /// </summary>
        protected override T Create(string path) {
            return Create(path, true);
        }

        /// <summary>
        /// Called with false from the change handler, because the path is already registered and
        /// registering it again is not needed.
        /// </summary>
        private T Create(string path, bool registerToFileStateMonitor) {
            T element = base.Create(path);
            if (registerToFileStateMonitor) {
                try {
                    IOManager.FileStateMonitor.Register(path, FileStateChangeHandler);
                }
                catch (ThreadAbortException) {
                    throw;
                }
                catch (Exception ex) {
                    if (logger != null) logger.Warning(LoggingTargets.Textual, 5121,
                        Utility.Format(Resources.Log_Web_WebXmlBeanManager_CatchIOExceptionAtMonitorRegister, path), ex);
                }
            }
            return element;
        }

        private void DisposeElement(string path, T element) {
            IDisposable disposable = element as IDisposable;
            if (disposable == null) {
                return;
            }

            try {
                disposable.Dispose();
            }
            catch (ThreadAbortException) {
                throw;
            }
            catch (Exception ex) {
                if (logger != null) logger.Warning(LoggingTargets.Textual, 5123,
                    Utility.Format(Resources.Log_Web_WebXmlBeanManager_CatchExceptionAtDocumentDispose, path), ex);
            }
        }

        /// <summary>
        /// States Unknown, Exist and Changed are ignored. Any other state reloads the entry, even
        /// for a path that was not cached.
        /// </summary>
        private void FileStateChangeHandler(string path, MonitoredFileState state) {
            if (state == MonitoredFileState.Unknown || state == MonitoredFileState.Exist || state == MonitoredFileState.Changed) {
                return;
            }

            using (SyncRoot.AcquireWriterLock()) {
                T element;
                if (Cache.TryGetValue(path, out element)) {
                    Cache.Remove(path);
                    DisposeElement(path, element);
                }
                // The replacement is built while the writer lock is held, so readers never see the
                // path missing from the cache.
                Cache.Add(path, Create(path, false));
            }
        }
    }


}
