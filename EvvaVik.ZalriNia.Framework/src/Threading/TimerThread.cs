namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;

	using EvvaVik.ZalriNia.Framework.Properties;

	/// <summary>
	/// Runs registered timer callbacks on one thread of its own. The thread starts with the first
	/// registration and ends after it has had nothing to do for the idle timeout; a later
	/// registration starts a new one.
	/// </summary>
	[DebuggerDisplay(@"\{Name = {name}\}")]
	public sealed class TimerThread : IDisposable
	{
		private readonly object syncRoot = new object();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string name;
		private readonly bool isBackground;
		private readonly int idleTimeout;
		private readonly LinkedList<Item> items = new LinkedList<Item>();
		private Thread thread;
		private bool disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimerThread"/> class.
		/// </summary>
		/// <param name="name">
		/// The name of the thread.
		/// </param>
		/// <param name="isBackground">
		/// Whether the thread is a background thread.
		/// </param>
		/// <param name="idleTimeout">
		/// The number of milliseconds the thread waits for a registration before it ends; a
		/// negative value keeps it until the timer is disposed.
		/// </param>
		public TimerThread(string name, bool isBackground, int idleTimeout)
		{
			this.name = name;
			this.isBackground = isBackground;
			this.idleTimeout = idleTimeout;
		}

		/// <summary>
		/// Occurs when a callback throws; the timer thread goes on with the next item.
		/// </summary>
		public event TimerErrorEventHandler Error;

		/// <summary>
		/// Registers a callback to run once after the given time.
		/// </summary>
		/// <param name="callback">
		/// The method to run.
		/// </param>
		/// <param name="millisecondsDuration">
		/// The number of milliseconds before the callback runs.
		/// </param>
		/// <returns>
		/// The timer item, which can reset or cancel the timer.
		/// </returns>
		public TimerItem Register(TimerCallback callback, int millisecondsDuration)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			if (millisecondsDuration < 0)
			{
				throw new ArgumentOutOfRangeException("millisecondsDuration", millisecondsDuration, Resources.ArgumentOutOfRange_NeedNonNegNum);
			}

			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					throw new ObjectDisposedException(this.GetType().FullName);
				}

				var item = new Item(this, callback, millisecondsDuration);
				item.Node = this.items.AddLast(item);
				if (this.thread == null)
				{
					this.thread = new Thread(this.Run) { Name = this.name, IsBackground = this.isBackground };
					this.thread.Start();
				}

				Monitor.Pulse(this.syncRoot);
				return item;
			}
		}

		/// <summary>
		/// Cancels every waiting item and lets the thread end; a callback already running
		/// finishes first.
		/// </summary>
		public void Dispose()
		{
			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					return;
				}

				this.disposed = true;
				foreach (var item in this.items)
				{
					item.State = TimerItemState.Canceled;
				}

				this.items.Clear();
				Monitor.PulseAll(this.syncRoot);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reported through the Error event.")]
		private void Run()
		{
			while (true)
			{
				var item = this.WaitNextItem();
				if (item == null)
				{
					return;
				}

				try
				{
					item.Callback(item, item.Context);
				}
				catch (Exception ex)
				{
					var error = this.Error;
					if (error != null)
					{
						error(this, new TimerErrorEventArgs(item, ex));
					}
				}
			}
		}

		/// <summary>
		/// Waits for the first item that is due and marks it fired; null when the thread is to end.
		/// </summary>
		private Item WaitNextItem()
		{
			lock (this.syncRoot)
			{
				while (!this.disposed)
				{
					if (this.items.Count == 0)
					{
						if (this.idleTimeout < 0)
						{
							Monitor.Wait(this.syncRoot);
							continue;
						}

						if (Monitor.Wait(this.syncRoot, this.idleTimeout) || this.items.Count > 0)
						{
							continue;
						}

						break;
					}

					// Ticks are compared as differences, so the wrap of Environment.TickCount does
					// not matter.
					var now = Environment.TickCount;
					Item next = null;
					var wait = 0;
					foreach (var item in this.items)
					{
						var remaining = unchecked(item.DueTick - now);
						if (next == null || remaining < wait)
						{
							next = item;
							wait = remaining;
						}
					}

					if (wait <= 0)
					{
						this.items.Remove(next.Node);
						next.State = TimerItemState.Fired;
						return next;
					}

					Monitor.Wait(this.syncRoot, wait);
				}

				this.thread = null;
				return null;
			}
		}

		/// <summary>
		/// The timer item handed out by <see cref="Register"/>.
		/// </summary>
		[DebuggerDisplay(@"\{State = {State}\}")]
		private sealed class Item : TimerItem
		{
			private readonly TimerThread owner;
			private readonly TimerCallback callback;

			internal Item(TimerThread owner, TimerCallback callback, int durationMilliseconds)
				: base(durationMilliseconds)
			{
				this.owner = owner;
				this.callback = callback;
				this.DueTick = unchecked(Environment.TickCount + durationMilliseconds);
			}

			public override TimerItemState TimerItemState
			{
				get
				{
					lock (this.owner.syncRoot)
					{
						return this.State;
					}
				}
			}

			/// <summary>
			/// Always null: <see cref="TimerThread.Register"/> takes no context.
			/// </summary>
			public override object Context
			{
				get
				{
					return null;
				}
			}

			internal TimerCallback Callback
			{
				get
				{
					return this.callback;
				}
			}

			internal TimerItemState State { get; set; }

			internal int DueTick { get; private set; }

			internal LinkedListNode<Item> Node { get; set; }

			/// <summary>
			/// Starts the full duration again from now.
			/// </summary>
			public override bool Reset()
			{
				lock (this.owner.syncRoot)
				{
					if (this.State != TimerItemState.Ready)
					{
						return false;
					}

					this.DueTick = unchecked(Environment.TickCount + this.Duration);
					Monitor.Pulse(this.owner.syncRoot);
					return true;
				}
			}

			public override bool Cancel()
			{
				lock (this.owner.syncRoot)
				{
					if (this.State != TimerItemState.Ready)
					{
						return false;
					}

					this.State = TimerItemState.Canceled;
					this.owner.items.Remove(this.Node);
					return true;
				}
			}
		}
	}
}
