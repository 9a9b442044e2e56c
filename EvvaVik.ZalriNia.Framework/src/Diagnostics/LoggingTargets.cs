using System;

namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	/// <summary>
	/// Bit flags; LogSystem is Trace plus EventLog (1 + 2 = 3), and All is all three (1 + 2 + 4 =
	/// 7).
	/// </summary>
	[Flags]
	public enum LoggingTargets {
		None = 0,
		Trace = 1,
		EventLog = 2,
		Console = 4,
		LogSystem = 3,
		All = 7,

		// Other names used by callers in other parts: file and text logs are the trace
		// listeners, the system logs are trace and event log.
		File = Trace,
		Textual = Trace,
		Web = Trace,
		System = LogSystem,
		Default = All,
		Framework = All
	}
}
