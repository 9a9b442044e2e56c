/*
 * An ILogger variant that additionally exposes a System.Diagnostics TraceSource.
 */
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public interface ITraceSourceLogger : ILogger {
		TraceSource TraceSource {
			get;
		}
	}
}
