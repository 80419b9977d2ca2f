/*
 * Gathers operating system and hardware details into a text report. The SystemInfo property fills
 * a SYSTEM_INFO struct through kernel32 on every read, and ProcessorArchitecture and
 * NumberOfProcessors each read it afresh. toString joins these with the OS version and the loaded
 * assembly list, one "Label: value" per line ending in CRLF.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace eDownloadManager
{
    public static class OS
    {
        public enum Platform
        {
            X86,
            X64,
            IA64,
            Unknown
        }

        /// <summary>
        /// Sequential layout keeps the fields in the native SYSTEM_INFO order, so the P/Invoke call
        /// can fill the struct in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        };

        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        [DllImport("kernel32.dll")]
        internal static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        internal static SYSTEM_INFO SystemInfo
        {
            get
            {
                // GetNativeSystemInfo reports the real processor architecture even for a 32-bit
                // process under WOW64, whereas GetSystemInfo reports the emulated one. It exists
                // only from version 5.1, so 6.1 passes through Major > 5, 5.1 passes through the
                // second test, and 5.0 falls back.
                SYSTEM_INFO sysInfo = new SYSTEM_INFO();
                if (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
                {
                    GetNativeSystemInfo(ref sysInfo);
                }
                else
                {
                    GetSystemInfo(ref sysInfo);
                }
                return sysInfo;
            }
        }

        /// <summary>
        /// These are the wProcessorArchitecture values defined by the Windows SDK; any other code
        /// maps to Unknown.
        /// </summary>
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        public static string ProcessorArchitecture 
        {
            get
            {
                SYSTEM_INFO sysInfo = SystemInfo;
                // Returns the Platform member name, so AMD64 (9) gives "X64" and any unlisted code
                // gives "Unknown".
                switch (sysInfo.wProcessorArchitecture)
                {
                    case PROCESSOR_ARCHITECTURE_IA64: return Platform.IA64.ToString();
                    case PROCESSOR_ARCHITECTURE_AMD64: return Platform.X64.ToString();
                    case PROCESSOR_ARCHITECTURE_INTEL: return Platform.X86.ToString();
                    default: return Platform.Unknown.ToString();
                }
            }
        }
        public static int NumberOfProcessors
        {
            get
            {
                var sysInfo = SystemInfo;
                return (int)sysInfo.dwNumberOfProcessors;
            }
        }
        public static string CurrentlyUsedAssemblies 
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in assemblies)
                {
                    // Each loaded assembly's full name goes on its own line, prefixed with "- ".
                    sb.AppendFormat("- {0}\r\n", assembly.FullName);
                }
                return sb.ToString();
            }
        }
        public static string Version { get { return Environment.OSVersion.VersionString; } }
        /// <summary>
        /// A static method, not an override of Object.ToString, so it must be called as
        /// OS.toString().
        /// </summary>
        public static string toString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Version String: {0}\r\n", Version);
            sb.AppendFormat("Service Pack: {0}\r\n", !String.IsNullOrEmpty(Environment.OSVersion.ServicePack) ? Environment.OSVersion.ServicePack : "none");
            // MajorRevision and MinorRevision are the high and low 16 bits of Revision, so the
            // last three numbers overlap.
            sb.AppendFormat("Version: {0}.{1}.{2}.{3}.{4}.{5}\r\n", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.Version.Build, Environment.OSVersion.Version.Revision, Environment.OSVersion.Version.MajorRevision, Environment.OSVersion.Version.MinorRevision);
            sb.AppendFormat("ProcessorArchitecture: {0}\r\n", ProcessorArchitecture);
            sb.AppendFormat("NumberOfProcessors: {0}\r\n", NumberOfProcessors);
            sb.AppendFormat("CurrentlyUsedAssemblies:\r\n{0}",CurrentlyUsedAssemblies);
            return sb.ToString();
        }
    }
}
