/*
 * An ILogger variant that additionally exposes a TraceLog instance.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public interface ITraceLogLogger : ILogger {
		TraceLog TraceLog {
			get;
		}
	}
}
