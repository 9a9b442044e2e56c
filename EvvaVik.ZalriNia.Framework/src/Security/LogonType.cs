/*
 * Numbers equal the LOGON32_LOGON constants of Windows LogonUser. No member is zero, so
 * default(LogonType) matches no name, and Enum.IsDefined on it returns false.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Security {
	[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", Justification = "OK. Same as Windows API - `logon'.")]
	[SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "OK, Same as LOGON32_LOGON.")]
	public enum LogonType {
		Interactive = 0x00000002,
		Network = 0x00000003,
		Batch = 0x00000004,
		Service = 0x00000005,
		Unlock = 0x00000007,
		NetworkCleartext = 0x00000008,
		NewCredentials = 0x00000009
	}
}
