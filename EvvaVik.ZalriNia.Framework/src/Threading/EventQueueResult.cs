namespace EvvaVik.ZalriNia.Framework.Threading {
	/// <summary>
	/// Result of a queue wait: success, not found, timeout, or disposed.
	/// </summary>
	public enum EventQueueResult {
		Success,
		NotExists,
		Timeout,
		Disposed,

		/// <summary>
		/// Another name of Success, used by the service commands.
		/// </summary>
		Completed = Success
	}
}
