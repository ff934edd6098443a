namespace Intel.Authenticate.PtdPin.ExternalCalls
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Helpers;

    /// <summary>
    /// A class that wraps the MFA Api C library.
    /// It enables use of the function exported from MFA.dll.
    /// It allows use of the MFA dll and functions in a transparent manner.
    /// </summary>
    public class InteropHelper : IIaAccessor, IDisposable
    {
        /// <summary>
        /// handle object for the api.
        /// </summary>
        private static IntPtr _mfaHandle = IntPtr.Zero;

        /// <summary>
        /// A pointer to the MFA.dll.
        /// </summary>
        private IntPtr _mfaDllPtr;

        /// <summary>
        /// Path to the MFA.dll, retrieved from the dll finder.
        /// </summary>
        private string _mfaLibrary;

        /// <summary>
        /// Supplies the path and does the load and unload, so tests can pass a fake finder in place
        /// of the registry.
        /// </summary>
        private readonly IIaDllFinder _iaDllFinder;

        /// <summary>
        /// Registry Key Name.
        /// </summary>
        private static readonly string KeyName = Settings.Default.KeyName;

        /// <summary>
        /// Registry Key Value.
        /// </summary>
        private static readonly string KeyValue = Settings.Default.KeyValue;

        /// <summary>Represents the Ui context as a struct for the Mfa library's native call.</summary>
        public struct UiContext
        {
            /// <summary>
            /// A parameter specifying the version of this structure.
            /// </summary>
            public uint Version;

            /// <summary>
            /// The parent window for the message box.
            /// </summary>
            public IntPtr HwndParent;

            /// <summary>
            /// A pointer to opaque memory off the context.
            /// </summary>
            public IntPtr Ctx;

            /// <summary>
            /// The size of the ctx in bytes.
            /// </summary>
            public uint CtxSize;
        }

        /// <summary>
        /// MFA dll API. function "AuthenticatedUnenrollFactor".
        /// </summary>
        /// <param name="mfaHandle">MFA handle.</param>
        /// <param name="factorName">Factor name to remove.</param>
        /// <param name="user">User name.</param>
        /// <param name="pUiContext">UI context.</param>
        /// <returns>MFA operation result.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint AuthenticatedUnenrollFactor(IntPtr mfaHandle, string factorName, string user, IntPtr pUiContext);

        /// <summary>
        /// MFA dll API. function "CheckFactorEnrollment".
        /// </summary>
        /// <param name="handle">MFA handle.</param>
        /// <param name="factorName">Factor name to check for.</param>
        /// <param name="user">User name.</param>
        /// <param name="data">Data to review .</param>
        /// <param name="size">Data size.</param>
        /// <returns>MFA operation result.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CheckFactorEnrollment(IntPtr handle, string factorName, string user, byte[] data, int size);

        /// <summary>
        /// MFA dll API. function "EnrollFactor".
        /// </summary>
        /// <param name="handle">MFA handle.</param>
        /// <param name="factorName">Factor name to enroll.</param>
        /// <param name="user">User name.</param>
        /// <param name="reserved">Reserved.</param>
        /// <param name="data">Data for enrollment.</param>
        /// <param name="size">Data size.</param>
        /// <param name="context">UI context.</param>
        /// <returns>MFA operation result.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EnrollFactor(IntPtr handle, string factorName, string user, uint reserved, byte[] data, int size, IntPtr context);

        /// <summary>
        /// MFA dll API. function "FinalizeMfa".
        /// </summary>
        /// <param name="mfaHandle">MFA handle.</param>
        /// <returns>MFA operation result.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint FinalizeMfa(IntPtr mfaHandle);

        /// <summary>
        /// MFA dll API. function "InitializeMfa".
        /// </summary>
        /// <param name="mfaHandle">MFA handle.</param>
        /// <returns>MFA operation result.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint InitializeMfa(ref IntPtr mfaHandle);

        /// <summary>
        /// Initializes a new instance of the <see cref="InteropHelper"/> class.
        /// </summary>
        public InteropHelper()
            : this(new IaDllFromRegistry(KeyName, KeyValue))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteropHelper"/> class.
        /// Creates an MFA Api wrapper (Adapter) instance that loads the library found by the given finder.
        /// </summary>
        /// <param name="iaDllFinder">The finder used to locate, load and unload the MFA library.</param>
        public InteropHelper(IIaDllFinder iaDllFinder)
        {
            // The finder must be set before loading, since LoadMfaLibrary reads it.
            _iaDllFinder = iaDllFinder;
            // A load failure returns false and is not surfaced here, so the object can exist with
            // a zero library pointer.
            LoadMfaLibrary();
        }

        /// <summary>
        /// Private method that finds the path of the MFA library using the dll finder.
        /// Throw an exception if the path cannot be found.
        /// </summary>
        /// <returns>Full path to the MFA library.</returns>
        private string GetMfaDllPath()
        {
            // A null path means the registry entry is absent; this is turned into an MfaApiFailure
            // naming the key and value.
            string dllRegistryPath = _iaDllFinder.GetDllPath();
            if (dllRegistryPath == null)
            {
                throw new MfaApiFailure(string.Format(Resources.Exception_CouldNotFindRegistry, KeyName, KeyValue), MfaReturnValue.SystemError);
            }

            return dllRegistryPath;
        }

        /// <summary>
        /// Loads the MFA library found by the dll finder.
        /// </summary>
        /// <returns>A boolean. True if library loaded successfully.</returns>
        internal bool LoadMfaLibrary()
        {
            // Failures to find or load the library become a false return rather than an exception;
            // other exception types still propagate.
            try
            {
                _mfaLibrary = GetMfaDllPath();
                if (_mfaLibrary == null)
                {
                    // GetMfaDllPath throws instead of returning null, so this branch is reached
                    // only if a finder returns null without going through it.
                    return false;
                }

                // Load the library.
                this._mfaDllPtr = _iaDllFinder.LoadLibrary(_mfaLibrary);

                // Check that Handle is not null
                if (_mfaDllPtr == IntPtr.Zero)
                {
                    // 32 bit app trying to load 64 bit Library (or vice-versa), or LoadLibrary Win32 API call failed. 
                    return false;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is MfaApiFailure)
            {
                    // The registry-missing failure thrown by GetMfaDllPath is caught here too, so
                    // it shows up only as false.
                    return false;
            }

            // True means the library pointer is non-zero; exports are still looked up on each
            // call.
            return true;
        }

        /// <summary>
        /// Unloads the library through the dll finder.
        /// </summary>
        public void UnloadMfaLibrary()
        {
            // Called from Dispose; a false result from the finder becomes an exception naming the
            // library path.
            if (!_iaDllFinder.UnloadLibrary(_mfaDllPtr))
            {
                throw new MfaApiFailure(string.Format(Resources.Exception_CouldNotUnloadMfaLibrary, _mfaLibrary), MfaReturnValue.SystemError);
            }
        }

        /// <summary>
        /// A method to enable the function InitializeMfa of the external Library.
        /// </summary>
        /// <param name="handle">The handle to interact with the lib.</param>
        /// <returns>uint, MfaReturnValue.</returns>
        public uint InitializeMfaEx(ref IntPtr handle)
        {
            // Starts as SystemError so the result is never SOk unless the native call reports it.
            MfaReturnValue returnValue = MfaReturnValue.SystemError;
            // Exports are resolved by name at call time, so a library missing this entry point is
            // found only here.
            var pDelegate = NativeMethods.GetProcAddress(_mfaDllPtr, "InitializeMfa");

            if (pDelegate != IntPtr.Zero)
            {
                InitializeMfa initializeMfa =
                    (InitializeMfa)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(
                        pDelegate, typeof(InitializeMfa));

                // The native code writes the session handle through the ref parameter; the raw
                // uint is cast to the enum before checking.
                returnValue = (MfaReturnValue)initializeMfa(ref handle);

                if (returnValue == MfaReturnValue.SOk)
                {
                    // The static field keeps the handle only on success, and it is shared by every
                    // instance.
                    _mfaHandle = handle;
                }

                if (returnValue != MfaReturnValue.SOk)
                {
                    // Any non-SOk result, including SFalse, throws; Description throws instead if
                    // the code has no named member.
                    throw new MfaApiFailure(
                        string.Format(Resources.Exception_CouldNotInitializeMfa, returnValue.Description()),
                        returnValue);
                }
            }
            else
            {
                // A missing InitializeMfa export is reported as SystemError with the library path.
                throw new MfaApiFailure(
                    string.Format(Resources.Exception_InitializeMfaFunctionNotFound,
                        _mfaLibrary), MfaReturnValue.SystemError);
            }

            // Only SOk reaches this line, since every other outcome throws.
            return (uint)returnValue;
        }

        /// <summary>
        /// A method to enable the function FinalizeMfa of the external Library.
        /// </summary>
        /// <param name="handle">MFA handle.</param>
        /// <returns>uint, an error code from the MFA.</returns>
        public uint FinalizeMfaEx(IntPtr handle)
        {
            // A zero handle skips the native call and returns SystemError, e.g. finalizing before
            // a successful initialize.
            uint returnValue = (uint)MfaReturnValue.SystemError;

            if (handle != IntPtr.Zero)
            {
                var pDelegate = NativeMethods.GetProcAddress(_mfaDllPtr, "FinalizeMfa");
                // The export address is not checked for zero before being turned into a delegate.
                returnValue = ((FinalizeMfa)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(pDelegate, typeof(FinalizeMfa)))(handle);
            }

            return returnValue;
        }

        /// <summary>
        /// A method to enable the function EnrollFactor of the external Library.
        /// </summary>
        /// <param name="handle">MFA handle&gt;</param>
        /// <param name="factorName">Factor name to enroll.</param>
        /// <param name="user">The user name.</param>
        /// <param name="reserved">Reserved Unused.</param>
        /// <param name="data">Data as input for enrollment.</param>
        /// <param name="size">The size of data.</param>
        /// <param name="context">A UiContext pointer (memory).</param>
        /// <returns>uint: MfaReturnValue error code (internal).</returns>
        public uint EnrollFactorEx(IntPtr handle, string factorName, string user, uint reserved, byte[] data, int size, IntPtr context)
        {
            // Returns SystemError without calling native code when the handle is zero.
            uint returnValue = (uint)MfaReturnValue.SystemError;

            if (handle != IntPtr.Zero)
            {
                IntPtr pDelegate = NativeMethods.GetProcAddress(_mfaDllPtr, "EnrollFactor");

                // The signed native result is cast to uint, so negative values keep their bit
                // pattern and can be compared with the 0xA... codes.
                returnValue = (uint)((EnrollFactor)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(pDelegate, typeof(EnrollFactor)))(handle, factorName, user, reserved, data, size, context);
            }

            return returnValue;
        }

        /// <summary>
        /// A method to enable the function "CheckFactorEnrollment" of the external Library.
        /// </summary>
        /// <param name="handle">Mfa api handle.</param>
        /// <param name="factorName">The factor name to Check Enrollment of.</param>
        /// <param name="user">The user name.</param>
        /// <param name="data">Input Data to review.</param>
        /// <param name="size">The input data size.</param>
        /// <returns>uint: Mfa Api return, mapped with enumeration MfaReturnValue (internal).</returns>
        public uint CheckFactorEnrollmentEx(IntPtr handle, string factorName, string user, byte[] data, int size)
        {
            // A zero handle yields SystemError, which the caller cannot tell apart from a native
            // SystemError.
            uint returnValue = (uint)MfaReturnValue.SystemError;

            if (handle != IntPtr.Zero)
            {
                // Create new method handle from the dll again (Ptr + offset).
                IntPtr method = NativeMethods.GetProcAddress(_mfaDllPtr, "CheckFactorEnrollment");

                // now call method and get the result.
                returnValue = (uint)((CheckFactorEnrollment)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(method, typeof(CheckFactorEnrollment)))(handle, factorName, user, data, size);
            }

            // The raw code is returned unthrown; the caller decides whether it means enrolled or
            // not.
            return returnValue;
        }

        /// <summary>
        /// A method to enable the function, AuthenticatedUnenrollFactor, of the external Library.
        /// </summary>
        /// <param name="handle">The MFA handle.</param>
        /// <param name="factorName">The factor name to remove.</param>
        /// <param name="user">The user name.</param>
        /// <param name="pUiContext">The pointer referring to the ui context.</param>
        /// <returns>uint: Mfa Api return, mapped with enumeration MfaReturnValue (internal).</returns>
        public uint AuthenticatedUnenrollFactorEx(IntPtr handle, string factorName, string user, IntPtr pUiContext)
        {
            // A zero handle yields SystemError without calling native code.
            uint returnValue = (uint)MfaReturnValue.SystemError;

            if (handle != IntPtr.Zero)
            {
                // Create new method handle from the dll again (Ptr + offset).
                IntPtr method = NativeMethods.GetProcAddress(_mfaDllPtr, "AuthenticatedUnenrollFactor");

                // returnValue is a uint.
                returnValue = ((AuthenticatedUnenrollFactor)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(method, typeof(AuthenticatedUnenrollFactor)))(handle, factorName, user, pUiContext);
            }

            // This native function already returns uint, so no cast is needed.
            return returnValue;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Only unloads the library; the MFA handle is not finalized here, so FinalizeMfaEx
            // should run first.
            UnloadMfaLibrary();
        }
    }
}
