/*
 * Contract for a TPM-backed virtual smart card: PIN length bounds, a platform support flag, and
 * authenticate, enroll and delete for a user operation.
 */
using System.Security;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.VirtualCard.Interop
{
    public interface IVirtualCardTokenProvider
    {
        int MinimumPinLength { get; }
        int MaximumPinLength { get; }
        bool IsSupported { get; }
        void Authenticate(IUserOperation operation, SecureString pin);
        void Enroll(IUserOperation operation, SecureString pin);
        void Delete(IUserOperation operation);
    }
}
