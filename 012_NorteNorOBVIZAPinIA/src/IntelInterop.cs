/*
 * Loads the native MFA engine library whose path is stored in the registry, and exposes three of
 * its exports as managed calls. The constructor reads ImagePath under the engine key in HKLM and
 * loads that file. Each wrapper looks up its export by name with GetProcAddress and calls it
 * through a Cdecl delegate. Dispose frees the library, so callers create an instance per operation
 * and make their calls inside a using block, between construction and disposal.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;


namespace NorteNor.OBVIZA.Pin.IA
{
    internal class IntelInterop : IDisposable
    {
        /// <summary>
        /// Callers copy this struct into unmanaged memory, so its field order and types fix the
        /// native layout. With default sequential layout it takes 32 bytes in a 64-bit process (4 +
        /// 4 padding + 8 + 8 + 4 + 4 padding) and 16 bytes in a 32-bit one.
        /// </summary>
        public struct UiContext
        {
            public uint Version;
            public IntPtr HwndParent;
            public IntPtr Ctx;
            public uint CtxSize;
        }

        /// <summary>
        /// Module handle from LoadLibrary; each export lookup goes through it, and Dispose resets
        /// it to IntPtr.Zero.
        /// </summary>
        private IntPtr mfaDllPtr;

        #region interop
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);
        #endregion

        /// <summary>
        /// The delegate signatures must match the native exports' parameters and calling
        /// convention; with no CharSet given, the string arguments are marshaled as ANSI.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EnrollFactorDelegate(
            IntPtr handle,
            string factorName,
            string user,
            uint reserved,
            byte[] data,
            int size,
            IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CheckFactorEnrollmentDelegate(
            IntPtr handle,
            string factorName,
            string user,
            byte[] data,
            int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int AuthenticatedUnenrollFactorDelegate(
            IntPtr mfaHandle,
            string factorName,
            string user,
            IntPtr pUiContext);

        public IntelInterop()
        {
            string path;
            // The key is opened read-only; RegistryView.Default follows the process bitness, so a
            // 32-bit process reads the redirected 32-bit view.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(@"SOFTWARE\Intel\Intel Authenticate\Engine", false))
            {
                if (key == null)
                {
                    throw new InvalidOperationException(Properties.Resources.Exception_CouldNotFindRegistry);
                }
                // A missing value, or one that is not a string, becomes null through the as cast
                // and fails the same way as a missing key.
                path = key.GetValue("ImagePath") as string;
                if (string.IsNullOrEmpty(path))
                {
                    throw new InvalidOperationException(Properties.Resources.Exception_CouldNotFindRegistry);
                }
            }
            // A registered path whose file is absent raises a different message from a missing
            // registry entry.
            if (!File.Exists(path))
            {
                throw new InvalidOperationException(Properties.Resources.Exception_CouldNotFindMfaLibrary);
            }
            mfaDllPtr = LoadLibrary(path);
        }

        public int EnrollFactor(IntPtr handle, string factorName, string user, uint reserved, byte[] data, int size, IntPtr context)
        {
            // The export is resolved and wrapped in a new delegate on every call rather than
            // cached.
            var address = GetProcAddress(mfaDllPtr, "EnrollFactor");
            EnrollFactorDelegate method = (EnrollFactorDelegate)Marshal.GetDelegateForFunctionPointer(address, typeof(EnrollFactorDelegate));
            return method(handle, factorName, user, reserved, data, size, context);
        }

        public int CheckFactorEnrollment(IntPtr handle, string factorName, string user, byte[] data, int size)
        {
            var address = GetProcAddress(mfaDllPtr, "CheckFactorEnrollment");
            var method = (CheckFactorEnrollmentDelegate)Marshal.GetDelegateForFunctionPointer(address, typeof(CheckFactorEnrollmentDelegate));
            return method(handle, factorName, user, data, size);
        }

        public int AuthenticatedUnenrollFactor(IntPtr handle, string factorName, string user, IntPtr context)
        {
            var address = GetProcAddress(mfaDllPtr, "AuthenticatedUnenrollFactor");
            AuthenticatedUnenrollFactorDelegate method = (AuthenticatedUnenrollFactorDelegate)Marshal.GetDelegateForFunctionPointer(address, typeof(AuthenticatedUnenrollFactorDelegate));
            return method(handle, factorName, user, context);
        }

        public void Dispose()
        {
            // The handle is zeroed after FreeLibrary so the instance holds no handle to the
            // unloaded module.
            FreeLibrary(mfaDllPtr);
            mfaDllPtr = IntPtr.Zero;
        }
    }
}
