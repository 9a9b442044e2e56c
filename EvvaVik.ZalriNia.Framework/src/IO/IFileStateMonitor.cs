/*
 * Pairs a file path with a MonitoredFileCallback that receives the path and a MonitoredFileState;
 * the monitor is disposable.
 */
using System;
using System.Security.Permissions;

namespace EvvaVik.ZalriNia.Framework.IO {
	public delegate void MonitoredFileCallback(string path, MonitoredFileState state);

	public interface IFileStateMonitor : IDisposable {
		/// <summary>
		/// LinkDemand checks only the immediate caller, at JIT time.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
		void Register(string path, MonitoredFileCallback callback);

		void Unregister(string path, MonitoredFileCallback callback);
	}
}
