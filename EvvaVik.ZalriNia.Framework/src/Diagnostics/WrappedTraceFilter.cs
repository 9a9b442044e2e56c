/*
 * Filter placed on each wrapped listener. It defers to the TraceLog that holds the original
 * listener at the same index, so that listener's own filter keeps deciding.
 */
#region Using Directive

using System.Diagnostics;

#endregion

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    internal class WrappedTraceFilter : TraceFilter
    {
        private readonly TraceLog traceLog;
        private readonly int listenerIndex;

        internal WrappedTraceFilter(TraceLog traceLog, int listenerIndex)
        {
            this.traceLog = traceLog;
            this.listenerIndex = listenerIndex;
        }

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            // Only the source, event type and id reach the original filter.
            return this.traceLog.ShouldTrace(this.listenerIndex, source, eventType, id);
        }
    }
}
