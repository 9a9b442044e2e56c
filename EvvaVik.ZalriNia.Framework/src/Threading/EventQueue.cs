namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>
	/// A first-in first-out queue whose readers wait for an item. Disposing the queue wakes every
	/// waiting reader with <see cref="EventQueueResult.Disposed"/>.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public class EventQueue<T> : IDisposable
	{
		private readonly object syncRoot = new object();
		private readonly Queue<T> queue;
		private bool disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventQueue{T}"/> class.
		/// </summary>
		public EventQueue()
		{
			this.queue = new Queue<T>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventQueue{T}"/> class.
		/// </summary>
		/// <param name="capacity">
		/// The number of items the queue holds before it grows.
		/// </param>
		public EventQueue(int capacity)
		{
			this.queue = new Queue<T>(capacity);
		}

		/// <summary>
		/// Adds an item and wakes one waiting reader.
		/// </summary>
		/// <param name="item">
		/// The item.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The queue has been disposed.
		/// </exception>
		public void Add(T item)
		{
			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					throw new ObjectDisposedException(this.GetType().FullName);
				}

				this.queue.Enqueue(item);
				Monitor.Pulse(this.syncRoot);
			}
		}

		/// <summary>
		/// Takes the first item, waiting for one when the queue is empty.
		/// </summary>
		/// <param name="timeout">
		/// The time to wait; <see cref="Timeout.InfiniteTimeSpan"/> (-1 ms) waits without a limit.
		/// </param>
		/// <param name="item">
		/// The item taken, or the default value when none was taken.
		/// </param>
		/// <returns>
		/// <see cref="EventQueueResult.Success"/>, <see cref="EventQueueResult.Timeout"/>, or
		/// <see cref="EventQueueResult.Disposed"/> once the queue has been disposed.
		/// </returns>
		public EventQueueResult Get(TimeSpan timeout, out T item)
		{
			return this.Get((int)timeout.TotalMilliseconds, out item);
		}

		/// <summary>
		/// Takes the first item, waiting for one when the queue is empty.
		/// </summary>
		/// <param name="millisecondsTimeout">
		/// The number of milliseconds to wait; -1 waits without a limit and 0 does not wait.
		/// </param>
		/// <param name="item">
		/// The item taken, or the default value when none was taken.
		/// </param>
		/// <returns>
		/// <see cref="EventQueueResult.Success"/>, <see cref="EventQueueResult.Timeout"/>, or
		/// <see cref="EventQueueResult.Disposed"/> once the queue has been disposed.
		/// </returns>
		public EventQueueResult Get(int millisecondsTimeout, out T item)
		{
			if (millisecondsTimeout < -1)
			{
				throw new ArgumentOutOfRangeException("millisecondsTimeout", millisecondsTimeout, Properties.Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
			}

			var start = Environment.TickCount;
			lock (this.syncRoot)
			{
				while (true)
				{
					if (this.disposed)
					{
						item = default(T);
						return EventQueueResult.Disposed;
					}

					if (this.queue.Count > 0)
					{
						item = this.queue.Dequeue();
						return EventQueueResult.Success;
					}

					var wait = millisecondsTimeout;
					if (millisecondsTimeout != -1)
					{
						wait = millisecondsTimeout - unchecked(Environment.TickCount - start);
						if (wait <= 0)
						{
							item = default(T);
							return EventQueueResult.Timeout;
						}
					}

					Monitor.Wait(this.syncRoot, wait);
				}
			}
		}

		/// <summary>
		/// Disposes the queue: items still queued are dropped, waiting readers get
		/// <see cref="EventQueueResult.Disposed"/> and later calls to <see cref="Add"/> throw.
		/// </summary>
		public void Dispose()
		{
			lock (this.syncRoot)
			{
				this.disposed = true;
				this.queue.Clear();
				Monitor.PulseAll(this.syncRoot);
			}
		}
	}
}
