/*
 * Wraps a core user operation and drives the RenvaRa COM authentication operation. Shared members
 * such as user name, policies, credential states, change events and handles are forwarded to the
 * core operation. The Intel-specific members call the COM object: starting and cancelling token
 * authentication, selecting and stepping credentials, switching to enrollment or UAC policy, and
 * reading the enrollment policy. COM StateChangedEx callbacks come back as the managed
 * StateChanged event. MatchPassword goes through the environment's shared API core, which checks
 * the password and marks it enrolled.
 */
using System;
using System.Security;
using NorteNor.Interop.Core;
using RenvaRa;

namespace NorteNor.Interop.OBVIZA
{
    partial class IntelUserOperation : IUserOperation, IDisposable, IIntelUserOperation, IIntelUserOperationCore
    {
        /// <summary>
        /// COM interface used by every Intel-specific call in this class.
        /// </summary>
        private readonly IAuthOperation2 authOperationCom;
        /// <summary>
        /// Event view of the COM operation; its StateChangedEx delegate has the same signature as
        /// the handler at the end of this class.
        /// </summary>
        private readonly _IAuthOperationEventsEx_Event authOperationComEvents;
        public bool CanEnroll(IUserName userName) => userOperationCore.CanEnroll(userName);

        public IUserName UserName => userOperationCore.UserName;

        public CredentialTypes[] AuthenticationPolicy => userOperationCore.AuthenticationPolicy;

        public CredentialTypes EnrolledCredentials => userOperationCore.EnrolledCredentials;

        public CredentialTypes VerifiedCredentials => userOperationCore.VerifiedCredentials;

        public event EventHandler<CredentialsChangedEventArgs> VerifiedCredentialsChanged
        {
            add => userOperationCore.VerifiedCredentialsChanged += value;
            remove => userOperationCore.VerifiedCredentialsChanged -= value;
        }
        public event EventHandler<CredentialsChangedEventArgs> EnrolledCredentialsChanged
        {
            add => userOperationCore.EnrolledCredentialsChanged += value;
            remove => userOperationCore.EnrolledCredentialsChanged -= value;
        }


        public void RaiseVerifiedCredentialsChanged(CredentialTypes credentialType)
        {
            userOperationCore.RaiseVerifiedCredentialsChanged(credentialType);
        }

        public void SetCredentialEnrollmentState(CredentialTypes credential, bool isEnrolled)
        {
            userOperationCore.SetCredentialEnrollmentState(credential, isEnrolled);
        }

        public void ReleaseOwnership()
        {
            userOperationCore.ReleaseOwnership();
        }

        public uint OperationHandle => userOperationCore.OperationHandle;

        public IDPUserOperationEx ComOperation => userOperationCore.ComOperation;

        /// <summary>
        /// Context data may be null and is handed to the COM call unchanged.
        /// </summary>
        public bool StartAuthentication(IntPtr windowHandle, byte[]? contextData) =>
            authOperationCom.StartTokenAuthentication2(windowHandle, contextData);
        

        public void CancelAuthentication() => authOperationCom.CancelTokenAuthentication();
        

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<StateChangedArgs> StateChanged = (sender, args) => { };

        public bool IsAuthenticated => authOperationCom.IsAuthenticated;

        public void SelectCredential(CredentialTypes credentialType) =>
            authOperationCom.SelectAuthenticationToken((ulong)credentialType);
        

        /// <summary>
        /// Deselecting uses the same COM cancel call as CancelAuthentication.
        /// </summary>
        public void DeselectCredential() => authOperationCom.CancelTokenAuthentication();
        
        /// <summary>
        /// Passes 0 as the tokens to treat as verified and casts the returned flag value to
        /// CredentialTypes.
        /// </summary>
        public CredentialTypes GetNextCredential() => (CredentialTypes)authOperationCom.GetNextToken(0);


        /// <summary>
        /// Reads the operation's subject as a SID string, then asks a fresh engine which
        /// credentials that SID should enroll; the answer is cast to CredentialTypes flags.
        /// </summary>
        public CredentialTypes GetEnrollmentPolicy()
        {
            var authEngine = new AuthEngine();
            authOperationCom.GetSubjectEx((int)UserNameType.Sid, out var sid);
            var enrollmentPolicy = authEngine.GetCredentialsToEnroll(sid, (int)UserNameType.Sid);

            return (CredentialTypes)enrollmentPolicy;
        }

        public void SwitchToEnrollment(CredentialTypes credentialType) =>
            authOperationCom.SwitchToEnrollmentPolicy((ulong)credentialType);
        

        public void SwitchToUac() => authOperationCom.SwitchToUacPolicy();

        /// <summary>
        /// Checks the password against the user of this operation; a wrong one throws.
        /// </summary>
        public void MatchPassword(SecureString password) => DPEnvironment.DPApiCore.AuthenticatePassword(this, password);
        

        /// <summary>
        /// Copies the policy-changed flag into StateChangedArgs and raises StateChanged with this
        /// operation as the sender.
        /// </summary>
        private void AuthOperationComEvents_StateChangedEx(bool fPolicyChanged)
        {
            StateChanged(this, new StateChangedArgs()
            {
                IsPolicyChanged = fPolicyChanged,
                
            });
        }
    }
}
