/*
 * Implements the Pin operations for a user operation on top of the native MFA engine. IsEnrolled,
 * Enroll and Delete share one path: build the full SAM name from the user name, translate it to a
 * SID string through IDPApiCore, and get the engine handle from a new RenvaRa.AuthEngine. They
 * then call the export for the fixed factor name through a short-lived IntelInterop and turn a
 * negative result into an exception. On success, Enroll and Delete also record the Pin enrollment
 * state on the operation core. Authenticate instead hands a serialized UiContext to
 * IIntelUserOperation, and unlike the others it does not rethrow failures.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NorteNor.Interop;
using NorteNor.Interop.Core;


namespace NorteNor.OBVIZA.Pin.IA
{
    public class IntelPinTokenProvider
    {
        /// <summary>
        /// The one factor name passed to all three native calls, so check, enroll and unenroll act
        /// on the same factor.
        /// </summary>
        private const string factorName = "PtdFactor_Decl";

        /// <summary>
        /// GetForegroundWindow returns the system-wide foreground window, so it yields a parent
        /// handle even when called on a Task.Run worker thread.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private readonly IDPApiCore apiCore;

        public IntelPinTokenProvider(IDPApiCore apiCore)
        {
            this.apiCore = apiCore;
        }

        public bool IsEnrolled(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    var engine = new RenvaRa.AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4

                    var fullSamName = userOperation.UserName.GetFullSamName();
                    DP.Trace.Message($"fullSamName: {fullSamName}");

                    // The native calls receive this SID string, not the down-level logon name.
                    var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.DownLevelLogonName, UserNameType.SidString);
                    DP.Trace.Message($"sidUserName: {sidUserName}");

                    using (var mfaLib = new IntelInterop())
                    {
                        // No data buffer is passed (null, size 0), so only the returned code is
                        // used.
                        var result = mfaLib.CheckFactorEnrollment(new IntPtr((long)engine.RawMfaHandle), factorName, sidUserName, null, 0);
                        DP.Trace.Message($"result: {result}");
                        if (result < 0)
                        {
                            throw Marshal.GetExceptionForHR(result);
                        }
                        // Zero means enrolled and any positive result means not enrolled: 0 gives
                        // true, 1 gives false, and -1 would already have thrown above.
                        return result == 0;
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        public void Delete(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    // Validation runs first, so if it throws, no engine object or native call is
                    // involved.
                    var operationCore = userOperation.ValidateUserOperationCore();

                    var engine = new RenvaRa.AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4

                    var fullSamName = userOperation.UserName.GetFullSamName();
                    DP.Trace.Message($"fullSamName: {fullSamName}");

                    var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.DownLevelLogonName, UserNameType.SidString);
                    DP.Trace.Message($"sidUserName: {sidUserName}");
                    
                    // Only Version and HwndParent are set; Ctx and CtxSize stay zero.
                    var uiContext = new IntelInterop.UiContext();
                    uiContext.Version = 1;
                    uiContext.HwndParent = GetForegroundWindow();

                    using (var mfaLib = new IntelInterop())
                    {
                        var unmanagedPointer = IntPtr.Zero;
                        try
                        {
                            unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(uiContext));
                            // The struct is copied into freshly allocated unmanaged memory;
                            // fDeleteOld is false because that block holds no earlier structure to
                            // release.
                            Marshal.StructureToPtr(uiContext, unmanagedPointer, false);

                            var result = mfaLib.AuthenticatedUnenrollFactor(new IntPtr((long)engine.RawMfaHandle), factorName, sidUserName, unmanagedPointer);
                            DP.Trace.Message($"result: {result}");
                            if (result < 0)
                            {
                                throw Marshal.GetExceptionForHR(result);
                            }

                            // The core is marked not enrolled only after the native call returned
                            // a non-negative result.
                            operationCore.SetCredentialEnrollmentState(CredentialTypes.Pin, false);
                        }
                        finally
                        {
                            // The finally block frees the memory even when the native call or the
                            // state update throws; the Zero check covers AllocHGlobal itself
                            // failing.
                            if (unmanagedPointer != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(unmanagedPointer);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        public void Authenticate(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                var uiContext = new IntelInterop.UiContext();
                uiContext.Version = 1;
                uiContext.HwndParent = GetForegroundWindow();
                // The struct's bytes are produced by marshaling it into a temporary unmanaged
                // block and copying that back, for example 32 bytes in a 64-bit process; the
                // temporary block is freed before the call.
                var uiContextLength = Marshal.SizeOf(uiContext);
                var uiContextBuffer = new byte[uiContextLength];
                var bufferPtr = Marshal.AllocHGlobal(uiContextLength);
                Marshal.StructureToPtr(uiContext, bufferPtr, false);
                Marshal.Copy(bufferPtr, uiContextBuffer, 0, uiContextLength);
                Marshal.FreeHGlobal(bufferPtr);

                // The cast sits outside the try, so an operation that does not implement
                // IIntelUserOperation throws InvalidCastException to the caller.
                var intelUserOperation = (IIntelUserOperation)userOperation;
                try
                {
                    intelUserOperation.StartAuthentication(GetForegroundWindow(), uiContextBuffer);
                    // The Pin credential is announced as verified only if StartAuthentication
                    // returned without throwing.
                    intelUserOperation.RaiseVerifiedCredentialsChanged(CredentialTypes.Pin);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    // A failure in either call is traced and the authentication is cancelled; the
                    // exception is not rethrown, so the caller returns normally.
                    intelUserOperation.CancelAuthentication();
                }
            }
        }

        public void Enroll(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    var operationCore = userOperation.ValidateUserOperationCore();

                    var engine = new RenvaRa.AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4

                    var fullSamName = userOperation.UserName.GetFullSamName();
                    DP.Trace.Message($"fullSamName: {fullSamName}");

                    var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.DownLevelLogonName, UserNameType.SidString);
                    DP.Trace.Message($"sidUserName: {sidUserName}");

                    var uiContext = new IntelInterop.UiContext();
                    uiContext.Version = 1;
                    uiContext.HwndParent = GetForegroundWindow();

                    using (var mfaLib = new IntelInterop())
                    {
                        var unmanagedPointer = IntPtr.Zero;
                        try
                        {
                            unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(uiContext));
                            Marshal.StructureToPtr(uiContext, unmanagedPointer, false);

                            // The reserved argument is 0 and no data is passed; the UiContext
                            // pointer carries the parent window handle.
                            var result = mfaLib.EnrollFactor(new IntPtr((long)engine.RawMfaHandle), factorName, sidUserName, 0, null, 0, unmanagedPointer);
                            DP.Trace.Message($"result: {result}");
                            if (result < 0)
                            {
                                throw Marshal.GetExceptionForHR(result);
                            }

                            // Enrollment is recorded only after a non-negative result; a failure
                            // leaves the core untouched and rethrows after tracing.
                            operationCore.SetCredentialEnrollmentState(CredentialTypes.Pin, true);
                        }
                        finally
                        {
                            if (unmanagedPointer != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(unmanagedPointer);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }
    }
}
