using System;
using System.Runtime.InteropServices;
using Intel.Authenticate.Face.Helpers;
using Intel.Authenticate.Properties;
using Microsoft.Win32;
using Settings = Intel.Authenticate.Face.Properties.Settings;

namespace Intel.Authenticate.Face.ExternalCalls
{
    /// <summary>
    /// Loads the MFA library from a path read from the registry and calls its exports through
    /// function pointers.
    /// </summary>
    public class InteropHelper : IIaAccessor, IDisposable
    {
        private IntPtr _mfaDllPtr = IntPtr.Zero;
        private string _mfaLibrary;
        /// <summary>
        /// Static and shared by every instance, though the library itself is loaded and unloaded
        /// per instance.
        /// </summary>
        private static IntPtr _mfaHandle = IntPtr.Zero;
        private static readonly string KeyName = Settings.Default.KeyName;
        private static readonly string KeyValue = Settings.Default.KeyValue;
        private readonly IIaDllFinder _iaDllFinder;

        public InteropHelper() : 
            this(new IaDllFromRegistry(KeyName, KeyValue))
        {
        }

        public InteropHelper(IIaDllFinder iaDllFinder)
        {
            _iaDllFinder = iaDllFinder;
            // Load failures are swallowed here, leaving the library pointer zero; later calls then
            // fail on that.
            LoadMfaLibrary();
        }

        private string GetMfaDllPath()
        {
            var mfaLibrary = _iaDllFinder.GetDllPath();

            // A null path is turned into an exception, so the null check in LoadMfaLibrary never
            // sees null.
            if (mfaLibrary == null)
            {
                throw new MfaApiFailure(String.Format(Resources.Exception_CouldNotFindRegistry, KeyName, KeyValue), 
                    MfaReturnValue.SystemError);
            }

            return mfaLibrary;
        }

        internal bool LoadMfaLibrary()
        {
            try
            {
                _mfaLibrary = GetMfaDllPath();

                if (_mfaLibrary == null)
                {
                    return false;
                }
                // Stays zero if loading fails, and then every GetProcAddress call below gets a
                // null module.
                _mfaDllPtr = _iaDllFinder.LoadLibrary(_mfaLibrary);

                if (_mfaDllPtr == IntPtr.Zero)
                {
                    return false;
                }
            }
            catch (Exception ex) when (ex is MfaApiFailure || ex is DllNotFoundException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws when the loader reports failure, including when nothing was loaded.
        /// </summary>
        public void UnloadMfaLibrary()
        {
            if (!_iaDllFinder.UnloadLibrary(_mfaDllPtr))
            {
                throw new MfaApiFailure(String.Format(Resources.Exception_CouldNotUnloadMfaLibrary, _mfaLibrary), 
                    MfaReturnValue.SystemError); 
            };
        }

        /// <summary>
        /// Makes internal dll initialize function call
        /// </summary>
        /// <param name="handle">Initial MFA handle</param>
        /// <returns>Error code from Initialize function call</returns>
        public uint InitializeMfaEx(ref IntPtr handle)
        {
            // This return value acts like a default value if no call is made.
            var result = MfaReturnValue.SystemError;
            var initializePtr = NativeMethods.GetProcAddress(_mfaDllPtr, "InitializeMfa");

            if ( initializePtr != IntPtr.Zero )
            {
                // Obtains return value from Mfa dll 
                result = (MfaReturnValue)((InitializeMfa)Marshal.GetDelegateForFunctionPointer(initializePtr,
                    typeof(InitializeMfa)))(ref handle);

                if ( result == MfaReturnValue.SOk )
                {
                    // Kept only on success; on a nonzero code the caller gets an exception, not
                    // the code.
                    _mfaHandle = handle;
                }
                else
                {
                    throw new MfaApiFailure(String.Format(Resources.Exception_CouldNotInitializeMfa, result.Description()), result);
                }
            }
            else
            {
                throw new MfaApiFailure(String.Format(Resources.Exception_InitializeMfaFunctionNotFound, _mfaLibrary), 
                    MfaReturnValue.SystemError);
            }

            return (uint) result;
        }

        /// <summary>
        /// Makes internal dll finalize function call
        /// </summary>
        /// <param name="handle">Handle obtained in initialize function</param>
        /// <returns>Error code from finalize function call</returns>
        public uint FinalizeMfaEx(IntPtr handle)
        {
            var result = (uint) MfaReturnValue.SystemError;

            // A zero handle skips the native call and returns SystemError.
            if ( handle != IntPtr.Zero )
            {
                result = ((FinalizeMfa)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_mfaDllPtr, "FinalizeMfa"),
                    typeof(FinalizeMfa)))(handle);
            }
            return result;
        }

