#region Using Directive

using System;
using System.Diagnostics;

#endregion

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// 表示跟踪日志。
    /// </summary>
    public class TraceLog : IndefiniteMarshalByRefObject
    {
        private readonly TraceSource traceSource;
        private readonly TraceListener[] listeners;
        /// <summary>
        /// Filters are asked with this one shared cache, so filters used through this class must
        /// not rely on per-event cache data.
        /// </summary>
        private static readonly TraceEventCache NullCache = new TraceEventCache();

        /// <summary>
        /// 初始化 <see cref="TraceLog"/> 类的新实例。
        /// </summary>
        /// <param name="traceSource">一个 <see cref="TraceSource"/> 对象。</param>
        /// <exception cref="ArgumentNullException"><paramref name="traceSource"/> 为 <c>null</c>。</exception>
        public TraceLog(TraceSource traceSource)
        {
            if (traceSource == null)
                throw new ArgumentNullException("traceSource");

            this.traceSource = traceSource;
            // The listeners are snapshotted here; later changes to traceSource.Listeners do not
            // affect the indexes used by ShouldTrace.
            this.listeners = new TraceListener[traceSource.Listeners.Count];
            traceSource.Listeners.CopyTo(this.listeners, 0);
        }

        /// <summary>
        /// 初始化 <see cref="TraceLog"/> 类的新实例。
        /// </summary>
        /// <param name="traceSource">一个 <see cref="TraceSource"/> 对象。</param>
        /// <param name="traceLog">一个 <see cref="TraceLog"/> 对象，其跟踪器将附加到新实例中。</param>
        /// <exception cref="ArgumentNullException"><paramref name="traceSource"/> 或 <paramref name="traceLog"/> 为 <c>null</c>。</exception>
        internal TraceLog(TraceSource traceSource, TraceLog traceLog)
            : this(traceSource)
        {
            if (traceLog == null)
                throw new ArgumentNullException("traceLog");

            // The snapshot of this instance was taken by the chained constructor before the clear
            // below, so it still holds the original listeners.
            TraceListener[] listeners = traceLog.GetListeners();
            {
                // The source's own listeners are replaced by wrappers around the other log's
                // listeners, each filtered by that log's filter at the same index.
                traceSource.Listeners.Clear();
                for (int i = 0; i < listeners.Length; i++)
                {
                    TraceListener listener = listeners[i];
                    traceSource.Listeners.Add(new WrappedTraceListener(listener)
                    {
                        Filter = new WrappedTraceFilter(traceLog, i)
                    });
                }
            }
        }

        /// <summary>
        /// 测试 <see cref="TraceLog"/> 类的实例是否应该处理指定的事件。
        /// </summary>
        /// <param name="eventType">跟踪事件的类型。</param>
        /// <returns>如果实例应该处理指定的事件，则为 <c>true</c>；否则为 <c>false</c>。</returns>
        public bool ShouldTrace(TraceEventType eventType)
        {
            return this.traceSource.Switch.ShouldTrace(eventType);
        }

        /// <summary>
        /// 使用字符串写入跟踪事件类型、识别号和消息。
        /// </summary>
        /// <param name="eventType">跟踪事件的类型。</param>
        /// <param name="id">跟踪事件标识符。</param>
        /// <param name="message">要写入的跟踪消息。</param>
        public void TraceEvent(TraceEventType eventType, int id, string message)
        {
            this.traceSource.TraceEvent(eventType, id, message);
        }

        /// <summary>
        /// 获取侦听器集。
        /// </summary>
        /// <returns>带索引的监听器集合。</returns>
        public TraceListener[] GetListeners()
        {
            return this.listeners;
        }

        /// <summary>
        /// 获取指定的侦听器是否应该处理指定的事件。
        /// </summary>
        /// <param name="listenerIndex">侦听器的索引。</param>
        /// <param name="source">引发跟踪事件的source。</param>
        /// <param name="eventType">跟踪事件的类型。</param>
        /// <param name="id">跟踪事件标识符。</param>
        /// <returns>如果侦听器应处理指定的事件，则为 <c>true</c>；否则为 <c>false</c>。</returns>
        public bool ShouldTrace(int listenerIndex, string source, TraceEventType eventType, int id)
        {
            // An index past the snapshot means the listener is unknown, and the event is dropped;
            // negative indexes are not checked.
            if (listenerIndex >= this.listeners.Length)
                return false;

            TraceFilter filter = this.listeners[listenerIndex].Filter;
            if (filter == null)
                return true;

            // Only the source, the type and the id reach the filter; message, arguments and data
            // are passed as empty or null.
            return filter.ShouldTrace(NullCache, source, eventType, id, string.Empty, null, null, null);
        }
    }
}
