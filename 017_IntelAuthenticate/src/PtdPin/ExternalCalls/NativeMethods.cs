using System;
using System.Runtime.InteropServices;

namespace Intel.Authenticate.PtdPin.ExternalCalls
{
    /// <summary>
    /// Win32 loader calls used to load the MFA library and find its exports by name.
    /// </summary>
    public static class NativeMethods
    {
        [DllImport("Kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// ANSI path marshaling, so a library path must be expressible in the system code page.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)][System.Runtime.InteropServices.In]string lpLibFileName);

        [DllImport("Kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr module, [MarshalAs(UnmanagedType.LPStr)][System.Runtime.InteropServices.In]string procName);
    }
}
