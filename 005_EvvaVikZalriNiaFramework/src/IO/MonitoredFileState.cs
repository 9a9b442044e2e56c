namespace EvvaVik.ZalriNia.Framework.IO {
	/// <summary>
	/// Registration events and file changes, all delivered to the callback.
	/// </summary>
	public enum MonitoredFileState {
		Registered,
		Unregistered,
		FileCreated,
		FileDeleted,
		FileChanged
	}
}
