namespace NorteNor.Interop.Core
{
    /// <summary>
    /// The operation's view for token providers: the native handle and COM object behind it.
    /// </summary>
    public interface IUserOperationCore : IUserOperation
    {
        uint OperationHandle { get; }
        RenvaRa.IDPUserOperationEx ComOperation { get; }
        void RaiseVerifiedCredentialsChanged(CredentialTypes credentialType);
        void SetCredentialEnrollmentState(CredentialTypes credential, bool isEnrolled);
        void ReleaseOwnership();
    }
}
