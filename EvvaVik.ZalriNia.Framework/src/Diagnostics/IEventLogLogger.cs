/*
 * An ILogger variant that additionally exposes a System.Diagnostics EventLog.
 */
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public interface IEventLogLogger : ILogger {
		EventLog EventLog {
			get;
		}
	}
}
