namespace EvvaVik.ZalriNia.Framework.Threading {
	/// <summary>
	/// Result of a queue wait: success, not found, timeout, or disposed.
	/// </summary>
	public enum EventQueueResult {
		Success,
		NotExists,
		Timeout,
		Disposed
	}
}
