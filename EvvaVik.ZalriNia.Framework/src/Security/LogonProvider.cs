/*
 * Values equal the LOGON32_PROVIDER constants of the Windows LogonUser call, so casting to int
 * passes them unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Security {
	[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", Justification = "OK. Same as Windows API - `logon'.")]
	public enum LogonProvider {
		Default = 0x00000000,
		Winnt40 = 0x00000002,
		Winnt50 = 0x00000003
	}
}
