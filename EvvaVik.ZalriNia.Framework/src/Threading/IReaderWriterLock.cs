/*
 * Locks are reached only through the returned IDisposable handles, since no release method is
 * declared. Timeouts come as milliseconds or a TimeSpan, and SupportedRecursion reports the
 * recursion mode.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Threading {
	public interface IReaderWriterLock {
		bool IsReaderLockHeld {
			get;
		}

		bool IsWriterLockHeld {
			get;
		}

		SupportedRecursion SupportedRecursion {
			get;
		}

		IDisposable AcquireReaderLock();
		IDisposable AcquireReaderLock(int millisecondsTimeout);
		IDisposable AcquireReaderLock(TimeSpan timeout);
		IDisposable AcquireWriterLock();
		IDisposable AcquireWriterLock(int millisecondsTimeout);
		IDisposable AcquireWriterLock(TimeSpan timeout);
	}
}
