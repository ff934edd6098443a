/*
 * Wraps a native authentication engine module whose path is read from the registry, exposing its
 * policy functions through a SafeHandle that owns the engine session handle. The constructor loads
 * the module, binds six exported functions to delegates and opens a session with InitializeMfa. If
 * any of this fails the handle stays invalid, and the public calls return false or do nothing.
 * Each call retries while the engine reports Busy, and successful credential or policy changes are
 * mirrored as binary values under a cache registry key, followed by a timestamp write that marks
 * the change.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Brivovik.Win32.SafeHandles;
using Brivovik.Common;
using com.hp.siam;
namespace Brivovik.WMI.Provider.Policies.Intel
{
    /// <summary>
    /// The base class treats handle values 0 and -1 as invalid, so a session counts as open only
    /// after SetHandle stores what InitializeMfa returned.
    /// </summary>
    public sealed class IntelMfaApi : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// With 12 attempts and 10000 ms between Busy results, a call gives up after 12 calls and
        /// about 120 seconds of sleeping.
        /// </summary>
        private const int ATTEMPTS_MAX = 12;

        private const int ATTEMPT_REPEAT_AFTER = 10000;

        private const string IA_ENGINE_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Intel Authenticate\Engine";

        private const string IA_ENGINE_IMAGE_PATH = @"ImagePath";

        /// <summary>
        /// Holds copies of the last successfully applied credential and policy as binary values,
        /// which Reset clears together.
        /// </summary>
        private const string CACHE_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\NorteNor\Policies\Intel\IntelAuthenticate";

        private const string CACHE_IAPK = @"IAPK";

        private const string CACHE_IATP = @"IATP";

        private const string CACHE_IA = @"IA";

        private SafeDllHandle _Module;

        /// <summary>
        /// Zero when the module loaded, otherwise the Win32 error from the failed load; the
        /// constructor logs it in hex.
        /// </summary>
        private int _Status;

        /// <summary>
        /// Return codes that are compared against the native functions' results. The error values
        /// set the severity and customer bits of an HRESULT-style code, so SEVERITY_ERROR is
        /// 0xA0000000 and Busy, for example, is 0xA0000048, a negative int.
        /// </summary>
        public static class Errors
        {

            private const int CUSTOMER_BIT = 0x20000000;

            private const int SEVERITY_BIT = unchecked((int)0x80000000);

            private const int SEVERITY_ERROR = SEVERITY_BIT | CUSTOMER_BIT;

            public const int Ok = 0;

            public const int Fail = -1;

            /// <summary>
            /// A positive, non-error result that IsPolicyInstalled treats as no policy installed.
            /// </summary>
            public const int False = 1;

            public const int SystemError = SEVERITY_ERROR + 0x31;

            public const int PolicyError = SEVERITY_ERROR + 0x32;

            public const int InvalidParameter = SEVERITY_ERROR + 0x35;

            public const int TooManyHandles = SEVERITY_ERROR + 0x43;

            public const int Busy = SEVERITY_ERROR + 0x48;

            public const int PolicyNotSet = SEVERITY_ERROR + 0x50;
        }

        /// <summary>
        /// Signatures of the engine exports, bound at run time by GetFunction. Pointer arguments
        /// are raw unmanaged buffers passed with explicit byte lengths.
        /// </summary>
        private delegate Int32 InitializeMfaFunc(out IntPtr hmfa);

        private delegate Int32 FinalizeMfaFunc(IntPtr hmfa);

        private delegate Int32 SetAdministrativeCredentialFunc(IntPtr hmfa, IntPtr p7b, Int32 p7bSize, IntPtr thumbprint, Int32 thumbprintSize);

        private delegate Int32 SetSignedPolicyFunc(IntPtr hmfa, IntPtr signedPolicy, Int32 size);

        private delegate Int32 CheckPolicyIsInstalledFunc(IntPtr hmfa);

        private delegate Int32 ResetMfaFunc(IntPtr hmfa);

        private InitializeMfaFunc _InitializeMfa;

        private FinalizeMfaFunc _FinalizeMfa;

        private SetAdministrativeCredentialFunc _SetAdministrativeCredential;

        private SetSignedPolicyFunc _SetSignedPolicy;

        private CheckPolicyIsInstalledFunc _CheckPolicyIsInstalled;

        private ResetMfaFunc _ResetMfa;

        public IntelMfaApi()
            : base(true)
        {
            using (var t = Logger.Instance.scope<IntelMfaApi>(LogLevel.Debug))
            {
                // A missing key or value yields null rather than an exception, and the load status
                // then decides whether any exports are bound.
                string module = Microsoft.Win32.Registry.GetValue(IA_ENGINE_KEY, IA_ENGINE_IMAGE_PATH, null) as string;
                t.verbose("Loading {0}", module);

                // GetLastWin32Error is read right after the load so that later calls cannot
                // overwrite the failure code.
                if ((_Module = SafeDllHandle.Load(module)).IsInvalid)
                    _Status = Marshal.GetLastWin32Error();
                else
                    _Status = 0; ;

                t.verbose("Status {0:X}", _Status);
                if (_Module.IsInvalid)
                    return;

                _InitializeMfa = _Module.GetFunction<InitializeMfaFunc>("InitializeMfa");
                _FinalizeMfa = _Module.GetFunction<FinalizeMfaFunc>("FinalizeMfa");
                _SetAdministrativeCredential = _Module.GetFunction<SetAdministrativeCredentialFunc>("SetAdministrativeCredential");
                _SetSignedPolicy = _Module.GetFunction<SetSignedPolicyFunc>("SetSignedPolicy");
                _CheckPolicyIsInstalled = _Module.GetFunction<CheckPolicyIsInstalledFunc>("CheckPolicyIsInstalled");
                _ResetMfa = _Module.GetFunction<ResetMfaFunc>("ResetMfa");

                // The handle is stored only on a zero result. Any other result leaves it invalid,
                // which disables the public methods.
                if (_InitializeMfa != null)
                {
                    IntPtr hMfa;
                    if (_InitializeMfa(out hMfa) == 0)
                        SetHandle(hMfa);
                }
            }
        }

        /// <summary>
        /// Release calls FinalizeMfa only while the module that provides it is still loaded and
        /// exports it.
        /// </summary>
        [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)]
        [PrePrepareMethod]
        protected override bool ReleaseHandle()
        {
            if (_FinalizeMfa != null && _Module != null && !_Module.IsInvalid && !_Module.IsClosed)
            {
                _FinalizeMfa(handle);
            }
            // Returns true even when FinalizeMfa is skipped, so the SafeHandle counts the release
            // as done.
            return true;
        }

        /// <summary>
        /// Releases the session while it is still valid and only then disposes the module, because
        /// FinalizeMfa lives in that module.
        /// </summary>
        ~IntelMfaApi()
        {
            if (_Module != null)
            {
                if (!IsInvalid)
                    ReleaseHandle();
                _Module.Dispose();
            }
        }

        /// <summary>
        /// Applies a certificate and thumbprint to the engine. It returns false without a session
        /// or export, throws TimeoutException if the engine is still Busy after all attempts, and
        /// throws ApplicationException on any other nonzero status.
        /// </summary>
        public bool SetAdministrativeCredential(byte[] certificate, byte[] thumbprint)
        {
            using (var t = Logger.Instance.scope<IntelMfaApi>(LogLevel.Debug, "SetAdministrativeCredential"))
            {
                if (IsInvalid || IsClosed || _SetAdministrativeCredential == null)
                    return false;

                // The native function takes raw pointers, so both arrays are copied into unmanaged
                // memory, which the finally block frees whether the call succeeds or throws.
                IntPtr certificatePtr = Marshal.AllocHGlobal(certificate.Length);
                IntPtr thumbprintPtr = Marshal.AllocHGlobal(thumbprint.Length);
                Marshal.Copy(certificate, 0, certificatePtr, certificate.Length);
                Marshal.Copy(thumbprint, 0, thumbprintPtr, thumbprint.Length);

                try
                {
                    int attempt = ATTEMPTS_MAX;
                    int status = -1;
                    // The assignment inside the condition keeps the last status. The loop exits on
                    // the first non-Busy result or when the attempts run out.
                    while (attempt-- > 0 && (status = _SetAdministrativeCredential(handle, certificatePtr, certificate.Length, thumbprintPtr, thumbprint.Length)) == Errors.Busy)
                    {
                        Thread.Sleep(ATTEMPT_REPEAT_AFTER);
                    }

                    t.verbose("SetAdministrativeCredential retuned {0:X}", status);

                    if (status != 0)
                        throw (status == Errors.Busy) ? (Exception)new TimeoutException("SetAdministrativeCredential timed out") : new ApplicationException("SetAdministrativeCredential failed");

                    // The values are cached only after success, so the registry copy reflects what
                    // the engine accepted; byte arrays are stored as REG_BINARY.
                    Microsoft.Win32.Registry.SetValue(CACHE_KEY, CACHE_IAPK, certificate ?? EmptyBlob );
                    Microsoft.Win32.Registry.SetValue(CACHE_KEY, CACHE_IATP, thumbprint ?? EmptyBlob);

                    return true;
                }
                finally
                {
                    Marshal.FreeHGlobal(thumbprintPtr);
                    Marshal.FreeHGlobal(certificatePtr);
                }
            }
        }

        /// <summary>
        /// Takes a base64 certificate and a hex thumbprint. Malformed input makes FromBase64String
        /// or FromHexString throw before any native call is made.
        /// </summary>
        public bool SetAdministrativeCredential(string base64Certificate, string hexThumbprint)
        {
            return SetAdministrativeCredential(Convert.FromBase64String(base64Certificate), FromHexString(hexThumbprint));
        }

        /// <summary>
        /// Installs a signed policy blob under the same retry and error rules, then caches it under
        /// IA and records the change time.
        /// </summary>
        public bool SetSignedPolicy(byte[] policy)
        {
            using (var t = Logger.Instance.scope<IntelMfaApi>(LogLevel.Debug, "SetSignedPolicy"))
            {
                if (IsInvalid || IsClosed || _SetSignedPolicy == null)
                    return false;

                IntPtr ptr = Marshal.AllocHGlobal(policy.Length);
                Marshal.Copy(policy, 0, ptr, policy.Length);
                try
                {
                    int attempt = ATTEMPTS_MAX;
                    int status = -1;
                    while (attempt-- > 0 && (status = _SetSignedPolicy(handle, ptr, policy.Length)) == Errors.Busy) 
                    {
                        Thread.Sleep(ATTEMPT_REPEAT_AFTER);
                    }

                    t.verbose("SetSignedPolicy retuned {0:X}", status);

                    if (status != 0)
                        throw (status == Errors.Busy) ? (Exception)new TimeoutException("SetSignedPolicy timed out") : new ApplicationException("SetSignedPolicy failed");

                    Microsoft.Win32.Registry.SetValue(CACHE_KEY, CACHE_IA, policy ?? EmptyBlob);

                    // NotifyChange swallows its own errors, so a failed timestamp write does not
                    // turn a successful policy install into a failure.
                    NotifyChange();

                    return true;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        public bool SetSignedPolicy(string base64Policy)
        {
            return SetSignedPolicy(Convert.FromBase64String(base64Policy));
        }

        /// <summary>
        /// Returns true for Ok and false for False. Any other final status, including Busy after
        /// all attempts, throws.
        /// </summary>
        public bool IsPolicyInstalled()
        {
            using (var t = Logger.Instance.scope<IntelMfaApi>(LogLevel.Debug, "IsPolicyInstalled"))
            {
                if (IsInvalid || IsClosed || _CheckPolicyIsInstalled == null)
                    return false;

                int attempt = ATTEMPTS_MAX;
                // Starts at False, but the loop calls the export at least once, so this initial
                // value is never what gets returned.
                int status = 1;
                while (attempt-- > 0 && (status = _CheckPolicyIsInstalled(handle)) == Errors.Busy)
                {
                    Thread.Sleep(ATTEMPT_REPEAT_AFTER);
                }

                t.verbose("IsPolicyInstalled retuned {0:X}", status);

                if (status != Errors.Ok && status != Errors.False)
                    throw new ApplicationException("CheckPolicyIsInstalled failed");

                return status == Errors.Ok;
            }
        }

        /// <summary>
        /// A zero-length array is written instead of deleting the values, so the cache values stay
        /// present but empty.
        /// </summary>
        private static byte[] EmptyBlob = new byte[0];

        private void ClearCache()
        {
            Microsoft.Win32.Registry.SetValue(CACHE_KEY, CACHE_IA, EmptyBlob);
            Microsoft.Win32.Registry.SetValue(CACHE_KEY, CACHE_IAPK, EmptyBlob);
            Microsoft.Win32.Registry.SetValue(CACHE_KEY, CACHE_IATP, EmptyBlob);
        }

        /// <summary>
        /// Resets the engine and, only on Ok, empties all three cache values and records the
        /// change. Any other final status throws ApplicationException.
        /// </summary>
        public void Reset()
        {
            using (var t = Logger.Instance.scope<IntelMfaApi>(LogLevel.Debug, "Reset"))
            {
                if (IsInvalid || IsClosed || _ResetMfa == null)
                    return;

                int attempt = ATTEMPTS_MAX;
                int status = 1;

                while (attempt-- > 0 && (status = _ResetMfa(handle)) == Errors.Busy)
                {
                    Thread.Sleep(ATTEMPT_REPEAT_AFTER);
                }

                t.verbose("Reset retuned {0:X}", status);

                if (status == Errors.Ok)
                {
                    ClearCache();
                    NotifyChange();
                }
                else
                    throw new ApplicationException("SetAdministrativeCredential failed");
            }
        }

        /// <summary>
        /// Converts pairs of hex digits to bytes, so "0A1F" gives {0x0A, 0x1F}. An odd length
        /// throws before conversion, and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        private byte[] FromHexString(String hex)
        {
            if (hex.Length % 2 == 1)
                throw new InvalidCastException("Hexadecimal string must have even number of digits");

            return Enumerable.Range(0, hex.Length / 2).Select(x => Convert.ToByte(hex.Substring(x * 2, 2), 16)).ToArray();
        }
                
        private void NotifyChange()
        {
            using (var t = Logger.Instance.scope<IntelMfaApi>(LogLevel.Debug, "NotifyChange"))
            {
                try
                {
                    t.verbose("Running as {0} in {1}", WindowsIdentity.GetCurrent().Name, Process.GetCurrentProcess().SessionId);

                    // The "o" format gives a round-trip ISO 8601 string that includes the local
                    // offset; errors here are only logged.
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\NorteNor\Policies\Intel\Intel Authenticate", "_LastUpdatedTimestamp", DateTime.Now.ToString(@"o"));
                }
                catch (Exception e)
                {
                    t.error(e.Message);
                }
            }
        }
    }
}
