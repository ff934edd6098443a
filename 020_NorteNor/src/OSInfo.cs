/*
 * Turns the running Windows version into a short name for the trace file header, working it out
 * once on first use and caching it. Major and minor numbers come from Environment.OSVersion, while
 * the product type comes from GetVersionEx. Product type 1 marks a workstation and selects the
 * client name over the server name. Any combination not matched returns an "UNKNOWN OS" text
 * carrying the raw values.
 */
using System;
using System.Runtime.InteropServices;

namespace NorteNor
{
    internal static class OSInfo
    {
        [DllImport("kernel32.dll", SetLastError = false)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Mirrors the Win32 OSVERSIONINFOEX layout field by field, with a 128-character inline
        /// string, so that GetVersionEx can fill it.
        /// </summary>
        struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;   // unsigned char
            public byte wReserved;      // unsigned char
        };

        private static readonly Lazy<string> _osVersion = new Lazy<string>(LoadOSVersion);
        public static string OSVersion { get { return _osVersion.Value; } }

        private static string LoadOSVersion()
        {
            int majorVersion = Environment.OSVersion.Version.Major;
            int minorVersion = Environment.OSVersion.Version.Minor;
            PlatformID platform = Environment.OSVersion.Platform;

            // GetVersionEx needs dwOSVersionInfoSize set to the struct's size before the call.
            var vi = new OSVERSIONINFOEX
            {
                dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX))
            };
            // The result of the call is not checked; if nothing is filled in, productType stays 0
            // and the server names are picked for 6.x versions.
            GetVersionEx(ref vi);
            byte productType = vi.wProductType;

            // For version 6 the minor number and the product type together choose the name. For
            // example, 6.1 with type 1 gives "Windows7", while 6.1 with any other type gives
            // "Server2008R2".
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && ((minorVersion == 3)) && (productType == 1/* VER_NT_WORKSTATION */))
            {
                return "Windows8.1";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && ((minorVersion == 3)) && (productType != 1/* VER_NT_WORKSTATION */))
            {
                return "Server2012R2";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && (minorVersion == 2) && (productType != 1/* VER_NT_WORKSTATION */))
            {
                return "Server2012";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && (minorVersion == 2) && (productType == 1/* VER_NT_WORKSTATION */))
            {
                return "Windows8";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && ((minorVersion == 1)) && (productType == 1/* VER_NT_WORKSTATION */))
            {
                return "Windows7";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && ((minorVersion == 1)) && (productType != 1/* VER_NT_WORKSTATION */))
            {
                return "Server2008R2";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && (minorVersion == 0) && (productType == 1/* VER_NT_WORKSTATION */))
            {
                return "WindowsVista";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 6) && (minorVersion == 0) && (productType != 1/* VER_NT_WORKSTATION */))
            {
                return "Server2008";
            }
            // For version 5 the product type is ignored: 5.2 is Server2003, 5.1 is WindowsXP, and
            // any other 5.x is Windows2000.
            if ((platform == PlatformID.Win32NT) && (majorVersion == 5) && (minorVersion == 2)) 
            {
                return "Server2003";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 5) && (minorVersion == 1))
            {
                return "WindowsXP";
            }
            if ((platform == PlatformID.Win32NT) && (majorVersion == 5))
            {
                return "Windows2000";
            }
            // Example: Win32NT 10.0 with type 1 gives "UNKNOWN OS: platform=Win32NT major=10
            // minor=0 product=1".
            return string.Format("UNKNOWN OS: platform={0} major={1} minor={2} product={3}", platform, majorVersion, minorVersion, productType);
        }
    }
}
