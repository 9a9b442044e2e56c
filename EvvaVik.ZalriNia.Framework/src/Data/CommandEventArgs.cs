/*
 * Event data carrying a source name and a sequence number; constructors that take no number draw
 * one from a counter shared across the whole process.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.Data
{
	#region CommandEventArgs

	public class CommandEventArgs : EventArgs
	{
		#region Fields

		/// <summary>
		/// Raised with Interlocked.Increment so concurrent constructions get distinct numbers;
		/// after int.MaxValue it wraps to int.MinValue.
		/// </summary>
		static int globalCounter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly string sourceName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		readonly int counter;

		#endregion

		#region Constructor

		public CommandEventArgs()
			:
				this(string.Empty)
		{
		}

		public CommandEventArgs(string sourceName)
			:
				this(sourceName, Interlocked.Increment(ref globalCounter))
		{
		}

		public CommandEventArgs(string sourceName, int counter)
		{
			// Null is rejected, but an empty name is allowed.
			if (sourceName == null)
				throw new ArgumentNullException("sourceName");

			this.sourceName = sourceName;
			this.counter = counter;
		}

		#endregion

		#region Properties

		public virtual string SourceName
		{
			get { return sourceName; }
		}

		public virtual int Counter
		{
			get { return counter; }
		}

		#endregion
	}

	#endregion
}
