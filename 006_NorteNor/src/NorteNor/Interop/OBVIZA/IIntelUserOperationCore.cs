/*
 * Declares the public contract for an authentication operation on top of the core user operation.
 * It adds a state change event, an authenticated flag, credential selection and stepping,
 * enrollment and UAC policy switching, and password matching.
 */
using System;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.OBVIZA
{
    /// <summary>
    /// Interface for public use.
    /// </summary>
    public interface IIntelUserOperationCore : IIntelUserOperation, IUserOperation, IDisposable
    {
        /// <summary>
        /// The arguments tell whether the operation's policy changed as well.
        /// </summary>
        event EventHandler<StateChangedArgs> StateChanged;

        bool IsAuthenticated { get; }

        void SelectCredential(CredentialTypes credentialType);

        void DeselectCredential();

        CredentialTypes GetNextCredential();

        CredentialTypes GetEnrollmentPolicy();

        void SwitchToEnrollment(CredentialTypes credentialType);
        void SwitchToUac();

        void MatchPassword(System.Security.SecureString password);
    }
}
