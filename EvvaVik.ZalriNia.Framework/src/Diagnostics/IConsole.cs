/*
 * Mirrors TraceSource's TraceEvent(TraceEventType, int, string), with a ShouldTrace pre-check.
 */
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public interface IConsole {
		bool ShouldTrace(TraceEventType type);
		void TraceEvent(TraceEventType type, int id, string message);
	}
}
