namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System;
	using EvvaVik.ZalriNia.Framework.Properties;

	/// <summary>
	/// Provide thread utility methods.
	/// </summary>
	public static class ThreadingUtility
	{
		/// <summary>
		/// Determine whether a specified tick count is between two time points.
		/// </summary>
		/// <param name="start">
		/// The start date time.
		/// </param>
		/// <param name="end">
		/// The end date time.
		/// </param>
		/// <param name="comparand">
		/// The comparison date time.
		/// </param>
		/// <returns>
		/// <c>true</c> if <c>comparand</c> is between <c>start</c> and <c>end</c>; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTickBetween(int start, int end, int comparand)
		{
			// Wrap-safe, inclusive range test on tick counts. When start <= end it is the plain
			// test start <= comparand <= end; when end has wrapped past int.MaxValue, the result
			// is inverted so values past the wrap still count as inside. Example: start 100, end
			// 200 gives true for 100, 150 and 200, and false for 250. Example: start int.MaxValue
			// - 10, end int.MinValue + 9 gives true for int.MinValue.
			return (start <= comparand == end < comparand) != (start <= end);
		}

		/// <summary>
		/// Get a tick delta, taking care of tick overflow.
		/// </summary>
		/// <param name="start">
		/// The start date time.
		/// </param>
		/// <param name="end">
		/// The end date time.
		/// </param>
		/// <returns>The tick delta.</returns>
		public static int GetTickDelta(int start, int end)
		{
			if (start <= end)
			{
				return end - start;
			}

			// Reached only when end has wrapped around past int.MaxValue. The distance is split
			// into start up to int.MaxValue, plus int.MinValue up to end, plus one for the step
			// across the wrap. Example: start int.MaxValue - 5, end int.MinValue + 4 gives 4 + 5 +
			// 1 = 10.
			return (end - int.MinValue) + (int.MaxValue - start) + 1;
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion and default lock timeout.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name)
		{
			// The timeouts of -1 mean waits without a limit, and safeRelease defaults to true.
			return CreateReaderWriterLock(name, SupportedRecursion.NoRecursion, -1, -1, true);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> and default lock timeout.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="supportedRecursion">
		/// Determine what kind of lock recursion is supported.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, SupportedRecursion supportedRecursion)
		{
			return CreateReaderWriterLock(name, supportedRecursion, -1, -1, true);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion and default lock timeout.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="safeRelease">
		/// Determine whether release method should return <c>false</c> on incorrect lock type release method.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, bool safeRelease)
		{
			return CreateReaderWriterLock(name, SupportedRecursion.NoRecursion, -1, -1, safeRelease);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> and default lock timeout.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="supportedRecursion">
		/// Determine what kind of lock recursion is supported.
		/// </param>
		/// <param name="safeRelease">
		/// Determine whether release method should return <c>false</c> on incorrect lock type release method.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, SupportedRecursion supportedRecursion, bool safeRelease)
		{
			return CreateReaderWriterLock(name, supportedRecursion, -1, -1, safeRelease);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, int readLockTimeout, int writeLockTimeout)
		{
			return CreateReaderWriterLock(name, SupportedRecursion.NoRecursion, readLockTimeout, writeLockTimeout, true);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="supportedRecursion">
		/// Determine what kind of lock recursion is supported.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, SupportedRecursion supportedRecursion, int readLockTimeout, int writeLockTimeout)
		{
			return CreateReaderWriterLock(name, supportedRecursion, readLockTimeout, writeLockTimeout, true);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <param name="safeRelease">
		/// Determine whether release method should return <c>false</c> on incorrect lock type release method.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, int readLockTimeout, int writeLockTimeout, bool safeRelease)
		{
			return CreateReaderWriterLock(name, SupportedRecursion.NoRecursion, readLockTimeout, writeLockTimeout, safeRelease);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="supportedRecursion">
		/// Determine what kind of lock recursion is supported.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <param name="safeRelease">
		/// Determine whether release method should return <c>false</c> on incorrect lock type release method.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, SupportedRecursion supportedRecursion, int readLockTimeout, int writeLockTimeout, bool safeRelease)
		{
			// Every overload funnels into this one, so the defaults chosen above are the only
			// place they differ.
			return new ReaderWriterLockSlimWrapper(name, supportedRecursion, readLockTimeout, writeLockTimeout, safeRelease);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, TimeSpan readLockTimeout, TimeSpan writeLockTimeout)
		{
			return CreateReaderWriterLock(name, SupportedRecursion.NoRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"), ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), true);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="supportedRecursion">
		/// Determine what kind of lock recursion is supported.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, SupportedRecursion supportedRecursion, TimeSpan readLockTimeout, TimeSpan writeLockTimeout)
		{
			return CreateReaderWriterLock(name, supportedRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"), ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), true);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <param name="safeRelease">
		/// Determine whether release method should return <c>false</c> on incorrect lock type release method.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, TimeSpan readLockTimeout, TimeSpan writeLockTimeout, bool safeRelease)
		{
			return CreateReaderWriterLock(name, SupportedRecursion.NoRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"), ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), safeRelease);
		}

		/// <summary>
		/// Create a <see cref="IReaderWriterLock"/> with no recursion.
		/// </summary>
		/// <param name="name">
		/// The lock name.
		/// </param>
		/// <param name="supportedRecursion">
		/// Determine what kind of lock recursion is supported.
		/// </param>
		/// <param name="readLockTimeout">
		/// The read lock timeout.
		/// </param>
		/// <param name="writeLockTimeout">
		/// The write lock timeout.
		/// </param>
		/// <param name="safeRelease">
		/// Determine whether release method should return <c>false</c> on incorrect lock type release method.
		/// </param>
		/// <returns>A new instance of a <see cref="IReaderWriterLock"/>.</returns>
		public static IReaderWriterLock CreateReaderWriterLock(string name, SupportedRecursion supportedRecursion, TimeSpan readLockTimeout, TimeSpan writeLockTimeout, bool safeRelease)
		{
			return CreateReaderWriterLock(name, supportedRecursion, ConvertTimeSpan(readLockTimeout, "readLockTimeout"), ConvertTimeSpan(writeLockTimeout, "writeLockTimeout"), safeRelease);
		}

		internal static int ConvertTimeSpan(TimeSpan value, string paramName)
		{
			// The cast truncates toward zero, so fractional milliseconds are dropped; for example,
			// -1.5 ms becomes -1. Only -1, meaning infinite, and 0 through int.MaxValue survive
			// the range check.
			var milliseconds = (long)value.TotalMilliseconds;
			if (milliseconds < -1 || milliseconds > int.MaxValue)
			{
				throw new ArgumentOutOfRangeException(paramName, Resources.ArgumentOutOfRange_NeedNonNegOrNegative1);
			}

			return (int)milliseconds;
		}
	}
}
