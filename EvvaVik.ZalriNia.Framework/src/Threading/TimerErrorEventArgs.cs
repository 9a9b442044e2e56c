namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// This class contains error event data.
	/// </summary>
	public class TimerErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are stored as given, with no null check.
		/// </summary>
		private readonly TimerItem timerItem;
		private readonly Exception exception;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimerErrorEventArgs"/> class.
		/// </summary>
		/// <param name="timerItem">
		/// The timer item.
		/// </param>
		/// <param name="exception">
		/// The exception.
		/// </param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "Valor válido não é esperado.")]
		public TimerErrorEventArgs(TimerItem timerItem, Exception exception)
		{
			// The exception is expected to be one raised while handling timerItem; the pair is
			// passed to error handlers together.
			this.timerItem = timerItem;
			this.exception = exception;
		}

		/// <summary>
		/// Gets the timer item.
		/// </summary>
		/// <value>
		/// The timer item.
		/// </value>
		[SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods",
			Justification = "Conveniência.")]
		public TimerItem TimerItem
		{
			get
			{
				return this.timerItem;
			}
		}

		/// <summary>
		/// Gets the exception.
		/// </summary>
		/// <value>
		/// The exception.
		/// </value>
		public Exception Exception
		{
			get
			{
				return this.exception;
			}
		}
	}
}
