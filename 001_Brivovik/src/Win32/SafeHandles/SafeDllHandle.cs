/*
 * Owns a module handle from kernel32's LoadLibrary and frees it with FreeLibrary when released,
 * which the SafeHandle base does on Dispose or on finalization. A handle of zero or -1 counts as
 * invalid, so a failed load shows up through IsInvalid. GetFunction turns a named export into a
 * delegate of the caller's type.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Brivovik.Win32.SafeHandles
{
    public sealed class SafeDllHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("kernel32.dll", EntryPoint="LoadLibrary", SetLastError=true, CharSet=CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string libname);

        [DllImport("kernel32.dll", EntryPoint="FreeLibrary", CharSet=CharSet.Auto)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint="GetProcAddress", CharSet=CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Parameterless constructor for the interop marshaler, which uses it when a P/Invoke
        /// signature returns this type.
        /// </summary>
        private SafeDllHandle() : base(true)
        {
        }

        /// <summary>
        /// Passing true to the base means the handle given here is also freed on release.
        /// </summary>
        public SafeDllHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        public SafeDllHandle(string libName) : base(true)
        {
            // LoadLibrary returns zero on failure, so a failed load produces an invalid handle
            // instead of throwing. SetLastError lets Marshal.GetLastWin32Error report the cause.
            SetHandle(LoadLibrary(libName));
        }

        public static SafeDllHandle Load(string libName)
        {
            return new SafeDllHandle(libName);
        }

        [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail), PrePrepareMethod]
        protected override bool ReleaseHandle()
        {
            return FreeLibrary(handle);
        }

        public T GetFunction<T>(string name) where T : class
        {
            try
            {
                // A missing export gives a zero pointer. GetDelegateForFunctionPointer throws for
                // that, or for a T that is not a delegate type, and the catch turns any such
                // failure into a null result.
                var functionPointer = GetProcAddress(handle, name);
                var asDel = Marshal.GetDelegateForFunctionPointer(functionPointer, typeof(T));
                return asDel as T;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
