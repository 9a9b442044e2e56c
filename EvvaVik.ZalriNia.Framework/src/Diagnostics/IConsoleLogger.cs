/*
 * An ILogger variant that additionally exposes an IConsole instance.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public interface IConsoleLogger : ILogger {
		IConsole Console {
			get;
		}
	}
}
