/*
 * Four levels, each with an Enabled check and message, message-with-exception and
 * format-with-arguments overloads. Information, Warning and Error add LoggingTargets forms, which
 * Debug lacks. LoggingTargets is a flags enum, so Trace | Console gives 5 and All is 7, every
 * target.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	public interface ILogger {
		bool DebugEnabled();

		bool InformationEnabled();
		/// <summary>
		/// Target-specific check taking the same flags as the targeted write overloads.
		/// </summary>
		bool InformationEnabled(LoggingTargets targets);

		bool WarningEnabled();
		bool WarningEnabled(LoggingTargets targets);

		bool ErrorEnabled();
		bool ErrorEnabled(LoggingTargets targets);

		void Debug(int id, string message);
		void Debug(int id, string message, Exception exception);
		/// <summary>
		/// Debug(1, "x") binds to the two-argument overload, since C# prefers a normal form over a
		/// params expansion; Debug(1, "x", ex) with an Exception picks the exception overload.
		/// </summary>
		void Debug(int id, string format, params object[] args);

		void Information(int id, string message);
		void Information(int id, string message, Exception exception);
		void Information(int id, string format, params object[] args);
		/// <summary>
		/// A literal 0 first argument, as in Information(0, 5, "m"), binds here with
		/// LoggingTargets.None, because constant 0 converts implicitly to any enum.
		/// </summary>
		void Information(LoggingTargets targets, int id, string message);
		void Information(LoggingTargets targets, int id, string message, Exception exception);
		void Information(LoggingTargets targets, int id, string format, params object[] args);

		void Warning(int id, string message);
		void Warning(int id, string message, Exception exception);
		void Warning(int id, string format, params object[] args);
		void Warning(LoggingTargets targets, int id, string message);
		void Warning(LoggingTargets targets, int id, string message, Exception exception);
		void Warning(LoggingTargets targets, int id, string format, params object[] args);

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK, Same as System.")]
		void Error(int id, string message);

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK, Same as System.")]
		void Error(int id, string message, Exception exception);

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK, Same as System.")]
		void Error(int id, string format, params object[] args);

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK, Same as System.")]
		void Error(LoggingTargets targets, int id, string message);

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK, Same as System.")]
		void Error(LoggingTargets targets, int id, string message, Exception exception);

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK, Same as System.")]
		void Error(LoggingTargets targets, int id, string format, params object[] args);
	}
}
