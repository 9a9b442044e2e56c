/*
 * Declares Win32 functions from kernel32 and advapi32 for thread impersonation and thread tokens,
 * together with the enums they take. The impersonation levels run from anonymous to delegation.
 */
namespace EvvaVik.ZalriNia.Framework.Web
{
	using System.Runtime.InteropServices;
    using System;

	internal static class NativeMethods
	{
		#region SecurityImpersonationLevel enum

		internal enum SecurityImpersonationLevel
		{
			SecurityAnonymous,
			SecurityIdentification,
			SecurityImpersonation,
			SecurityDelegation,
		}

		#endregion

		#region TokenSpecificAccessRights enum

		/// <summary>
		/// Bit values follow the Windows token access rights. The composite values add standard
		/// rights: AllAccessP is 0xF0000 | 0xFF = 0xF00FF, AllAccess adds 0x100 to give 0xF01FF,
		/// and Read is 0x20000 | 0x8 = 0x20008.
		/// </summary>
		[Flags]
		internal enum TokenSpecificAccessRights
		{
			AssignPrimary = 0x0001,
			Duplicate = 0x0002,
			Impersonate = 0x0004,
			Query = 0x0008,
			QuerySource = 0x0010,
			AdjustPrivileges = 0x0020,
			AdjustGroups = 0x0040,
			AdjustDefault = 0x0080,
			AdjustSessionId = 0x0100,

			AllAccessP = StandardRightsRequired | AssignPrimary | Duplicate | Impersonate | Query | QuerySource | AdjustPrivileges | AdjustGroups | AdjustDefault,
			AllAccess = AllAccessP | AdjustSessionId,
			Read = StandardRightsRead | Query,
			Write = StandardRightsWrite | AdjustPrivileges | AdjustGroups | AdjustDefault,
			Execute = StandardRightsExecute
		}

		/// <summary>
		/// Read, write and execute standard rights all equal ReadControl, so Execute is just
		/// 0x20000.
		/// </summary>
		private const int ReadControl = 0x00020000;
		private const int StandardRightsRequired = 0x000F0000;
		private const int StandardRightsRead = ReadControl;
		private const int StandardRightsWrite = ReadControl;
		private const int StandardRightsExecute = ReadControl;

		#endregion

		#region Methods

		/// <summary>
		/// SetLastError lets callers read the Win32 error code through Marshal.GetLastWin32Error
		/// after a failed call.
		/// </summary>
		[DllImport("KERNEL32.DLL", SetLastError = true)]
		internal static extern IntPtr GetCurrentThread();

		[DllImport("ADVAPI32.DLL", SetLastError = true)]
		internal static extern bool ImpersonateSelf(SecurityImpersonationLevel level);

		[DllImport("ADVAPI32.DLL", SetLastError = true)]
		internal static extern Int32 RevertToSelf();

		[DllImport("ADVAPI32.DLL", SetLastError = true)]
		internal static extern Int32 OpenThreadToken(IntPtr threadHandle, TokenSpecificAccessRights desiredAccess, bool openAsSelf, ref IntPtr tokenHandle);

		#endregion
	}
}
