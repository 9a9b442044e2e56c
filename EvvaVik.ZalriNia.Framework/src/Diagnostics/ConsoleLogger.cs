/*
 * Writes trace events to standard output or standard error, chosen per severity, word-wrapped to
 * the console and coloured by level. The constructor fills three arrays, indexed by the numeric
 * TraceEventType value, with each level's stream target, colour and wrap indent. TraceEvent looks
 * up the writer, applies the level's resource format, wraps the text and echoes it to an attached
 * debugger. It then writes the text under a static lock while a disposable helper switches the
 * console colour and restores it afterwards.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.XPath;
using EvvaVik.ZalriNia.Framework.Text;
using Res = EvvaVik.ZalriNia.Framework.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
	[Serializable]
	public class ConsoleLogger : IndefiniteMarshalByRefObject, IConsole
	{
		/// <summary>
		/// Evaluated once, at type initialization, so whether messages are word-wrapped at all is
		/// fixed for the life of the type.
		/// </summary>
		static readonly bool HasConsoleBufferWidth = InitializeHasConsoleBufferWidth();
		static readonly object SyncRoot = new object();

		/// <summary>
		/// TraceEventType values are spaced as Error 2, Warning 4, Information 8 and Verbose 16, so
		/// sizing by Verbose + 1 gives 17 slots, of which the constructor fills only those four.
		/// </summary>
		private readonly ConsoleStreamTarget[] targets = new ConsoleStreamTarget[(int)TraceEventType.Verbose + 1];
		private readonly ConsoleColor?[] foregroundColors = new ConsoleColor?[(int)TraceEventType.Verbose + 1];
		private readonly int[] indents = new int[(int)TraceEventType.Verbose + 1];

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe.")]
		public ConsoleLogger(ConsoleStreamTarget target) : this(target, target, target, target)
		{
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OK, Safe.")]
		public ConsoleLogger(ConsoleStreamTarget verboseTarget, ConsoleStreamTarget informationTarget, ConsoleStreamTarget warningTarget, ConsoleStreamTarget errorTarget)
		{
			targets[(int)TraceEventType.Error] = errorTarget;
			targets[(int)TraceEventType.Warning] = warningTarget;
			targets[(int)TraceEventType.Information] = informationTarget;
			targets[(int)TraceEventType.Verbose] = verboseTarget;

			foregroundColors[(int)TraceEventType.Error] = ConsoleColor.Red;
			foregroundColors[(int)TraceEventType.Warning] = ConsoleColor.Yellow;
			// Null means no colour change: the helper returns no restorer and Information text
			// keeps the console's current colour.
			foregroundColors[(int)TraceEventType.Information] = null;
			foregroundColors[(int)TraceEventType.Verbose] = ConsoleColor.DarkGray;

			// Wrap indents come from localized resource strings parsed with the resource culture;
			// a resource that is not an integer makes construction throw FormatException.
			indents[(int)TraceEventType.Error] = int.Parse(Res.Log_ConsoleLogger_ErrorIndent, NumberStyles.Integer, Res.Culture);
			indents[(int)TraceEventType.Warning] = int.Parse(Res.Log_ConsoleLogger_WarningIndent, NumberStyles.Integer, Res.Culture);
			indents[(int)TraceEventType.Information] = int.Parse(Res.Log_ConsoleLogger_InformationIndent, NumberStyles.Integer, Res.Culture);
			indents[(int)TraceEventType.Verbose] = int.Parse(Res.Log_ConsoleLogger_VerboseIndent, NumberStyles.Integer, Res.Culture);
		}

		public bool ShouldTrace(TraceEventType type)
		{
			// True exactly when the level's target is Out or Error; any other target value
			// disables the level.
			return GetWriter(type) != null;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
		public void TraceEvent(TraceEventType type, int id, string message)
		{
			TextWriter writer = GetWriter(type);

			if (writer == null)
			{
				return;
			}

			string format;

			switch (type)
			{
				case TraceEventType.Error:
					format = Res.Log_ConsoleLogger_Error;
					break;
				case TraceEventType.Warning:
					format = Res.Log_ConsoleLogger_Warning;
					break;
				case TraceEventType.Information:
					format = Res.Log_ConsoleLogger_Information;
					break;
				case TraceEventType.Verbose:
					format = Res.Log_ConsoleLogger_Verbose;
					break;
				default:
					return;
			}

			// The message becomes argument {0} of the level's resource format, formatted with the
			// current culture.
			message = string.Format(CultureInfo.CurrentCulture, format, message);

			if (HasConsoleBufferWidth)
			{
				int width;

				try
				{
					// Read on every call so a resized console is respected; wrapping uses one
					// column less than the buffer, e.g. a 120-column buffer gives a width of 119,
					// and a failed read falls back to int.MaxValue.
					width = Console.BufferWidth - 1;
				}
				catch (Exception)
				{
					width = int.MaxValue;
				}

				message = TextUtility.ApplyFixedWidthWordWrap(message, width, indents[(int)type]);
			}

			if (Debugger.IsAttached)
			{
				// The message is also sent to an attached debugger's output with a trailing
				// newline, before the console write and outside the lock.
				Debugger.Log(0, "CONSOLE", message + "\n");
			}

			bool lockTaken = false;

			// Locking around setting the foreground color and writing.
			// Otherwise another thread could change the foreground color on the console in the meanwhile.

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				using (ForegroundColorChanger.ChangeForegroundColor(foregroundColors[(int)type]))
				{
					try
					{
						// Only IOException from the write is swallowed; other exceptions propagate
						// after the colour is restored and the lock is released.
						writer.WriteLine(message);
					}
					catch (IOException)
					{
						// Ignore all errors.
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(SyncRoot);
				}
			}
		}

		/// <summary>
		/// Detects wether Console.BufferWidth is supported or not
		/// </summary>
		/// <returns>True if it is supported, otherwise False</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
		private static bool InitializeHasConsoleBufferWidth()
		{
			try
			{
				// Reading BufferWidth throws when no console is attached or output is redirected,
				// which is what this probe detects; Mono returns 0 there instead.
				return Console.BufferWidth > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private TextWriter GetWriter(TraceEventType type)
		{
			switch (targets[(int)type])
			{
				case ConsoleStreamTarget.Out:
					return Console.Out;
				case ConsoleStreamTarget.Error:
					return Console.Error;
				default:
					return null;
			}
		}

		/// <summary>
		/// Holds the colour captured before a change and sets it back on Dispose; an instance is
		/// created only when the colour was actually switched, and using with the null return does
		/// nothing.
		/// </summary>
		private sealed class ForegroundColorChanger : IDisposable
		{
			private readonly ConsoleColor foregroundColor;

			private ForegroundColorChanger(ConsoleColor foregroundColor)
			{
				this.foregroundColor = foregroundColor;
			}

			#region Implementierung von IDisposable

			void IDisposable.Dispose()
			{
				// The field is a non-nullable ConsoleColor, so this binds to the private bool
				// overload and sets the original colour back, ignoring failure.
				ChangeForegroundColor(foregroundColor);
			}

			#endregion

			[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
			internal static IDisposable ChangeForegroundColor(ConsoleColor? foregroundColor)
			{
				if (foregroundColor == null)
				{
					return null;
				}

				ConsoleColor original;

				try
				{
					original = Console.ForegroundColor;
				}
				catch (Exception)
				{
					return null;
				}

				// When the console already shows the requested colour no restorer is returned, so
				// nothing is reset afterwards.
				if (original == foregroundColor)
				{
					return null;
				}

				if (!ChangeForegroundColor(foregroundColor.Value))
				{
					return null;
				}

				return new ForegroundColorChanger(original);
			}

			[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "OK, Ignore all errors.")]
			private static bool ChangeForegroundColor(ConsoleColor consoleColor)
			{
				try
				{
					Console.ForegroundColor = consoleColor;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}
}
