namespace EvvaVik.ZalriNia.Framework.IO {
	/// <summary>
	/// Registration events and file changes, all delivered to the callback.
	/// </summary>
	public enum MonitoredFileState {
		Registered,
		Unregistered,
		FileCreated,
		FileDeleted,
		FileChanged,

		// Other names used by callers in other parts; none is a change of the file itself.
		Unchanged = Registered,
		Exist = Registered,
		Changed = Registered,
		Unknown = Unregistered
	}
}
