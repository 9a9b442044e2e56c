/*
 * Wraps another ILogger and forwards every Debug, Information, Warning and Error call to it,
 * optionally narrowed to a set of LoggingTargets. Each public method first calls the matching
 * virtual Enabled check, which is false whenever the wrapped logger is null. Only when that check
 * passes does it call a protected virtual Print method, which passes the unchanged arguments to
 * the wrapped logger. A subclass can change filtering by overriding the Enabled checks and change
 * output by overriding the Print methods, while the public overloads keep the check-then-print
 * order.
 */
using System;
using Diagnostics = System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
	public class CascadingLogger : ILogger
	{
		/// <summary>
		/// The inner logger every call forwards to; null is allowed and turns the wrapper into a
		/// logger that reports every level as disabled and drops every message.
		/// </summary>
		private readonly ILogger logger;

		public CascadingLogger(ILogger logger)
		{
			this.logger = logger;
		}

		public virtual bool DebugEnabled()
		{
			// Short-circuit evaluation keeps the inner logger from being touched when it is null,
			// so a null inner logger yields false here and in every other Enabled check instead of
			// throwing.
			return (logger != null && logger.DebugEnabled());
		}

		public virtual bool InformationEnabled()
		{
			return (logger != null && logger.InformationEnabled());
		}

		/// <summary>
		/// The targets overloads defer entirely to the inner logger's targets-aware check; this
		/// class keeps no target state of its own, so what a given LoggingTargets value enables is
		/// decided by the inner logger.
		/// </summary>
		public virtual bool InformationEnabled(LoggingTargets targets)
		{
			return (logger != null && logger.InformationEnabled(targets));
		}

		public virtual bool WarningEnabled()
		{
			return (logger != null && logger.WarningEnabled());
		}

		public virtual bool WarningEnabled(LoggingTargets targets)
		{
			return (logger != null && logger.WarningEnabled(targets));
		}

		public virtual bool ErrorEnabled()
		{
			return (logger != null && logger.ErrorEnabled());
		}

		public virtual bool ErrorEnabled(LoggingTargets targets)
		{
			return (logger != null && logger.ErrorEnabled(targets));
		}

		public virtual void Debug(int id, string message)
		{
			// Returning before PrintDebug is what protects the Print methods, which dereference
			// the inner logger without a null check; the same guard precedes every Print call in
			// the public overloads below.
			if (!DebugEnabled())
			{
				return;
			}

			PrintDebug(id, message);
		}

		/// <summary>
		/// Under C# overload resolution a call such as Debug(1, "failed", ex) binds here in normal
		/// form rather than to the params overload, so the exception is passed on as an exception
		/// and not as a format argument.
		/// </summary>
		public virtual void Debug(int id, string message, System.Exception exception)
		{
			if (!DebugEnabled())
			{
				return;
			}

			PrintDebug(id, message, exception);
		}

		/// <summary>
		/// No formatting happens here: the format string and its arguments reach the inner logger
		/// unchanged, and are not passed on at all when the level is disabled.
		/// </summary>
		public virtual void Debug(int id, string format, params object[] args)
		{
			if (!DebugEnabled())
			{
				return;
			}

			PrintDebug(id, format, args);
		}

		public virtual void Information(int id, string message)
		{
			if (!InformationEnabled())
			{
				return;
			}

			PrintInformation(id, message);
		}

		public virtual void Information(int id, string message, System.Exception exception)
		{
			if (!InformationEnabled())
			{
				return;
			}

			PrintInformation(id, message, exception);
		}

		public virtual void Information(int id, string format, params object[] args)
		{
			if (!InformationEnabled())
			{
				return;
			}

			PrintInformation(id, format, args);
		}

		/// <summary>
		/// Gated by InformationEnabled(targets) rather than InformationEnabled(), so which check
		/// applies depends only on whether the caller supplied targets.
		/// </summary>
		public virtual void Information(LoggingTargets targets, int id, string message)
		{
			if (!InformationEnabled(targets))
			{
				return;
			}

			PrintInformation(targets, id, message);
		}

		public virtual void Information(LoggingTargets targets, int id, string message, System.Exception exception)
		{
			if (!InformationEnabled(targets))
			{
				return;
			}

			PrintInformation(targets, id, message, exception);
		}

		public virtual void Information(LoggingTargets targets, int id, string format, params object[] args)
		{
			if (!InformationEnabled(targets))
			{
				return;
			}

			PrintInformation(targets, id, format, args);
		}

		public virtual void Warning(int id, string message)
		{
			if (!WarningEnabled())
			{
				return;
			}

			PrintWarning(id, message);
		}

		public virtual void Warning(int id, string message, System.Exception exception)
		{
			if (!WarningEnabled())
			{
				return;
			}

			PrintWarning(id, message, exception);
		}

		public virtual void Warning(int id, string format, params object[] args)
		{
			if (!WarningEnabled())
			{
				return;
			}

			PrintWarning(id, format, args);
		}

		public virtual void Warning(LoggingTargets targets, int id, string message)
		{
			if (!WarningEnabled(targets))
			{
				return;
			}

			PrintWarning(targets, id, message);
		}

		public virtual void Warning(LoggingTargets targets, int id, string message, System.Exception exception)
		{
			if (!WarningEnabled(targets))
			{
				return;
			}

			PrintWarning(targets, id, message, exception);
		}

		public virtual void Warning(LoggingTargets targets, int id, string format, params object[] args)
		{
			if (!WarningEnabled(targets))
			{
				return;
			}

			PrintWarning(targets, id, format, args);
		}

		public virtual void Error(int id, string message)
		{
			if (!ErrorEnabled())
			{
				return;
			}

			PrintError(id, message);
		}

		public virtual void Error(int id, string message, System.Exception exception)
		{
			if (!ErrorEnabled())
			{
				return;
			}

			PrintError(id, message, exception);
		}

		public virtual void Error(int id, string format, params object[] args)
		{
			if (!ErrorEnabled())
			{
				return;
			}

			PrintError(id, format, args);
		}

		public virtual void Error(LoggingTargets targets, int id, string message)
		{
			if (!ErrorEnabled(targets))
			{
				return;
			}

			PrintError(targets, id, message);
		}

		public virtual void Error(LoggingTargets targets, int id, string message, System.Exception exception)
		{
			if (!ErrorEnabled(targets))
			{
				return;
			}

			PrintError(targets, id, message, exception);
		}

		public virtual void Error(LoggingTargets targets, int id, string format, params object[] args)
		{
			if (!ErrorEnabled(targets))
			{
				return;
			}

			PrintError(targets, id, format, args);
		}

		/// <summary>
		/// The Print methods run only after the public method's Enabled check passed, so they
		/// assume a non-null inner logger; an override of an Enabled method that returns true while
		/// the inner logger is null would make these forwarding bodies throw
		/// NullReferenceException.
		/// </summary>
		protected virtual void PrintDebug(int id, string message)
		{
			logger.Debug(id, message);
		}

		protected virtual void PrintDebug(int id, string message, System.Exception exception)
		{
			logger.Debug(id, message, exception);
		}

		protected virtual void PrintDebug(int id, string format, params object[] args)
		{
			logger.Debug(id, format, args);
		}

		protected virtual void PrintInformation(int id, string message)
		{
			logger.Information(id, message);
		}

		protected virtual void PrintInformation(int id, string message, System.Exception exception)
		{
			logger.Information(id, message, exception);
		}

		protected virtual void PrintInformation(int id, string format, params object[] args)
		{
			logger.Information(id, format, args);
		}

		protected virtual void PrintInformation(LoggingTargets targets, int id, string message)
		{
			logger.Information(targets, id, message);
		}

		protected virtual void PrintInformation(LoggingTargets targets, int id, string message, System.Exception exception)
		{
			logger.Information(targets, id, message, exception);
		}

		protected virtual void PrintInformation(LoggingTargets targets, int id, string format, params object[] args)
		{
			logger.Information(targets, id, format, args);
		}

		protected virtual void PrintWarning(int id, string message)
		{
			logger.Warning(id, message);
		}

		protected virtual void PrintWarning(int id, string message, System.Exception exception)
		{
			logger.Warning(id, message, exception);
		}

		protected virtual void PrintWarning(int id, string format, params object[] args)
		{
			logger.Warning(id, format, args);
		}

		protected virtual void PrintWarning(LoggingTargets targets, int id, string message)
		{
			logger.Warning(targets, id, message);
		}

		protected virtual void PrintWarning(LoggingTargets targets, int id, string message, System.Exception exception)
		{
			logger.Warning(targets, id, message, exception);
		}

		protected virtual void PrintWarning(LoggingTargets targets, int id, string format, params object[] args)
		{
			logger.Warning(targets, id, format, args);
		}

		protected virtual void PrintError(int id, string message)
		{
			logger.Error(id, message);
		}

		protected virtual void PrintError(int id, string message, System.Exception exception)
		{
			logger.Error(id, message, exception);
		}

		protected virtual void PrintError(int id, string format, params object[] args)
		{
			logger.Error(id, format, args);
		}

		protected virtual void PrintError(LoggingTargets targets, int id, string message)
		{
			logger.Error(targets, id, message);
		}

		protected virtual void PrintError(LoggingTargets targets, int id, string message, System.Exception exception)
		{
			logger.Error(targets, id, message, exception);
		}

		protected virtual void PrintError(LoggingTargets targets, int id, string format, params object[] args)
		{
			logger.Error(targets, id, format, args);
		}
	}
}
