/*
 * Bit flags whose names follow the Windows MINIDUMP_TYPE values, combined with |, for example
 * MiniDumpWithDataSegs | MiniDumpWithHandleData = 5.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Diagnostics {
	[Flags]
	[SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "OK, Same as MINIDUMP_TYPE.")]
	public enum MiniDumpType {
		/// <summary>
		/// Being zero, HasFlag(MiniDumpNormal) returns true for every value.
		/// </summary>
		MiniDumpNormal = 0,
		MiniDumpWithDataSegs = 1,
		MiniDumpWithFullMemory = 2,
		MiniDumpWithHandleData = 4,
		MiniDumpFilterMemory = 8,
		MiniDumpScanMemory = 16,
		MiniDumpWithUnloadedModules = 32,
		MiniDumpWithIndirectlyReferencedMemory = 64,
		MiniDumpFilterModulePaths = 128,
		MiniDumpWithProcessThreadData = 256,
		MiniDumpWithPrivateReadWriteMemory = 512,
		MiniDumpWithoutOptionalData = 1024,
		MiniDumpWithFullMemoryInfo = 2048,
		MiniDumpWithThreadInfo = 4096,
		MiniDumpWithCodeSegs = 8192,
		MiniDumpWithoutAuxiliaryState = 16384,
		MiniDumpWithFullAuxiliaryState = 32768,
		MiniDumpWithPrivateWriteCopyMemory = 65536,
		MiniDumpIgnoreInaccessibleMemory = 131072,
		MiniDumpWithTokenInformation = 262144,
		MiniDumpWithModuleHeaders = 524288,
		MiniDumpFilterTriage = 1048576,

		/// <summary>
		/// 2097151 is 2^21 − 1, the OR of all twenty-one flags from 1 to 1048576.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", Justification = "OK, Valid naming.")]
		MiniDumpValidTypeFlags = 2097151
	}
}
