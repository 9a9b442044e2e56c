namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// This class determines a timer item.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
		Justification = "Finalizador não implementado.")]
	[DebuggerDisplay(@"\{State = {TimerItemState}\}")]
	public abstract class TimerItem
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int durationMilliseconds;

		/// <summary>
		/// The internal constructor keeps subclasses inside this assembly, so instances come only
		/// from the timer code here.
		/// </summary>
		internal TimerItem(int durationMilliseconds)
		{
			this.durationMilliseconds = durationMilliseconds;
		}

		/// <summary>
		/// Gets the state of the timer item.
		/// </summary>
		/// <value>
		/// The state of the timer item.
		/// </value>
		public abstract TimerItemState TimerItemState { get; }

		/// <summary>
		/// Gets the context.
		/// </summary>
		/// <value>
		/// The context.
		/// </value>
		public abstract object Context { get; }

		/// <summary>
		/// Gets the duration in milliseconds.
		/// </summary>
		/// <value>
		/// The duration in milliseconds.
		/// </value>
		public int Duration
		{
			get
			{
				// This is the duration given at registration; it does not change when Reset is
				// called.
				return this.durationMilliseconds;
			}
		}

		/// <summary>
		/// Reset the timer.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the timer has not fired; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool Reset();

		/// <summary>
		/// Cancel the timer.
		/// </summary>
		/// <returns><c>true</c> if the timer has not fired; otherwise, <c>false</c>.</returns>
		public abstract bool Cancel();
	}
}
