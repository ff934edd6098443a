using System;

namespace NorteNor.Interop
{
    public interface IUserOperation : IDisposable
    {
        IUserName UserName { get; }
        CredentialTypes[] AuthenticationPolicy { get; }
        CredentialTypes EnrolledCredentials { get; }
        CredentialTypes VerifiedCredentials { get; }
        event EventHandler<CredentialsChangedEventArgs> VerifiedCredentialsChanged;
        event EventHandler<CredentialsChangedEventArgs> EnrolledCredentialsChanged;
        bool CanEnroll(IUserName userName);
    }

    public interface IIntelUserOperation : Core.IUserOperationCore
    {
        bool StartAuthentication(IntPtr windowHandle, byte[] contextData);
        void CancelAuthentication();
    }

    public interface IUserOperationFactory
    {
        IUserOperation Create(IUserName userName);
        IUserOperation Create(uint userOperationHandle);
        IUserOperation Create(IUserOperation userOperation);
    }

    public class CredentialsChangedEventArgs : EventArgs
    {
        public CredentialsChangedEventArgs(CredentialTypes credentialType)
        {
            CredentialType = credentialType;
        }

        public CredentialTypes CredentialType { get; }
    }

    public interface IFeatureSupport
    {
        bool IsSupported(string featureId);
    }
}
