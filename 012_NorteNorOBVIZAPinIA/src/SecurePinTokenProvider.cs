using System;
using System.Runtime.InteropServices;
using static NorteNor.DP;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.PInvoke;

namespace NorteNor.OBVIZA.Pin.IA
{
    /// <summary>
    /// An <see cref="ISecurePinTokenProvider"/> implementation that uses 
    /// the secure pin factor
    /// for PIN management and authentication.
    /// </summary>
    public class SecurePinTokenProvider : ISecurePinTokenProvider
    {
        private readonly IDPApiCore apiCore;
        /// <summary>
        /// Name of the MFA factor that every call in this class enrolls, checks, removes or
        /// verifies.
        /// </summary>
        private const string factorName = "PtdFactor_Decl";

        [DllImport(@"user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Constructs an instance of <see cref="SecurePinTokenProvider"/>.
        /// </summary>
        public SecurePinTokenProvider(IDPApiCore apiCore)
        {
            this.apiCore = apiCore;
        }

        /// <summary>
        /// Checks if user has a PIN enrolled.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <returns>True if PIN is enrolled</returns>
        /// <exception cref="ArgumentException">
        /// Invalid user or credential name.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// User name string is not specified.
        /// </exception>
        public bool IsEnrolled(IUserOperation userOperation)
        {
            using (Trace.Hdr<SecurePinTokenProvider>(this))
            {
                try
                {
                    var engine = new RenvaRa.AuthEngine();
                    var fullSamName = userOperation.UserName.GetFullSamName();
                    Trace.Message($"fullSamName: {fullSamName}");
                    var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.Sam, UserNameType.Sid);
                    Trace.Message($"sidUserName: {sidUserName}");
                    // The engine is asked by security identifier, so the SAM name must be
                    // translated first; the factor is always the fixed factorName.
                    var result = Mfa.CheckFactorEnrollment(new IntPtr((long)engine.RawMfaHandle), factorName, sidUserName, IntPtr.Zero, 0);
                    Trace.Message($"result: {result}");
                    if (result < 0) {
                        // A negative HRESULT is turned into its matching .NET exception and
                        // rethrown to the caller after being logged.
                        throw Marshal.GetExceptionForHR(result);
                    }
                    // Negative results are failure HRESULTs and have already thrown, so only a
                    // zero result means enrolled; any other non-negative status is reported as not
                    // enrolled.
                    return result == 0;
                }
                catch (Exception e) 
                {
                    // Errors are logged and rethrown unchanged, so callers see the original
                    // exception and stack.
                    Trace.Error(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes a PIN associated with user.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Invalid user or credential name.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// User name string is not specified.
        /// </exception>
        public void Delete(IUserOperation userOperation)
        {
            using (Trace.Hdr<SecurePinTokenProvider>(this))
            {
                try
                {
                    // Validation runs first so an unusable operation fails before the engine is
                    // created or the name is translated.
                    var userOperationCore = userOperation.ValidateUserOperationCore();
                    var engine = new RenvaRa.AuthEngine();
                    var fullSamName = userOperation.UserName.GetFullSamName();
                    Trace.Message($"fullSamName: {fullSamName}");
                    var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.Sam, UserNameType.Sid);
                    Trace.Message($"sidUserName: {sidUserName}");
                    // The foreground window at call time becomes the parent of any dialog the
                    // engine shows; Version 1 selects the layout of this structure.
                    var uiContext = new Mfa.UiContext
                    {
                        Version = 1,
                        HwndParent = GetForegroundWindow()
                    };

                    var result = Mfa.AuthenticatedUnenrollFactor(new IntPtr((long)engine.RawMfaHandle), factorName, sidUserName, ref uiContext);
                    Trace.Message($"result: {result}");
                    if (result < 0)
                    {
                        throw Marshal.GetExceptionForHR(result);
                    }
                    // The recorded enrollment state is cleared only after the engine reports
                    // success, so a failed unenroll leaves the record unchanged.
                    userOperationCore.SetCredentialEnrollmentState(CredentialTypes.PIN, false);
                }
                catch (Exception e) 
                {
                    Trace.Error(e);
                    throw; 
                }
            }
        }

        /// <summary>
        /// Authenticates user with PIN.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <returns>True if authentication was successful.</returns>
        public bool Authenticate(IUserOperation userOperation)
        {
            using (Trace.Hdr<SecurePinTokenProvider>(this))
            {
                var uiContext = new Mfa.UiContext
                {
                    Version = 1,
                    HwndParent = GetForegroundWindow()
                };

                // The UI context is handed to StartAuthentication as raw bytes, so it is
                // marshalled to unmanaged memory and copied back out; the bytes follow the native
                // layout of Mfa.UiContext, not its managed one.
                int size = Marshal.SizeOf(uiContext);
                var uiContextBytes = new Byte[size];
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(uiContext, ptr, false);
                Marshal.Copy(ptr, uiContextBytes, 0, size);
                // The unmanaged buffer is only needed for the copy and is released at once; if
                // StructureToPtr or Copy throws, this line is skipped.
                Marshal.FreeHGlobal(ptr);

                // The cast requires the caller to pass an IIntelUserOperation; any other
                // implementation throws InvalidCastException here, before the try block, so it
                // reaches the caller.
                var intelUserOperation = (IIntelUserOperation)userOperation;
                try
                {
                    if (!intelUserOperation.StartAuthentication(GetForegroundWindow(), uiContextBytes))
                    {
                        return false;
                    }
                    // Listeners are told that the PIN credential was verified only when
                    // StartAuthentication returns true.
                    intelUserOperation.RaiseVerifiedCredentialsChanged(CredentialTypes.PIN);
                    return true;
                }
                catch (Exception e)
                {
                    Trace.Error(e);
                    // Any exception during authentication cancels the started session and is
                    // reported as a false result rather than rethrown, unlike the other
                    // operations.
                    intelUserOperation.CancelAuthentication();
                    return false;
                }
            }
        }
        /// <summary>
        /// Enrolls new PIN for user.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Invalid user or credential name.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// User name string is not specified.
        /// </exception>
        public void Enroll(IUserOperation userOperation)
        {
            using (Trace.Hdr<SecurePinTokenProvider>(this))
            {
                try
                {
                    // Validation runs first so an unusable operation fails before the engine is
                    // created or the name is translated.
                    var userOperationCore = userOperation.ValidateUserOperationCore();
                    var engine = new RenvaRa.AuthEngine();
                    var fullSamName = userOperation.UserName.GetFullSamName();
                    Trace.Message($"fullSamName: {fullSamName}");
                    var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.Sam, UserNameType.Sid);
                    Trace.Message($"sidUserName: {sidUserName}");
                    var uiContext = new Mfa.UiContext
                    {
                        Version = 1,
                        HwndParent = GetForegroundWindow()
                    };

                    var result = Mfa.EnrollFactor(
                        new IntPtr((long)engine.RawMfaHandle),
                        factorName,
                        sidUserName,
                        0,
                        null,
                        0,
                        ref uiContext);
                    Trace.Message($"result: {result}");

                    if (result < 0) {
                        throw Marshal.GetExceptionForHR(result);
                    }
                    // The PIN is marked enrolled only after EnrollFactor returns a non-negative
                    // result; a failure throws before the state is written.
                    userOperationCore.SetCredentialEnrollmentState(CredentialTypes.PIN, true);
                }
                catch (Exception e) 
                {
                    Trace.Error(e);
                    throw; 
                }
            }
        }
    }

    /// <summary>
    /// Generalizes actions with a single PIN.
    /// </summary>
    public interface ISecurePinTokenProvider
    {
        /// <summary>
        /// Checks if user has a PIN enrolled.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <returns>True if PIN is enrolled</returns>
        /// <exception cref="ArgumentException">
        /// Invalid user or credential name.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// User name string is not specified.
        /// </exception>
        bool IsEnrolled(IUserOperation userOperation);

        /// <summary>
        /// Deletes a PIN associated with user.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Invalid user or credential name.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// User name string is not specified.
        /// </exception>
        void Delete(IUserOperation userOperation);

        /// <summary>
        /// Authenticates user with PIN.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <returns>True if authentication was successful.</returns>
        bool Authenticate(IUserOperation userOperation);

        /// <summary>
        /// Enrolls new PIN for user.
        /// </summary>
        /// <param name="userOperation">
        /// A <see cref="IUserOperation"/> object identifying a subject.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Invalid user or credential name.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// User name string is not specified.
        /// </exception>
        void Enroll(IUserOperation userOperation);
    }
}
