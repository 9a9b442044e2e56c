namespace EvvaVik.ZalriNia.Framework
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The system calls of the core library. Each member does in managed code the work of the
    /// kernel32 function whose name it keeps, so the callers run on any platform.
    /// </summary>
    internal static class NativeMethods
    {
        private const int ErrorAlreadyExists = 183;

        internal enum ProcessorArchitecture : ushort
        {
            X86 = 0,
            IA64 = 6,
            X64 = 9,
            Unknown = 0xFFFF,
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SystemInfo
        {
            internal ProcessorArchitecture ProcessorArchitecture;
        }

        internal static void GetNativeSystemInfo(ref SystemInfo info)
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X86:
                    info.ProcessorArchitecture = ProcessorArchitecture.X86;
                    break;
                case Architecture.X64:
                    info.ProcessorArchitecture = ProcessorArchitecture.X64;
                    break;
                default:
                    info.ProcessorArchitecture = ProcessorArchitecture.Unknown;
                    break;
            }
        }

        internal static void ZeroMemory(IntPtr destination, uint length)
        {
            for (uint i = 0; i < length; i++)
                Marshal.WriteByte(destination, (int)i, 0);
        }

        /// <summary>
        /// Creates an empty file "prefix" + hex + ".tmp" in <paramref name="path"/> under a name
        /// that did not exist, writes its path into <paramref name="tempFileName"/> and returns
        /// the number used.
        /// </summary>
        internal static uint GetTempFileName(string path, string prefix, uint unique, StringBuilder tempFileName)
        {
            var random = new Random();
            while (true)
            {
                uint value = unique != 0 ? unique : (uint)random.Next(1, 0x10000);
                string fileName = Path.Combine(path, prefix + value.ToString("X4", System.Globalization.CultureInfo.InvariantCulture) + ".tmp");
                if (unique != 0)
                {
                    tempFileName.Append(fileName);
                    return value;
                }
                try
                {
                    using (new FileStream(fileName, FileMode.CreateNew, FileAccess.Write))
                    {
                    }
                }
                catch (IOException) when (File.Exists(fileName))
                {
                    continue;
                }
                tempFileName.Append(fileName);
                return value;
            }
        }

        /// <summary>
        /// Creates the directory; false, with the last error ERROR_ALREADY_EXISTS, when the path
        /// is taken.
        /// </summary>
        internal static bool CreateDirectory(string path, IntPtr securityAttributes)
        {
            if (Directory.Exists(path) || File.Exists(path))
            {
                MethodInfo setLastError = typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (setLastError != null)
                    setLastError.Invoke(null, new object[] { ErrorAlreadyExists });
                return false;
            }
            Directory.CreateDirectory(path);
            return true;
        }

        internal static string GetWin32ErrorMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
