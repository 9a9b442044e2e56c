namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System.Threading;

	/// <summary>
	/// The <see cref="IThreadPool"/> of the process: work goes to <see cref="ThreadPool"/>.
	/// </summary>
	public sealed class GeneralThreadPool : IThreadPool
	{
		private static readonly GeneralThreadPool DefaultInstance = new GeneralThreadPool();

		private GeneralThreadPool()
		{
		}

		/// <summary>
		/// Gets the only instance.
		/// </summary>
		public static GeneralThreadPool Default
		{
			get
			{
				return DefaultInstance;
			}
		}

		/// <summary>
		/// Queues a work item to the process thread pool.
		/// </summary>
		/// <param name="callBack">
		/// The method to run.
		/// </param>
		/// <param name="state">
		/// The object passed to the method.
		/// </param>
		/// <returns>
		/// <c>true</c> if the item was queued.
		/// </returns>
		public bool QueueUserWorkItem(WaitCallback callBack, object state)
		{
			return ThreadPool.QueueUserWorkItem(callBack, state);
		}
	}
}