        /// <summary>
        /// Makes internal dll enroll with parent window function call
        /// </summary>
        /// <param name="handle">Handle obtained in initialize function</param>
        /// <param name="factorName">Name of Mfa factor</param>
        /// <param name="user">Sid of current user</param>
        /// <param name="reserved">0</param>
        /// <param name="data">Not used</param>
        /// <param name="size">Not used</param>
        /// <param name="context">Context belonging to instance of the Authentication Host</param>
        /// <returns>Result of enroll operation</returns>
        public uint EnrollFactorEx(IntPtr handle, string factorName, string user, uint reserved, byte[] data,
            int size, IntPtr context)
        {
            var result = (uint) MfaReturnValue.SystemError;

            if ( handle != IntPtr.Zero  )
            {
                // The native function returns int; the cast to uint keeps the bits, so a negative
                // code becomes a high code like 0xA0000031.
                result = (uint) (Marshal.GetDelegateForFunctionPointer<EnrollFactor>(
                    NativeMethods.GetProcAddress(_mfaDllPtr, "EnrollFactor")))
                    (handle, factorName, user, reserved, data, size, context);
            }

            return result;
        }

        /// <summary>
        /// Makes internal dll check enrollment window function call
        /// </summary>
        /// <param name="handle">Handle obtained in initialize function</param>
        /// <param name="factorName">Name of Mfa factor</param>
        /// <param name="user">Sid of current user</param>
        /// <param name="data">Not used</param>
        /// <param name="size">Not used</param>
        /// <returns>Result of check enrollment operation</returns>
        public uint CheckFactorEnrollmentEx(IntPtr handle, string factorName, string user,  byte[] data, int size)
        {
            var result = (uint) MfaReturnValue.SystemError;
            
            if (handle != IntPtr.Zero)
            {
                result = (uint)(
                    Marshal.GetDelegateForFunctionPointer<CheckFactorEnrollment>(
                        NativeMethods.GetProcAddress( _mfaDllPtr, "CheckFactorEnrollment")))
                    (handle, factorName, user, data, size);
            }

            return result;
        }

        /// <summary>
        /// Makes internal dll unenroll wit parent window function call
        /// </summary>
        /// <param name="handle">Handle obtained in initialize function</param>
        /// <param name="factorName">Name of a factor</param>
        /// <param name="user">Sid of current user</param>
        /// <param name="pUiContext">Window ID for the parent window</param>
        /// <returns>Result of unerollment</returns>
        public uint AuthenticatedUnenrollFactorEx(IntPtr handle, string factorName, string user, IntPtr pUiContext)
        {
            var result = (uint) MfaReturnValue.SystemError;

            if (handle != IntPtr.Zero)
            {
                // The exported entry point is looked up again on every call; it is not cached.
                result = ((AuthenticatedUnenrollFactor)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_mfaDllPtr, "AuthenticatedUnenrollFactor"), typeof(AuthenticatedUnenrollFactor)))(handle, factorName, user, pUiContext);
            }

            return result;
        }

        /// <summary>
        /// Makes internal dll check policy installed function call
        /// </summary>
        /// <param name="handle">Handle obtained in initialize function</param>
        /// <returns>Result of policy check</returns>
        public uint CheckPolicyIsInstalledEx(IntPtr handle)
        {

            var result = (uint) MfaReturnValue.SystemError;

            if ( handle != IntPtr.Zero )
            {
                result = ((CheckPolicyIsInstalled)
                    Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_mfaDllPtr, "CheckPolicyIsInstalled"),
                        typeof(CheckPolicyIsInstalled)))(handle);
            }

            return result;
        }

        /// <summary>
        /// Throws from Dispose if unloading fails, so a using block can replace its own exception
        /// with this one.
        /// </summary>
        public void Dispose()
        {
            UnloadMfaLibrary();
        }

        #region function definitions
        // Initialize function pattern
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint InitializeMfa(ref IntPtr mfaHandle);

        // Finalize function pattern
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint FinalizeMfa(IntPtr mfaHandle);

        // EnrollFactor function pattern
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EnrollFactor(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string factorName,
            [MarshalAs(UnmanagedType.LPStr)] string user, [MarshalAs(UnmanagedType.U4)]uint reserved, byte[] data,
            [MarshalAs(UnmanagedType.I4)] int size, IntPtr context);

        // CheckFactorEnrollment function pattern
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CheckFactorEnrollment(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string factorName,
            [MarshalAs(UnmanagedType.LPStr)] string user, byte[] data,
            [MarshalAs(UnmanagedType.I4)] int size);

        // AuthenitcatedUnenrollFactor function pattern
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint AuthenticatedUnenrollFactor(IntPtr mfaHandle, [MarshalAs(UnmanagedType.LPStr)] string factorName,
            [MarshalAs(UnmanagedType.LPStr)] string user, IntPtr pUiContext);

        // CheckPolicyIsInstalled function pattern
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint CheckPolicyIsInstalled(IntPtr mfaHandle);
        #endregion

        #region structs
        /// <summary>
        /// Laid out in field order for the native side; Ctx and CtxSize are left zero by this page.
        /// </summary>
        public struct UiContext
        {
            public uint Version;
            public IntPtr HwndParent;
            public IntPtr Ctx;
            public uint CtxSize;
        }
        #endregion
    }
}
