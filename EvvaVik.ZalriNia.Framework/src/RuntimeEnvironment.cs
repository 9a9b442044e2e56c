/*
 * Detects the hosting environment and the processor architecture once, when the type is
 * initialized, and caches both in static readonly fields that the properties return.
 * PathNameIgnoreCase, by contrast, is worked out from the OS platform on every call. The
 * environment checks run in a fixed order: web, then console, then designer. Window is the
 * fallback.
 */
using System;
using System.IO;
using System.Web;

namespace EvvaVik.ZalriNia.Framework
{
    public static class RuntimeEnvironment
    {
        private const string VisualStudioIde = "Microsoft.VisualStudio.CommonIDE.VsAppDomainManager";

        private static readonly RuntimeEnvironmentType RuntimeEnvironmentTypeInstance = InitializeRuntimeEnvironmentType();

        public static RuntimeEnvironmentType Type
        {
            get
            {
                return RuntimeEnvironmentTypeInstance;
            }
        }

        private static readonly ProcessorArchitecture ProcessorArchitectureInstance = InitializeProcessorArchitecture();

        public static ProcessorArchitecture ProcessorArchitecture
        {
            get
            {
                return ProcessorArchitectureInstance;
            }
        }

        public static bool PathNameIgnoreCase
        {
            get
            {
                // Unix and MacOSX are treated as case-sensitive. Every other platform value,
                // including the Windows ones, counts as case-insensitive.
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Unix:
                    case PlatformID.MacOSX:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Runs once during static initialization, so the answer depends on the context of the
        /// first access. For example, if the class is first touched outside an HTTP request, it
        /// never reports Web, even inside a web application.
        /// </summary>
        private static RuntimeEnvironmentType InitializeRuntimeEnvironmentType()
        {
            if (HttpContext.Current != null)
            {
                return RuntimeEnvironmentType.Web;
            }

            // Any Console.In other than the StreamReader.Null instance counts as a console. This
            // is checked before the designer test, so a designer host with a real input reader
            // reports Console.
            if (!ReferenceEquals(Console.In, StreamReader.Null))
            {
                return RuntimeEnvironmentType.Console;
            }

            // Matches the domain manager's full type name exactly against the VisualStudioIde
            // constant.
            if ((AppDomain.CurrentDomain.DomainManager != null) && (AppDomain.CurrentDomain.DomainManager.GetType().FullName == VisualStudioIde))
            {
                return RuntimeEnvironmentType.Designer;
            }

            return RuntimeEnvironmentType.Window;
        }

        private static ProcessorArchitecture InitializeProcessorArchitecture()
        {
            // A 4-byte pointer means a 32-bit process, which reports X86 without the native call,
            // even on a 64-bit OS.
            if (IntPtr.Size == 4)
            {
                return ProcessorArchitecture.X86;
            }

            NativeMethods.SystemInfo info = new NativeMethods.SystemInfo();
            // GetNativeSystemInfo reports the machine's own architecture rather than the one a
            // process runs under. Any value not handled below maps to Unknown.
            NativeMethods.GetNativeSystemInfo(ref info);
            switch (info.ProcessorArchitecture)
            {
                case NativeMethods.ProcessorArchitecture.X86:
                    return ProcessorArchitecture.X86;

                case NativeMethods.ProcessorArchitecture.IA64:
                    return ProcessorArchitecture.IA64;

                case NativeMethods.ProcessorArchitecture.X64:
                    return ProcessorArchitecture.X64;

                default:
                    return ProcessorArchitecture.Unknown;
            }
        }
    }
}
