/*
 * Provides face-factor support checks, authentication, enrollment and unenrollment on top of the
 * MFA engine. Support is computed once per process: FaceTokenProvider.IsSupported must pass and
 * the current user's policy factor list must contain a supported "Face" entry. Authenticate drives
 * the user operation with a serialized UI context. Enroll and Delete translate the user's SAM name
 * to a SID through apiCore, call the native factor functions on a new AuthEngine handle, and
 * record the enrollment state only after a non-negative HRESULT. Connection and pre-enrollment
 * queries go to an inner FaceTokenProvider.
 */
using NorteNor.Interop;
using NorteNor.Interop.Core;
using static NorteNor.PInvoke.Mfa;
using NorteNor.OBVIZA.Face.IA.Properties;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace NorteNor.OBVIZA.Face.IA
{
    public class SecureFaceTokenProvider : ISecureFaceTokenProvider, IFaceTokenProvider
    {
        /// <summary>
        /// Must equal the factor definition name the engine reports; string == compares ordinally
        /// and case-sensitively.
        /// </summary>
        private const string factorName = "Face";

        private readonly IDPApiCore apiCore;
        private readonly IFaceTokenProvider tokenProvider = new FaceTokenProvider();

        public SecureFaceTokenProvider(IDPApiCore apiCore)
        {
            this.apiCore = apiCore;
        }

        /// <summary>
        /// Reads the lazily computed value, so the policy query runs at most once per process;
        /// FaceTokenProvider.IsSupported is evaluated first and skips IsSupportedCore when false.
        /// </summary>
        public static bool IsSupported() => isSupported.Value;
        
        private static bool IsSupportedCore()
        {
            bool IsFaceFactorInPolicyFactorsData(PolicyFactorsData policyFactorData)
            {
                // factors points to numFactors FactorData records laid out back to back, so entry
                // i starts i times the marshaled size in; with a size of 16, entry 2 starts 32
                // bytes in.
                for (int i = 0; i < policyFactorData.numFactors; i++)
                {
                    var factor = Marshal.PtrToStructure<FactorData>(policyFactorData.factors + (i * Marshal.SizeOf<FactorData>()));
                    if (factor.factorDefinitionName == factorName && factor.isSupported)
                    { return true; }
                }
                return false;
            }

            try
            {
                var userSid = WindowsIdentity.GetCurrent().User;
                // Without a SID there is no policy lookup, and face is reported unsupported.
                if (userSid == null)
                { return false; }

                var authEngine = new RenvaRa.AuthEngine();
                // Any nonzero status from the policy query means unsupported; policyPtr is read
                // only after success.
                if (0 != NorteNor.PInvoke.Mfa.GetPolicyFactorsData((IntPtr)(long)authEngine.RawMfaHandle, userSid.ToString(), out var policyPtr)) { return false; }
                return IsFaceFactorInPolicyFactorsData(Marshal.PtrToStructure<PolicyFactorsData>(policyPtr));
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                return false;
            }
        }

        bool IFaceTokenProvider.IsSupported() => IsSupported();

        public bool IsConnected() => this.tokenProvider.IsConnected();

        public bool IsPreEnrolled(IUserOperation userOperation) => this.tokenProvider.IsPreEnrolled(userOperation);

        // This value will not change once set, so it is safe to cache it.
        private static readonly Lazy<bool> isSupported = new Lazy<bool>(() => FaceTokenProvider.IsSupported() && IsSupportedCore());


        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns false when authentication fails to start or throws; the steps before the try,
        /// including the cast, pass their exceptions to the caller.
        /// </summary>
        public bool Authenticate(IUserOperation userOperation)
        {
            using var _ = DP.Trace.Hdr(this, nameof(Authenticate));

            UiContext uiContext = default;
            uiContext.Version = 1;
            // The current foreground window becomes the parent of any native dialog.
            uiContext.HwndParent = GetForegroundWindow();
            var uiContextSize = Marshal.SizeOf(uiContext);

            // The struct passes through unmanaged memory only to obtain its raw bytes: marshal,
            // copy into the array, free. StartAuthentication receives the byte array.
            var uiContextBuffer = new byte[uiContextSize];
            var uiContextPtr = Marshal.AllocHGlobal(uiContextSize);
            Marshal.StructureToPtr(uiContext, uiContextPtr, fDeleteOld: false);
            Marshal.Copy(uiContextPtr, uiContextBuffer, startIndex: 0, length: uiContextSize);
            Marshal.FreeHGlobal(uiContextPtr);

            // An operation of another type throws InvalidCastException here, outside the try.
            var rawUserOperation = (Interop.IIntelUserOperation)userOperation;

            try
            {
                if (!rawUserOperation.StartAuthentication(GetForegroundWindow(), uiContextBuffer))
                { return false; }
                // Listeners learn of the verified face credential only after a successful start; a
                // false return raises nothing.
                rawUserOperation.RaiseVerifiedCredentialsChanged(CredentialTypes.Face);
                return true;
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                // The pending authentication is cancelled before false is reported.
                rawUserOperation.CancelAuthentication();
                return false;
            }
        }

        public void Enroll(IUserOperation userOperation)
        {
            using var _ = DP.Trace.Hdr(this, nameof(Enroll));

            try
            {
                // Runs first, so a failure stops the method before any engine call; its result
                // later receives the enrollment state.
                var userOperationCore = userOperation.ValidateUserOperationCore();

                var authEngine = new RenvaRa.AuthEngine();
                var fullSamName = userOperation.UserName.GetFullSamName();
                DP.Trace.Message($"fullSamName: {fullSamName}");
                // The native factor functions take the user's SID string, obtained by translating
                // the full SAM name.
                var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.SamUser, UserNameType.Sid);
                DP.Trace.Message($"sidUserName: {sidUserName}");


                UiContext uiContext = default;
                uiContext.Version = 1;
                uiContext.HwndParent = GetForegroundWindow();

                var result = EnrollFactor(new IntPtr((long)authEngine.RawMfaHandle), factorName, sidUserName, 0, null, 0, ref uiContext);
                DP.Trace.Message($"result: {result}");
                // Negative HRESULTs become exceptions; zero and positive codes fall through to
                // recording the enrollment.
                if (result < 0) throw Marshal.GetExceptionForHR(result);

                userOperationCore.SetCredentialEnrollmentState(Interop.CredentialTypes.Face, true);


            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public void Delete(IUserOperation userOperation)
        {
            using var _ = DP.Trace.Hdr(this, nameof(Delete));

            try
            {
                var userOperationCore = userOperation.ValidateUserOperationCore();

                var authEngine = new RenvaRa.AuthEngine();
                var fullSamName = userOperation.UserName.GetFullSamName();
                DP.Trace.Message($"fullSamName: {fullSamName}");
                var sidUserName = apiCore.TranslateName(fullSamName, UserNameType.SamUser, UserNameType.Sid);
                DP.Trace.Message($"sidUserName: {sidUserName}");


                UiContext uiContext = default;
                uiContext.Version = 1;
                uiContext.HwndParent = GetForegroundWindow();

                var result = AuthenticatedUnenrollFactor(new IntPtr((long)authEngine.RawMfaHandle), factorName, sidUserName, ref uiContext);
                DP.Trace.Message($"result: {result}");
                // GetExceptionForHR yields an exception whose HResult equals result, so a negative
                // status equal to the filtered code lands in the first catch below.
                if (result < 0) throw Marshal.GetExceptionForHR(result);

                // The enrollment state is cleared only after the engine accepts the unenrollment.
                userOperationCore.SetCredentialEnrollmentState(CredentialTypes.Face, false);
            }
            catch (Exception ex) when (ex.HResult == unchecked((int)0xA0000031))
            {
                // "Locked-out"
                // Unenrolling is not available because the engine is locked out from authentication.
                DP.Trace.Error(ex);
                // The engine failure becomes an InvalidOperationException with a localized message
                // and the original as inner exception; other failures are rethrown unchanged.
                throw new InvalidOperationException(Resources.FaceEnrollmentPage_Unenrollment_LockedOut, ex);
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                throw;
            }
        }

        public IAuthenticationScope GetAuthenticationScope(IUserOperation userOperation)
        {
            // Implicit and explicit scopes are not supported.
            throw new NotSupportedException();
        }
    }
}
