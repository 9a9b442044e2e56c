namespace EvvaVik.ZalriNia.Framework.Threading
{
	using EvvaVik.ZalriNia.Framework.Properties;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using System.Threading;

	/// <summary>
	/// An implementation of <see cref="IThreadPool"/>.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Disposado em lugar único.")]
	[DebuggerDisplay(@"\{Name = {name}\}")]
	public sealed class WorkerThreadPool : IThreadPool, IDisposable
	{
		#region Fields

		private readonly object syncRoot = new object();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string name;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int minSpareThreads;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int maxSpareThreads;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int maxThreads;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int idleTimeout;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int spareAdjustInterval;
		private readonly TimerThread timerThread;
		private readonly TimerCallback adjustSpare;
		private readonly LinkedList<UserWorkItem> itemQueue = new LinkedList<UserWorkItem>();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int threadCount;
		private LinkedList<Worker> idleWorkerList = new LinkedList<Worker>();
		private TimerItem adjustTimerItem;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkerThreadPool"/> class.
		/// </summary>
		/// <param name="name">
		/// The name.
		/// </param>
		/// <param name="startThreads">
		/// The number of worker threads to start with.
		/// </param>
		/// <param name="minSpareThreads">
		/// The minimum number of idle threads to maintain.
		/// </param>
		/// <param name="maxSpareThreads">
		/// The maximum number of idle threads to maintain.
		/// </param>
		/// <param name="maxThreads">
		/// The maximum number of threads to use.
		/// </param>
		/// <param name="idleTimeout">
		/// The number of milliseconds to wait before a thread is terminated. Use <c>-1</c> for an
		/// indefinite timeout.
		/// </param>
		/// <param name="spareAdjustInterval">
		/// The number of milliseconds between idle thread checks. Use <c>-1</c> for an indefinite
		/// timeout.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The <c>name</c> is a <c>null</c> reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// The <c>name</c> is zero length; or
		/// <para>
		/// Invalid spare idle threads.</para>
		/// <para>
		/// -or- </para>
		/// <para>
		/// Invalid min spare idle threads.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The <c>minSpareThreads</c> is out of range; or
		/// <para>
		/// The <c>maxSpareThreads</c> is out of range; or</para>
		/// <para>
		/// The <c>maxThreads</c> is out of range; or</para>
		/// <para>
		/// The <c>idleTimeout</c> is out of range; or</para>
		/// <para>
		/// The <c>spareAdjustInterval</c> is out of range.</para>
		/// </exception>
		public WorkerThreadPool(
			string name,
			int startThreads,
			int minSpareThreads,
			int maxSpareThreads,
			int maxThreads,
			int idleTimeout,
			int spareAdjustInterval)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			if (minSpareThreads < 0)
			{
				throw new ArgumentOutOfRangeException("minSpareThreads", minSpareThreads, Resources.ArgumentOutOfRange_NeedNonNegNum);
			}

			if (maxSpareThreads < 0)
			{
				throw new ArgumentOutOfRangeException("maxSpareThreads", maxSpareThreads, Resources.ArgumentOutOfRange_NeedNonNegNum);
			}

			if (minSpareThreads > maxSpareThreads)
			{
				throw new ArgumentException(Resources.Argument_WorkerThreadPool_InvalidSpareThreads);
			}

			if (maxThreads < 0)
			{
				throw new ArgumentOutOfRangeException("maxThreads", maxThreads, Resources.ArgumentOutOfRange_MustBePositive);
			}

			if (minSpareThreads > maxThreads)
			{
				throw new ArgumentException(Resources.Argument_WorkerThreadPool_InvalidMinSpareThreads);
			}

			if (idleTimeout < 0 && idleTimeout != -1)
			{
				throw new ArgumentOutOfRangeException("idleTimeout", idleTimeout, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
			}

			if (spareAdjustInterval < 0 && spareAdjustInterval != -1)
			{
				throw new ArgumentOutOfRangeException("spareAdjustInterval", spareAdjustInterval, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
			}

			this.name = name;
			this.minSpareThreads = minSpareThreads;
			this.maxSpareThreads = maxSpareThreads;
			this.maxThreads = maxThreads;
			this.idleTimeout = idleTimeout;
			this.spareAdjustInterval = spareAdjustInterval;

			// A zero or negative startThreads starts no workers; threads are then created on
			// demand by QueueUserWorkItem.
			if (startThreads > 0)
			{
				for (var i = 0; i < startThreads && i < maxThreads; i++)
				{
					this.AddIdleWorker();
				}
			}

			if (spareAdjustInterval == -1)
			{
				return;
			}

			// The timer thread exists only when adjustment is enabled. A null timerThread makes
			// CanAdjustIdleWorkers false, so nothing is ever registered when the interval is -1.
			this.timerThread = new TimerThread(this.GetType().Name, true, idleTimeout * 2);
			this.adjustSpare = this.AdjustSpareWorker;

			// An adjustment pass is scheduled at once only when the starting idle count lies
			// outside the min/max spare bounds; otherwise the first pass waits until a queue or
			// release pushes the count out of bounds.
			if (startThreads < minSpareThreads || maxSpareThreads < startThreads)
			{
				this.RegisterAdjustMethod();
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Gets the minimum number of spare threads to maintain.
		/// </summary>
		/// <value>
		/// The minimum number of spare threads.
		/// </value>
		public int MinSpareThreads
		{
			get
			{
				return this.minSpareThreads;
			}
		}

		/// <summary>
		/// Gets the maximum number of spare threads to maintain.
		/// </summary>
		/// <value>
		/// The maximum number of spare threads.
		/// </value>
		public int MaxSpareThreads
		{
			get
			{
				return this.maxSpareThreads;
			}
		}

		/// <summary>
		/// Gets the maximum number of threads to use.
		/// </summary>
		/// <value>
		/// The maximum number of threads.
		/// </value>
		public int MaxThreads
		{
			get
			{
				return this.maxThreads;
			}
		}

		/// <summary>
		/// Gets the number of milliseconds to wait before a thread is terminated. The value
		/// <c>-1</c> means that the thread will never timeout.
		/// </summary>
		/// <value>
		/// The idle threads timeout value.
		/// </value>
		public int IdleTimeout
		{
			get
			{
				return this.idleTimeout;
			}
		}

		/// <summary>
		/// Gets the number of milliseconds to wait between spare adjust checks.
		/// </summary>
		/// <value>
		/// The spare adjust check interval.
		/// </value>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1", Justification = "Argumento inválido não é esperado.")]
		public int SpareAdjustInterval
		{
			get
			{
				return this.spareAdjustInterval;
			}
		}

		/// <summary>
		/// Gets the number of threads in this pool.
		/// </summary>
		/// <value>
		/// The count of threads in this pool.
		/// </value>
		public int ThreadCount
		{
			get
			{
				lock (this.syncRoot)
				{
					return this.threadCount;
				}
			}
		}

		/// <summary>
		/// Gets the number of running threads in this pool.
		/// </summary>
		/// <value>
		/// The count of running threads in this pool.
		/// </value>
		public int RunningThreadCount
		{
			get
			{
				lock (this.syncRoot)
				{
					// Running workers are those not in the idle list; this includes workers still
					// finishing an item after Dispose.
					return this.threadCount - this.idleWorkerList.Count;
				}
			}
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Queues a user work item to be processed.
		/// </summary>
		/// <param name="callBack">
		/// The method representing the user work item.
		/// </param>
		/// <param name="state">
		/// The object that represents work that the task should process.
		/// </param>
		/// <returns>
		/// <c>true</c> if the task is successfully queued; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// The <c>callBack</c> is a <c>null</c> reference.
		/// </exception>
		public bool QueueUserWorkItem(WaitCallback callBack, object state)
		{
			if (callBack == null)
			{
				throw new ArgumentNullException("callBack");
			}

			var userWorkItem = new UserWorkItem(callBack, state);

			lock (this.syncRoot)
			{
				// A null list marks the pool as disposed, so the item is refused rather than
				// queued.
				var idle = this.idleWorkerList;
				if (idle == null)
				{
					return false;
				}

				if (idle.Count == 0)
				{
					// All threads are busy and no more may be created, so the item waits in FIFO
					// order until a worker finishes and takes it in NotifyWorkItemEnded.
					if (this.threadCount == this.maxThreads)
					{
						this.itemQueue.AddLast(userWorkItem);
						return true;
					}

					this.AddIdleWorker();
				}

				// The first entry is the worker that has been idle longest, because workers rejoin
				// at the tail. The item is handed over before the worker leaves the idle list, and
				// the lock keeps both steps atomic.
				idle.First.Value.Enqueue(userWorkItem);

				idle.RemoveFirst();
				// At most one adjustment is ever pending; adjustTimerItem stays non-null until the
				// callback runs.
				if (this.CanAdjustIdleWorkers() && this.threadCount < this.maxThreads && idle.Count < this.minSpareThreads)
				{
					this.RegisterAdjustMethod();
				}
			}

			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Releases all resources used by this pool.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Finalizador não implementado.")]
		public void Dispose()
		{
			lock (this.syncRoot)
			{
				if (this.idleWorkerList == null)
				{
					return;
				}

				while (this.idleWorkerList.Count > 0)
				{
					this.RemoveIdleWorker();
				}

				// Busy workers are not in the list. They see the null list when their current item
				// ends and dispose themselves, while threadCount keeps counting them.
				this.idleWorkerList = null;
				if (this.adjustTimerItem != null)
				{
					this.adjustTimerItem.Cancel();
				}

				if (this.timerThread != null)
				{
					((IDisposable)this.timerThread).Dispose();
				}
			}
		}

		/// <summary>
		/// Notifies the end of the current work item and disposes of the <c>worker</c> if the pool
		/// has been disposed.
		/// </summary>
		/// <param name="worker">
		/// The worker.
		/// </param>
		private void NotifyWorkItemEnded(Worker worker)
		{
			lock (this.syncRoot)
			{
				var idle = this.idleWorkerList;
				if (idle == null)
				{
					worker.Dispose();
					return;
				}

				// Waiting items go straight to the worker that has just finished, so it skips the
				// idle list and spare bounds are not rechecked.
				if (this.itemQueue.Count > 0)
				{
					worker.Enqueue(this.itemQueue.First.Value);
					this.itemQueue.RemoveFirst();
					return;
				}

				idle.AddLast(worker);
				// Too many idle workers are not removed here; the timer pass trims them one at a
				// time, and only once they have expired.
				if (this.CanAdjustIdleWorkers() && this.maxSpareThreads < idle.Count)
				{
					this.RegisterAdjustMethod();
				}
			}
		}

		private bool CanAdjustIdleWorkers()
		{
			return this.timerThread != null && this.adjustTimerItem == null;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
			Justification = "Argumento inválido não é esperado.")]
		private void AdjustSpareWorker(TimerItem timerItem, object context)
		{
			lock (this.syncRoot)
			{
				// This is cleared first so that RegisterAdjustMethod below can arm a new pass, and
				// so that others can arm one after an early return.
				this.adjustTimerItem = null;
				var idle = this.idleWorkerList;
				if (idle == null)
				{
					return;
				}

				var idleCount = idle.Count;
				if (this.maxSpareThreads < idleCount)
				{
					// Only the oldest idle worker is checked. If it has not expired, no younger
					// one has either, so the pass is simply rescheduled.
					if (idle.First.Value.Expired)
					{
						this.RemoveIdleWorker();
						if (idleCount - 1 <= this.maxSpareThreads)
						{
							return;
						}
					}

					this.RegisterAdjustMethod();
					return;
				}

				// Each pass adds at most one worker and reschedules itself while still below
				// minSpareThreads. For example, raising the idle count from 0 to 3 takes three
				// passes.
				if (this.threadCount == this.maxThreads || this.minSpareThreads <= idleCount)
				{
					return;
				}

				this.AddIdleWorker();
				if (idleCount + 1 < this.minSpareThreads)
				{
					this.RegisterAdjustMethod();
				}
			}
		}

		private void AddIdleWorker()
		{
			this.idleWorkerList.AddLast(new Worker(this));
			this.threadCount++;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
			Justification = "Apenas depurar.")]
		private void RemoveIdleWorker()
		{
			this.idleWorkerList.First.Value.Dispose();
			this.idleWorkerList.RemoveFirst();
			this.threadCount--;
		}

		private void RegisterAdjustMethod()
		{
			this.adjustTimerItem = this.timerThread.Register(this.adjustSpare, this.spareAdjustInterval);
		}
		#endregion

		#region Nested Types

		[SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable",
			Justification = "Criado em WorkerThreadPool, que deve ser responsável e descartá-lo.")]
		[DebuggerDisplay(@"{thread.Name}")]
		private sealed class Worker : IDisposable
		{
			private readonly WorkerThreadPool workerThreadPool;
			private readonly Thread thread;
			private readonly EventQueue<UserWorkItem> queue = new EventQueue<UserWorkItem>(1);
			private int lastTickCount;

			[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors",
				Justification = "Se GetHashCode não tivesse sido sobrescrito, isto seria um bug.")]
			internal Worker(WorkerThreadPool workerThreadPool)
			{
				this.workerThreadPool = workerThreadPool;
				// Starting the clock at creation lets a worker that is never used expire
				// idleTimeout milliseconds later.
				this.lastTickCount = Environment.TickCount;
				this.thread = new Thread(this.Run)
				{
					Name = workerThreadPool.Name + "@" + this.GetHashCode().ToString("X8", CultureInfo.InvariantCulture)
				};

				this.thread.Start();
			}

			internal bool Expired
			{
				get
				{
					// A value of -1 never expires and 0 expires at once. Otherwise the worker is
					// expired once the current tick leaves [last, last + timeout]; the sum may
					// wrap, which IsTickBetween handles.
					var idleTimeout = workerThreadPool.IdleTimeout;
					switch (idleTimeout)
					{
						case -1:
							return false;
						case 0:
							return true;
						default:
							return
								!ThreadingUtility.IsTickBetween(
									this.lastTickCount, this.lastTickCount + idleTimeout, Environment.TickCount);
					}
				}
			}

			#region IDisposable Implementation

			public void Dispose()
			{
				this.queue.Dispose();
			}
			#endregion

			internal void Enqueue(UserWorkItem item)
			{
				this.queue.Add(item);
			}

			private void Run()
			{
				while (true)
				{
					if (!this.Execute())
					{
						return;
					}

					// The tick is stamped before the worker rejoins the idle list, so its idle
					// time is measured from the end of its last item.
					this.lastTickCount = Environment.TickCount;
					this.workerThreadPool.NotifyWorkItemEnded(this);
				}
			}

			[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
				Justification = "Rever.")]
			[MethodImpl(MethodImplOptions.NoInlining)]
			private bool Execute()
			{
				UserWorkItem item;
				// This waits without a limit. Disposing the queue is the only way the thread
				// leaves Run.
				var result = this.queue.Get(Timeout.Infinite, out item);
				if (result == EventQueueResult.Disposed)
				{
					return false;
				}

				try
				{
					item.Execute();
				}
				catch (Exception e)
				{
					Debug.WriteLine(e);
				}

				return true;
			}
		}
		[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors",
			Justification = "Composite type.")]
		private sealed class UserWorkItem
		{
			private readonly WaitCallback callBack;
			private readonly object state;

			internal UserWorkItem(WaitCallback callBack, object state)
			{
				this.callBack = callBack;
				this.state = state;
			}

			internal void Execute()
			{
				this.callBack(this.state);
			}
		}
		#endregion
	}
}
