using System;
using System.Runtime.InteropServices;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // NativeMethods
    internal static class NativeMethods
    {
        #region Field
        /// <summary>
        /// WTS_CURRENT_SERVER_HANDLE: the terminal server the process runs on.
        /// </summary>
        internal static readonly IntPtr WtsCurrentServerHandle = IntPtr.Zero;
        #endregion
        #region IntraClass
        /// <summary>
        /// SC_STATUS_TYPE for QueryServiceStatusEx.
        /// </summary>
        internal enum ServiceControlStatusType
        {
            ProcessInfo = 0,
        }

        /// <summary>
        /// SERVICE_STATUS_PROCESS; every field is kept so that the size matches the native buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ServiceStatusProcess
        {
            internal int ServiceType;
            internal int CurrentState;
            internal int ControlsAccepted;
            internal int Win32ExitCode;
            internal int ServiceSpecificExitCode;
            internal int CheckPoint;
            internal int WaitHint;
            internal int ProcessId;
            internal int ServiceFlags;
        }
        #endregion
        #region Method
        [DllImport("kernel32.dll")]
        internal static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSSendMessage(
            IntPtr hServer,
            int sessionId,
            string pTitle,
            int titleLength,
            string pMessage,
            int messageLength,
            int style,
            int timeout,
            out DialogResult pResponse,
            [MarshalAs(UnmanagedType.Bool)] bool bWait);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool QueryServiceStatusEx(
            SafeHandle hService,
            ServiceControlStatusType infoLevel,
            ref ServiceStatusProcess lpBuffer,
            int cbBufSize,
            ref int pcbBytesNeeded);
        #endregion
    }
}
