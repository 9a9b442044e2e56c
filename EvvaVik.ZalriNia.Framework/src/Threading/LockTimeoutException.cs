namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The exception thrown when a lock could not be taken within its wait time.
	/// </summary>
	[Serializable]
	public class LockTimeoutException : TimeoutException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LockTimeoutException"/> class.
		/// </summary>
		/// <param name="lockName">
		/// The name of the lock, shown in the message.
		/// </param>
		public LockTimeoutException(string lockName)
			: base(Utility.Format(Properties.Resources.LockTimeout_MessageFormat, lockName))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockTimeoutException"/> class with
		/// serialized data.
		/// </summary>
		protected LockTimeoutException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
